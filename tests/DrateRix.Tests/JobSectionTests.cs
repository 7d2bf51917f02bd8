using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DrateRix.Data;
using DrateRix.Resources;
using DrateRix.Stubs;
using SkiaSharp;

namespace DrateRix.Tests;

// Jobs 14-22: the sections, offline work, push and the Android look, driven on the phone as a user.
// Profile changes are posted as "clara", a DEMO user kept for this file.
[Collection(ServerCollection.Name)]
public class JobSectionTests : IClassFixture<AppSession>
{
	readonly AppSession app;
	readonly string url;

	public JobSectionTests(AppSession app, ServerFixture server)
	{
		this.app = app;
		url = server.Url;
	}

	void SignIn(string username = "marta", string password = "Marta2024")
	{
		app.Restart(newHome: true);
		app.SignIn(username, password, savePassword: true);
	}

	// Job 14: assistance numbers under their header, emergency ones under theirs; a row dials.
	[Fact]
	public void PhonesAreGroupedAndARowCallsItsNumber()
	{
		SignIn();
		app.Do("tap Menu3Image");

		Assert.Equal("PhonesPage", app.Page);
		Assert.Contains("-- Assistance --\n   #1.1 Asistencia en carretera · 900100200\n   #1.2 Asistencia hogar · 900100300\n"
			+ "   -- Emergencies --\n   #1.3 Emergencias · 112\n   #1.4 Urgencias médicas Vida Serena · 900100400\n", app.Screen);
		Assert.Contains("opens tel:112", app.Do("tap Emergencias"));
	}

	// Job 15: a card for each office; its phone and e-mail buttons launch them, its map opens the map page.
	[Fact]
	public void EachOfficeCardCallsWritesAndOpensItsMap()
	{
		SignIn();
		app.Do("tap Menu6Image");

		Assert.Equal("OfficesPage", app.Page);
		Assert.Matches(@"Label: Oficina Barcelona Centre\n(.*\n){3}.*Button: BCN@DEMO-CORREDURIA.EXAMPLE\n.*Button: 930000101\n.*Map: 1 pins\n"
			+ @".*Label: Oficina Girona\n(.*\n){3}.*Button: GIRONA@DEMO-CORREDURIA.EXAMPLE\n.*Button: 972000202\n.*Map: 1 pins\n", app.Screen);
		var gironaMap = Regex.Matches(app.Screen, @"#(\d+) Map")[1].Groups[1].Value;
		Assert.Contains("opens tel:972000202", app.Do("tap 972000202"));
		Assert.Contains("opens mailto:bcn@demo-correduria.example", app.Do("tap bcn@demo-correduria.example"));

		app.Do("tap #" + gironaMap);
		Assert.StartsWith("== Oficina Girona [MapView] ==", app.Screen);
		Assert.Contains("#1 Map: 1 pins", app.Screen);

		// NORTE's offices come from the eClient service: an expired session asks to sign in again,
		// and the next visit signs in and shows them.
		app.Restart(newHome: true);
		app.SignIn("rui", "Norte2024", savePassword: true, brokerage: "NORTE");
		new BrokerageServices(url + "NORTE/").ResetCookies();
		app.Do("tap Menu6Image");
		Assert.Contains("Label: " + AppResources.ServerSessionTimeout, app.Screen);
		app.Do("back", "tap Menu6Image");
		Assert.Contains("Label: Escritório Andorra la Vella", app.Screen);
	}

	// Job 16: a product opens its sub-products; a link opens in a web view, one action at once,
	// several through a choice.
	[Fact]
	public void ProductsOpenSubProductsLinksAndActions()
	{
		SignIn();
		app.Do("tap Menu5Image");
		Assert.Contains("#1.1 Automóvil · Seguros para tu coche o tu moto\n   #1.2 Hogar · Protege tu vivienda y su contenido\n   #1.3 Vida · ", app.Screen);

		app.Do("tap Automóvil");
		Assert.Contains("#1.1 Todo riesgo · Cobertura completa con o sin franquicia\n   #1.2 Terceros ampliado · ", app.Screen);
		app.Do("tap Todo riesgo");
		Assert.Matches(@"== Todo riesgo \[WebsiteView\] ==.*\n#1 WebView: http://\S+/DEMO/eClient/Products.mvc/Detail/11\n(.*\n)*\s*Cobertura completa con o sin franquicia", app.Screen);

		Assert.Contains("SHEET Select an action: [Pedir presupuesto] [Llamar a un agente] [Cancel]", app.Do("back", "tap Terceros ampliado"));
		app.Do("answer Llamar a un agente");
		Assert.StartsWith("== Terceros ampliado [WebsiteView] ==", app.Screen);
		Assert.Contains("?actionType=3&actionLink=930000101&id=122&targetPage=DrateRix&", app.Screen);
		Assert.Contains("\n   Llamar a un agente\n", app.Screen);

		app.Do("back", "back", "tap Vida");
		Assert.StartsWith("== Vida [WebsiteView] ==", app.Screen);
		Assert.Contains("?actionType=1&actionLink=vida&id=31&", app.Screen);
	}

