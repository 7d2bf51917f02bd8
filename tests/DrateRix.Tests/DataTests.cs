/*
 * Checks the local store and the two service clients against the collection's server. Each test
 * builds clients on the fixture's DEMO address; a sign-in there sets a session that other
 * BrokerageServices instances then use too, so tests call ResetCookies first. Store tests start
 * from an empty HOME through NewStore. Tests that go through Services put a bare App into
 * Application.Current with UseApp, and Dispose puts the previous one back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DrateRix.Data;
using DrateRix.Enums;
using DrateRix.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DrateRix.Tests;

// Rules of the local store and the eClient client (issue 3), against the server stand-in. Tests that
// change the server's data use "nuria", a DEMO user kept for them.
[Collection(ServerCollection.Name)]
public class DataTests : IDisposable
{
	/// <summary>
	/// Base address of the DEMO brokerage on the fixture's server; every BrokerageServices here is
	/// built on it.
	/// </summary>
	readonly string _demo;
	/// <summary>
	/// Captured when the test object is built, so Dispose can undo UseApp's change to
	/// Application.Current.
	/// </summary>
	readonly Application _app = Application.Current;

	public DataTests(ServerFixture server)
	{
		_demo = server.Url + "DEMO/";
	}

	async Task<BrokerageServices> SignIn(string username, string password)
	{
		var services = new BrokerageServices(_demo);
		// Drops any session left by an earlier test, so the Login below must produce its own.
		services.ResetCookies();
		Assert.Equal("302", await services.Login("DEMO", username, password, "es-ES"));
		return services;
	}

	// Services reads App.CurrentApp's configuration and profile: an App with just those.
	static async Task<App> UseApp(string username, string password)
	{
		// GetUninitializedObject skips App's constructor, so none of its startup runs and only the
		// two properties set below hold values.
		var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
		app.Configuration = await new DrateRixServices(Constants.DrateRixServicesUrl).GetConfigurationAsync("DEMO");
		app.Profile = new Profile { Company = "DEMO", Username = username, Password = password, Language = "es-ES" };
		// Set only after both properties are filled, so any Services call sees a complete App.
		Application.Current = app;
		return app;
	}

	public void Dispose() => Application.Current = _app;

	static async Task<DrateRixDatabase> NewStore()
	{
		// The store is created under a fresh empty HOME, which is why ids in these tests start at
		// 1.
		ServerFixture.NewHome();
		var database = new DrateRixDatabase();
		await database.CreateDatabaseAsync(false);
		return database;
	}

	[Theory]
	[InlineData("marta", "Marta2024", "302")]
	[InlineData("pere", "Pere2024", "ChangePassword")]
	[InlineData("joan", "Joan2024", "ClientInvalid")]
	[InlineData("marta", "Wrong2024", "sign-in page")]
	public async Task SignInAnswersWhatTheLoginPageSwitchesOn(string username, string password, string expected)
	{
		var services = new BrokerageServices(_demo);
		services.ResetCookies();

		var result = await services.Login("DEMO", username, password, "es-ES");

		// Any answer that begins with an HTML doctype becomes one fixed label, so a returned page
		// can be compared like the short codes.
		Assert.Equal(expected, result.StartsWith("<!DOCTYPE html>") ? "sign-in page" : result);
	}

	[Fact]
	public async Task RegistrationAndPinAnswerTheCodesMsgPageReads()
	{
		var services = new BrokerageServices(_demo);
		services.ResetCookies();

		Assert.Equal("4", await services.AutoRegister("DEMO", "99999999R", "Nueva2024", "es-ES"));
		Assert.Equal("3", await services.AutoRegister("DEMO", "11111111H", "Nueva2024", "es-ES"));
		Assert.Equal("7", await services.AutoRegister("DEMO", "44444444A", "Nueva2024", "es-ES"));
		Assert.Equal("1", await services.AutoLoginPinValidation("DEMO", "Nueva2024", "44444444A", "7310", "es-ES"));
	}

	[Fact]
	public async Task OneSessionServesAllInstancesUntilItsCookiesAreReset()
	{
		var services = await SignIn("marta", "Marta2024");

		var other = new BrokerageServices(_demo);
		// This instance never signed in, yet it gets data: it uses the session that the sign-in
		// above opened.
		Assert.Equal(new[] { "P103" }, (await other.GetPendingPoliciesAsync("kangoo", "", true)).Select(x => x.Id));
		Assert.Equal(3, (await other.GetPendingPoliciesAsync("", "Marta Ferrer Soler", true)).Count());
		Assert.Contains(services.GetCookies().Cast<System.Net.Cookie>(), x => x.Name == "ECLIENTSESSION");

		services.ResetCookies();

		// Once the cookies are reset the answer is not JSON, so the failure shows up as a
		// JsonReaderException while parsing.
		await Assert.ThrowsAsync<JsonReaderException>(() => other.GetPendingPoliciesAsync("", "", true));
		await Assert.ThrowsAsync<JsonReaderException>(() => other.PostChangeRequestAsync(new Request { Type = RequestType.General }));
	}

	[Fact]
	public async Task APostedChangeRequestIsListedAndStoredAsPending()
	{
		var services = await SignIn("nuria", "Nuria2024");
		var request = Request.CreateFromPolicy(new Policy { Id = "P106", PolicyNumber = "AU-2024-0020001" });
		request.Description = "Add a second driver";

		await services.PostChangeRequestAsync(request);

		var pending = await services.GetRequestsAsync(true);
		Assert.Contains(pending, x => x.Description == request.Description && x.Status == RequestStatus.Pending && x.ObjectId == "P106");

		var database = await NewStore();
		// An extra Accepted request is put before the server's list; GetRequestsAsync(true) counts
		// only pending ones, so it is counted only by GetRequestsAsync(false).
		await database.RefreshRequestsAsync(new[] { new Request { Status = RequestStatus.Accepted } }.Concat(await services.GetRequestsAsync()));
		Assert.Equal(pending.Count(), (await database.GetRequestsAsync(true)).Count);
		Assert.Equal(pending.Count() + 1, (await database.GetRequestsAsync(false)).Count);
	}

	[Fact]
	public async Task TheAlertReadFlagSurvivesARefresh()
	{
		var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
		var database = await NewStore();
		var alerts = (await database.RefreshAlertsAsync(await drateRixServices.GetAlertsAsync("DEMO", "marta", "Marta2024"))).ToList();
		Assert.True(alerts.Count > 1);
		Assert.DoesNotContain(alerts, x => x.Read);

		// Read is set and saved locally only; the second refresh, with the same server alerts,
		// must keep that flag instead of clearing it.
		alerts[0].Read = true;
		await database.SaveAlertAsync(alerts[0]);
		var refreshed = await database.RefreshAlertsAsync(await drateRixServices.GetAlertsAsync("DEMO", "marta", "Marta2024"));

		Assert.Equal(new[] { alerts[0].Id }, refreshed.Where(x => x.Read).Select(x => x.Id));
		Assert.Equal(new[] { alerts[0].Id }, (await database.GetAlertsAsync()).Where(x => x.Read).Select(x => x.Id));
	}

	[Fact]
	public async Task ProductsReadOnlineServeOffline()
	{
		var app = await UseApp("nuria", "Nuria2024");
		// Gives the products read online a store to be kept in; with IsOffline set, the second
		// read comes from there.
		await NewStore();
		var online = (await new Services().GetProductsAsync()).ToList();
		app.IsOffline = true;

		var offline = (await new Services().GetProductsAsync()).ToList();

		Assert.Equal(online.Select(x => x.Title), offline.Select(x => x.Title));
		Assert.Equal(online[0].Products.Select(x => x.Title), offline[0].Products.Select(x => x.Title));
	}

	[Fact]
	public async Task NewClaimsGetIdsFromTheStoreAndAResetEmptiesIt()
	{
		var database = await NewStore();
		await database.SaveProfileAsync(new Profile { Username = "nuria" });

		var first = await database.SaveNewClaimAsync(new NewClaim { Description = "first" });
		var second = await database.SaveNewClaimAsync(new NewClaim { Description = "second" });
		await database.SaveNewClaimImagesAsync(first, new[] { "a.jpg" }, new string[0], new string[0], new[] { "b.jpg" });
		await database.SaveNewClaimImagesAsync(second, new[] { "c.jpg" }, new[] { "d.jpg" }, new string[0], new string[0]);

		// Claims and images get ids from the store: two claims take 1 and 2, and images share one
		// sequence across claims, so the first claim's two images take 1 and 2 and the second
		// claim's take 3 and 4.
		Assert.Equal(new[] { 1, 2 }, new[] { first, second });
		var images = await database.GetNewClaimImagesAsync(second);
		Assert.Equal(new[] { 3, 4 }, images.Select(x => x.Id));
		// Images come back in id order; c.jpg came in the first list and d.jpg in the second,
		// giving Damages and then Environment.
		Assert.Equal(new[] { NewClaimImageType.Damages, NewClaimImageType.Environment }, images.Select(x => x.Type));

		await database.CreateDatabaseAsync(true);

		Assert.Null(await database.GetProfileAsync());
		Assert.Empty(await database.GetNewClaimsAsync());
	}

	[Fact]
	public async Task ServicesSignsInAgainWhenMustReloginIsSet()
	{
		var app = await UseApp("nuria", "Nuria2024");
		// A new instance's reset still ends the shared session, so the first GetPolicyAsync below
		// fails.
		new BrokerageServices(_demo).ResetCookies();

		await Assert.ThrowsAsync<JsonReaderException>(() => new Services().GetPolicyAsync("P106"));
		// With the flag set, Services signs in again from the App's profile, then clears the flag.
		app.MustRelogin = true;

		Assert.Equal("AU-2024-0020001", (await new Services().GetPolicyAsync("P106")).PolicyNumber);
		Assert.False(app.MustRelogin);
	}

	[Fact]
	public async Task AStoredNewClaimAndItsImagesAreSentThenDeleted()
	{
		var app = await UseApp("nuria", "Nuria2024");
		app.MustRelogin = true;
		var database = await NewStore();
		// Built after NewStore, so the photo is written into the fresh HOME.
		var photo = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "damage.jpg");
		File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
		var notHers = await database.SaveNewClaimAsync(new NewClaim { Policy = new Policy { Id = "P101" }, Description = "Not her policy" });
		var id = await database.SaveNewClaimAsync(new NewClaim { Policy = new Policy { Id = "P106" }, Description = "Scratched door", Date = DateTime.Today });
		await database.SaveNewClaimImagesAsync(id, new[] { photo }, new string[0], new string[0], new[] { photo });

		// P101 is not a policy of the signed-in user: the send fails and that claim stays in the
		// store.
		await Assert.ThrowsAsync<HttpRequestException>(() => new Services().SendNewClaimAsync(notHers));
		await new Services().SendNewClaimAsync(id);

		// Only the sent claim leaves the store, and its images go with it.
		Assert.Equal(new[] { notHers }, (await database.GetNewClaimsAsync()).Select(x => x.Id));
		Assert.Empty(await database.GetNewClaimImagesAsync(id));
		Assert.Contains(await new BrokerageServices(_demo).GetOpenedClaimsAsync(), x => x.Description == "Scratched door" && x.Status == ClaimStatus.PendingDelivery);
	}
}
