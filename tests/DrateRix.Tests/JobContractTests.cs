using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;

namespace DrateRix.Tests;

// Jobs 7-13: contracts, policies, receipts, claims, declaring a claim and requests. "marta" only reads;
// "oriol" (DEMO, kept for this file) posts claims and requests; "rui" (NORTE) is read only too.
[Collection(ServerCollection.Name)]
public class JobContractTests : IClassFixture<AppSession>
{
	readonly AppSession app;

	public JobContractTests(AppSession app) => this.app = app;

	// A fresh phone signed in (password saved) on the home page.
	void Start(string user, string password, string brokerage = "DEMO")
	{
		app.Restart(newHome: true);
		app.SignIn(user, password, savePassword: true, brokerage);
		Assert.Equal("HomePage", app.Page);
	}

	// The rows of the lists on the screen.
	string[] Rows() => Regex.Matches(app.Screen, @"^   #\d+\.\d+ (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

	// The numbers of the elements whose line shows text, in screen order.
	string[] Ids(string text) => Regex.Matches(app.Screen, @"^\s*(#[\d.]+) .*" + Regex.Escape(text), RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

	// What the screen shows in the line after the caption (captions and values are label pairs).
	string After(string caption) => Regex.Match(app.Screen, @"Label: " + Regex.Escape(caption) + @"\n#\d+ Label: (.*)").Groups[1].Value;

	// Job 7: each count of the summary is what its row opens (requests: the pending ones).
	[Fact]
	public void ContractsSummaryCountsWhatEachRowOpens()
	{
		Start("marta", "Marta2024");
		app.Do("tap Menu1Image");

		Assert.Equal("ContractsPage", app.Page);
		var rows = Rows();
		Assert.Equal(new[] { "Policies", "Receipts", "Claims", "Requests" }, rows.Select(r => r.Split(" · ")[1]));
		Assert.EndsWith("4 policies in force", rows[0]);
		Assert.EndsWith("2 pending receipts", rows[1]);
		var pages = new[] { "PoliciesPage", "ReceiptsPage", "ClaimsPage", "RequestsPage" };
		for (var i = 0; i < 4; i++)
		{
			var count = int.Parse(Regex.Match(rows[i], @"· (\d+) ").Groups[1].Value);
			app.Do($"tap #1.{i + 1}");
			Assert.Equal(pages[i], app.Page);
			Assert.Equal(count, Rows().Length);
			app.Do("back");
		}
		app.Do("tap #1.4");
		Assert.All(Rows(), r => Assert.Contains("· Pending ·", r));
	}

	// Job 8: the search text and the policy-holder picker filter the policies; "all" lists them again.
	[Fact]
	public void PoliciesFilterBySearchTextAndPolicyHolder()
	{
		Start("marta", "Marta2024");
		app.Do("tap Menu1Image", "tap #1.1");

		Assert.Equal("All policyholders [All policyholders | Ferrer Soler Reformes SL | Marta Ferrer Soler]", app.Text("searchCompanyPicker"));
		Assert.Equal(4, Rows().Length);
		app.Do("type buscaSearchBar boreal");
		Assert.Equal(new[] { "Seat Ibiza 1234 KLM", "Renault Kangoo 5678 FGH" }, Rows().Select(r => r.Split(" · ")[0]));
		app.Do("pick searchCompanyPicker 1");
		Assert.Equal(new[] { "Renault Kangoo 5678 FGH" }, Rows().Select(r => r.Split(" · ")[0]));
		app.Do("type buscaSearchBar ", "pick searchCompanyPicker 0");
		Assert.Equal(4, Rows().Length);
	}

	// Job 9: a policy shows its data, risks and coverages, its receipts and claims tabs, and both actions.
	[Fact]
	public void PolicyDetailShowsItsDataTabsAndActions()
	{
		Start("marta", "Marta2024");
		app.Do("tap Menu1Image", "tap #1.1", "tap Seat Ibiza 1234 KLM");

		Assert.Equal("PolicyDataPage", app.Page);
		Assert.Equal("Auto Total", After("Product"));
		Assert.Equal("Turismo, 5 plazas", After("Insured risk:"));
		Assert.Matches(@"Label: Daños propios\n#\d+ Label: 15000.00 €\n#\d+ Label: 300.00 €", app.Screen);
		app.Do("tap Policy receipts");
		Assert.Equal(new[] { "Pending", "Paid" }, Rows().Select(r => r.Split(" · ")[1]));
		app.Do("tap My claims");
		Assert.Contains(Rows(), r => r.StartsWith("SI-2024-0311 · Seat Ibiza 1234 KLM"));
		app.Do("tap Request a change");
		Assert.Equal("NewRequestPage", app.Page);
		Assert.Equal("AU-2023-0004512", app.Text("TextReference"));
		app.Do("back", "tap Report a claim");
		Assert.Equal("NewClaimDescriptionPage", app.Page);
		Assert.Equal("Turismo, 5 plazas [Turismo, 5 plazas]", app.Text("InsuredRiskPicker"));
	}

	// Job 10: the pending receipts, one receipt's detail and a change request about it.
	[Fact]
	public void PendingReceiptOpensItsDetailAndAChangeRequest()
	{
		Start("marta", "Marta2024");
		app.Do("tap Menu1Image", "tap Receipts");

		Assert.Equal(new[] { "Pending", "Pending" }, Rows().Select(r => r.Split(" · ")[1]));
		app.Do("tap #1.1");
		Assert.StartsWith("== Receipt 2024/000451 [ReceiptPage] ==", app.Screen);
		Assert.Equal("01/03/2024 - 01/03/2025", After("Period"));
		app.Do("tap Request a change");
		Assert.Contains("#1 Label: Receipt:\n", app.Screen);
		Assert.Equal("2024/000451", app.Text("TextReference"));
	}

	// Job 11: the opened claims, a claim's detail and change request; a claim stored offline is
	// announced by the banner and sent from the claims screen once back online.
	[Fact]
	public void ClaimsListDetailAndStoredClaimSentAgain()
	{
		Start("oriol", "Oriol2024");
		app.Do("tap Menu1Image", "tap Claims", "tap SI-2025-0031");
		Assert.Equal("Rayada en la puerta.", After("Description"));
		app.Do("tap Request a change");
		Assert.Equal("SI-2025-0031", app.Text("TextReference"));

		app.Restart();
		app.Do("tap Menu2Image", "tap Kia Ceed 3131 KKD", "type NewClaimDescription Luna rota", "tap NEXT", "tap NEXT", "tap NEXT", "tap NEXT");
		try
		{
			app.Do("network off", "tap SEND CLAIM");
			Assert.Contains("toast: Send claim The claim could not be sent.", app.Screen);
			Assert.Contains("You have claims waiting to be sent. They will be sent when you are back online.", app.Screen);
		}
		finally
		{
			app.Do("network on");
		}
		app.Do("tap " + Ids("Tap here to send them.").Single());

		Assert.Equal("ClaimsPage", app.Page);
		Assert.DoesNotContain("waiting to be sent", app.Screen);
		app.Do("tap " + Ids(" · ").Last());
		Assert.Equal("Luna rota", After("Description"));
	}

	// Job 12: a motor claim from home: policy, description (required), geolocation, the holder as
	// driver, photos viewed and deleted, the summary, and the claim sent with its photos.
	[Fact]
	public void DeclaredClaimWithPhotosIsSent()
	{
		Start("oriol", "Oriol2024");
		var photo = Path.Combine(Directory.CreateTempSubdirectory().FullName, "damage.jpg");
		using (var bitmap = new SKBitmap(2400, 1600))
		{
			bitmap.Erase(SKColors.SteelBlue);
			File.WriteAllBytes(photo, bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());
		}

		app.Do("tap Menu2Image");
		Assert.StartsWith("== New claim [PoliciesPage] ==", app.Screen);
		app.Do("tap Kia Ceed 3131 KKD", "tap NEXT");
		Assert.Contains("toast: Send claim Please fill in the required fields: Description", app.Screen);
		app.Do("type NewClaimDescription Golpe en el parachoques", "tap NEXT", "gps 41.39 2.17");
		app.Do("toggle " + Ids("Switch").Single());
		Assert.Equal("41.3900 N 2.1700 E", app.Text("CoordinatesDataLabel"));
		app.Do("tap NEXT");
		Assert.Equal("NewClaimDriverPage", app.Page);
		app.Do("toggle " + Ids("Switch").First(), "tap NEXT");
		app.Do("camera " + photo, "tap " + Ids("TAKE PHOTO")[0]);
		app.Do("camera " + photo, "tap " + Ids("TAKE PHOTO")[3]);
		Assert.Equal(2, Ids(".jpg").Length);
		app.Do("tap " + Ids(".jpg")[0]);
		Assert.Equal("ImagePage", app.Page);
		app.Do("tap DELETE PHOTO", "tap NEXT");

		Assert.Equal("NewClaimSummaryPage", app.Page);
		Assert.Equal("Oriol Vidal Puig", After("Name"));
		Assert.Equal("No", After("Photos of the damage"));
		Assert.Equal("Yes", After("Other photos"));
		app.Do("tap SEND CLAIM");
		Assert.Contains("toast: Send claim Your claim has been sent.", app.Screen);
		app.Do("tap Menu1Image", "tap Claims");
		app.Do("tap " + Ids(" · ").Last());
		Assert.Equal("Golpe en el parachoques", After("Description"));
	}

	// Job 12 and 11 with NORTE: the Andorran post code is checked; with requests off a claim offers no
	// change request.
	[Fact]
	public void NorteChecksAndorranPostCodesAndHidesClaimChangeRequests()
	{
		Start("rui", "Norte2024", "NORTE");
		app.Do("tap Menu2Image", "tap Peugeot 208 AND 1234", "type NewClaimDescription Retrovisor", "tap NEXT", "type ZipCode 500", "tap NEXT");

		Assert.Contains("toast: Send claim The postcode must be in Andorran format", app.Screen);
		Assert.Equal("NewClaimLocationPage", app.Page);
		app.Do("type ZipCode ad500", "tap NEXT");
		Assert.Equal("NewClaimDriverPage", app.Page);

		app.Restart();
		app.Do("tap Menu1Image", "tap Claims", "tap NS-2024-0045");
		Assert.Equal("ClaimPage", app.Page);
		Assert.DoesNotContain("toolbar:", app.Screen);
	}

	// Job 13: general, policy, receipt and claim requests need a description and are sent; the
	// requests list shows them with the closed one, the pending list without it, and a detail.
	[Fact]
	public void RequestsAreSentAndListed()
	{
		Start("oriol", "Oriol2024");
		void Send(string text)
		{
			app.Do("tap Request a change");
			app.Do("type " + Ids("Editor").Single() + " " + text, "tap SEND");
		}

		app.Do("tap PeticionGenerica", "tap SEND");
		Assert.Contains("toast: Request Please fill in the required fields: Description", app.Screen);
		Assert.Equal("NewRequestPage", app.Page);
		app.Do("type " + Ids("Editor").Single() + " Cambio de email", "tap SEND");
		Assert.Equal("HomePage", app.Page);
		app.Do("tap Menu1Image", "tap Policies", "tap Kia Ceed 3131 KKD");
		Send("Cambio de matrícula");
		app.Do("back", "back", "tap Receipts", "tap #1.1");
		Send("Duplicado");
		app.Do("back", "back", "tap Claims", "tap SI-2025-0031");
		Send("Informe pericial");
		Assert.Equal("ClaimPage", app.Page);

		app.Restart();
		Assert.Equal("4", app.Text("LabelRequestItemsCount"));
		app.Do("tap Menu4Image");
		var rows = Rows();
		Assert.Equal(5, rows.Length);
		Assert.Single(rows, r => r.Contains("· Rejected · Consulta de coberturas"));
		foreach (var reference in new[] { "77777777B", "AU-2025-0031001", "2025/003101", "SI-2025-0031" })
			Assert.Single(rows, r => r.Contains("· Pending · Reference: " + reference));
		app.Do("tap " + Ids("AU-2025-0031001").Single());
		Assert.Equal("Cambio de matrícula", After("Description"));
		app.Do("back", "back", "tap Menu1Image", "tap Requests");
		Assert.Equal(4, Rows().Length);
		Assert.All(Rows(), r => Assert.Contains("· Pending ·", r));
	}
}