	// Job 17: the brokerage's news, and an item's own page.
	[Fact]
	public void NewsListsTheFeedAndAnItemOpensItsPage()
	{
		SignIn();
		app.Do("menu", "tap News");

		Assert.Equal("FeedPage", app.Page);
		Assert.Contains("#1 List listView: 2 rows\n   #1.1 Nueva oficina en Girona\n   #1.2 Revise su seguro de hogar\n", app.Screen);
		app.Do("tap Revise su seguro de hogar");
		Assert.Matches(@"== Revise su seguro de hogar \[WebsiteView\] ==.*\n#1 WebView: http://\S+/DEMO/news/2\n(.*\n)*\s*Cinco consejos para que su seguro", app.Screen);
	}

	// Job 18: the unread group counts down as an alert is read, with the badge and the home flag; the
	// read alert is in the read group once the alerts are listed again.
	[Fact]
	public void ReadingAnAlertUpdatesGroupsCountsBadgeAndFlag()
	{
		SignIn();
		Assert.Contains("AlertsIcon (ic_home_flag_5.png)", app.Screen);
		app.Do("tap AlertsIcon");
		Assert.Contains("-- Unread · 5 --", app.Screen);
		Assert.DoesNotContain("-- Read --", app.Screen);

		app.Do("tap Hemos actualizado los datos de su póliza de hogar.");
		Assert.Contains("-- Unread · 4 --", app.Screen);
		Assert.Contains("(ic_alerts_flag_read.png) · Hemos actualizado", app.Screen);
		Assert.Contains("badge: 4", app.Screen);
		Assert.Contains("AlertsIcon (ic_home_flag_4.png)", app.Do("back"));

		app.Restart();
		app.Do("tap AlertsIcon");
		Assert.Matches(@"-- Unread · 4 --\n(   #1\.\d \(ic_alerts_flag_unread.png\).*\n){4}   -- Read --\n   #1\.5 \(ic_alerts_flag_read.png\) · Hemos actualizado", app.Screen);
	}

	// Job 19: the profile is shown, edited (name, alert switch, camera photo, language) and saved: the
	// phone keeps it, the server too; the change-password page opens in the session; the version shows.
	[Fact]
	public void ProfileIsEditedAndSavedOnThePhoneAndTheServer()
	{
		var photo = Path.Combine(Directory.CreateTempSubdirectory().FullName, "selfie.jpg");
		using (var bitmap = new SKBitmap(64, 64))
			File.WriteAllBytes(photo, bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());
		SignIn("clara", "Clara2024");
		app.Do("menu", "tap Profile");

		Assert.Equal("ProfilePage", app.Page);
		Assert.Matches("Entry: \"Clara\"\n.*\n.*Entry: \"Puig\"\n.*\n.*Entry: \"Serra\"\n.*\n.*Entry: \"clara.puig@example.com\"", app.Screen);
		Assert.StartsWith("Spanish [", app.Text("LanguagePicker"));
		Assert.Equal("v1.0", app.Text("Version"));
		app.Do("tap ChangePasswordLabel");
		Assert.Matches(@"WebView: http://\S+/DEMO/eClient/ChangePassword.mvc/ChangePassword/\?ec_Culture=en-GB&IsApp=True\n(.*\n)*\s*Clara Puig \(clara\)", app.Screen);

		app.Do("back", "type #3 Clarisa", "toggle #15", "camera " + photo, "tap UserImage", "pick LanguagePicker 2", "tap #24");
		Assert.Contains("ALERT Language: ", app.Screen);
		app.Do("answer OK");
		Assert.Equal("HomePage", app.Page);
		Assert.Equal("Clarisa Puig", app.Text("UsernameLabel"));
		Assert.EndsWith(".jpg", app.Text("UserImage"));

		app.Restart();
		app.Do("menu", "tap Perfil");
		Assert.Contains("Entry: \"Clarisa\"", app.Screen);
		Assert.Equal(new[] { "Sí", "No", "Sí", "Sí", "Sí" }, Regex.Matches(app.Screen, "Switch: (.*)").Select(m => m.Groups[1].Value));
		Assert.StartsWith("Català [", app.Text("LanguagePicker"));

		SignIn("clara", "Clara2024");
		Assert.Equal("Clarisa Puig", app.Text("UsernameLabel"));
	}

	// Job 20: started with the network off (after an online start), the saved sign-in serves cached data;
	// sections that need a connection are greyed and blocked, with messages; back online they open again.
	[Fact]
	public void OfflineServesCachedDataAndBlocksSectionsUntilOnline()
	{
		SignIn();
		app.Restart();
		PhoneState.SetNetwork(false);
		try
		{
			app.Restart();
			Assert.Equal("HomePage", app.Page);
			Assert.Contains("toast: No connection", app.Screen);
			Assert.Equal("btn_home_offices_disabled.png", app.Text("Menu6Image"));
			Assert.Equal("btn_home_contracts_disabled.png", app.Text("Menu1Image"));
			app.Do("tap Menu6Image");
			Assert.Equal("HomePage", app.Page);
			Assert.Contains("ALERT My requests: You need an internet connection", app.Do("tap PeticionGenerica"));
			app.Do("answer OK", "menu");
			Assert.Contains("· Offices (greyed)", app.Screen);
			Assert.Contains("· Phone numbers\n", app.Screen);
			app.Do("tap Offices");
			Assert.Equal("HomePage", app.Page);

			app.Do("tap Menu3Image");
			Assert.Contains("#1.3 Emergencias · 112", app.Screen);
			app.Do("back", "menu", "tap My policies");
			Assert.Contains("#3 List listView: 4 rows", app.Screen);

			app.Do("back", "network on");
			Assert.Equal("btn_home_offices.png", app.Text("Menu6Image"));
			app.Do("tap Menu6Image");
			Assert.Contains("Label: Oficina Girona", app.Screen);
		}
		finally
		{
			PhoneState.SetNetwork(true);
		}
	}

	// Job 21: the token goes to the hub and the device to the DrateRix services at sign-in; a message
	// shows a notification, sets the badge and refreshes the alerts flag; opening it starts the app
	// at its section.
	[Fact]
	public void PushRegistersAndAMessageNotifiesAndOpensItsSection()
	{
		app.Restart(newHome: true);
		var tag = Regex.Match(app.Screen, @"hub \w+: registered \[All, (android:[\w-]+)\] \| hub \w+: template defaultTemplate").Groups[1].Value;
		Assert.NotEmpty(tag);
		app.SignIn("marta", "Marta2024", savePassword: true);
		// The services know the tag: naming it as the old id of a new registration replaces it.
		var probe = "probe:" + tag;
		Assert.Equal(RegisterDevice(probe, null) - 1, RegisterDevice(probe, tag));

		var database = new DrateRixDatabase();
		var read = database.GetAlertsAsync().Result.First(a => a.Id == 701);
		read.Read = true;
		database.SaveAlertAsync(read).Wait();
		app.Do("push id=906 message=\"Tiene un aviso nuevo\" actionType=1 actionData=7 badge=3");
		Assert.Contains("notification 906: DrateRix: Tiene un aviso nuevo", app.Screen);
		Assert.Contains("badge: 3", app.Screen);
		Assert.Contains("AlertsIcon (ic_home_flag_4.png)", app.Screen);

		app.Do("open 906");
		Assert.Equal("AlertsPage", app.Page);
		Assert.Contains("-- Unread · 4 --", app.Screen);
	}

	int RegisterDevice(string id, string oldId)
	{
		var registration = new JsonObject
		{
			["Client"] = new JsonObject { ["CompanyCode"] = "DEMO", ["UserName"] = "marta", ["Password"] = "Marta2024" },
			["Device"] = new JsonObject { ["Platform"] = "fcm", ["RegistrationId"] = id, ["OldRegistrationId"] = oldId },
		};
		using var http = new HttpClient();
		var answer = http.PostAsync(url + "api/Devices/RegisterDevice", new StringContent(registration.ToJsonString(), Encoding.UTF8, "application/json")).Result;
		return int.Parse(answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
	}

	// Job 22: on a Spanish phone the switches say Sí/No, the password entries reveal and mask again,
	// and an HTML label shows its text without tags.
	[Fact]
	public void RenderersAndThePasswordEffectShowOnScreen()
	{
		CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("es-ES");
		try
		{
			app.Restart(newHome: true);
			app.Do("type ConfirmPasswordEntry Secreto1");
			Assert.Equal("********", app.Text("ConfirmPasswordEntry"));
			app.Do("reveal ConfirmPasswordEntry");
			Assert.Equal("\"Secreto1\"", app.Text("ConfirmPasswordEntry"));

			app.Do("tap GoToLoginLabel", "type PasswordEntry Marta2024", "reveal PasswordEntry");
			Assert.Equal("\"Marta2024\"", app.Text("PasswordEntry"));
			app.Do("reveal PasswordEntry");
			Assert.Equal("*********", app.Text("PasswordEntry"));
			Assert.Equal("No", app.Text("SavePasswordSwitch"));
			app.Do("toggle SavePasswordSwitch");
			Assert.Equal("Sí", app.Text("SavePasswordSwitch"));

			app.Do("type BrokerageEntry DEMO", "type UsernameEntry marta", "tap LoginButton", "tap Menu6Image");
			Assert.Contains("Label: L-V 9:00-14:00 y 16:00-19:00 / Agosto: 9:00-14:00\n", app.Screen);
			app.Do("menu", "tap Perfil");
			Assert.Equal(Enumerable.Repeat("Sí", 5), Regex.Matches(app.Screen, "Switch: (.*)").Select(m => m.Groups[1].Value));
		}
		finally
		{
			CultureInfo.DefaultThreadCurrentUICulture = null;
		}
	}
}
