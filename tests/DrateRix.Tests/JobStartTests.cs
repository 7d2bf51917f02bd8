using System;
using System.Globalization;
using System.Text.RegularExpressions;
using DrateRix.Data;
using DrateRix.Models;
using DrateRix.Resources;

namespace DrateRix.Tests;

[Collection(ServerCollection.Name)]
public class JobStartTests : IClassFixture<AppSession>
{
	readonly AppSession app;

	public JobStartTests(AppSession app) => this.app = app;

	// Job 1: no stored profile opens registration; a saved password signs in silently next start.
	[Fact]
	public void StoredProfileDecidesTheFirstScreen()
	{
		app.Restart(newHome: true);
		Assert.Equal("LoginPage", app.Page);
		Assert.NotNull(app.Text("VATEntry"));
		app.SignIn("marta", "Marta2024", savePassword: true);
		Assert.Equal("HomePage", app.Page);
		app.Restart();
		Assert.Equal("HomePage", app.Page);
		Assert.Equal("Marta Ferrer", app.Text("UsernameLabel"));
	}

	// Job 1: started offline, the saved credentials (and the configuration an online start stored)
	// open the main view, which says it is offline.
	[Fact]
	public void OfflineStartAcceptsTheSavedCredentials()
	{
		app.Restart(newHome: true);
		app.SignIn("marta", "Marta2024", savePassword: true);
		app.Restart();
		try
		{
			app.Do("network off", "restart");
			Assert.Equal("HomePage", app.Page);
			Assert.Contains("toast: " + AppResources.NoConnectionTitle + " " + AppResources.NoConnectionText, app.Screen);
		}
		finally
		{
			app.Do("network on");
		}
	}

	// Job 1: a saved password that the eClient service answers must change opens the change-password
	// page over sign-in at start.
	[Fact]
	public void SavedPasswordToChangeOpensItsPageAtStart()
	{
		app.Restart(newHome: true);
		app.SignIn("marta", "Marta2024", savePassword: true);
		var database = new DrateRixDatabase();
		var profile = database.GetProfileAsync().Result;
		profile.Username = "pere";
		profile.Password = "Pere2024";
		database.SaveProfileAsync(profile).Wait();
		app.Restart();

		Assert.Equal("WebsiteView", app.Page);
		Assert.Contains("/DEMO/eClient/ChangePassword.mvc/ChangePassword/", app.Screen);
		Assert.Contains("Pere Roca (pere)", app.Screen);
		app.Do("back");
		Assert.Equal("\"pere\"", app.Text("UsernameEntry"));
	}

	// Job 2: empty fields, a short password and wrong credentials show their labels; a disabled
	// client gets its alert; a password that must change opens its page in the session; a good
	// sign-in opens the main view and stores the profile, so the next start asks to sign in.
	[Fact]
	public void SignInChecksTheCredentials()
	{
		app.Restart(newHome: true);
		app.Do("tap GoToLoginLabel", "type BrokerageEntry DEMO", "tap LoginButton");
		Assert.Equal(AppResources.EmailOrPasswordError, app.Text("EmailOrPasswordErrorLabel"));
		app.Do("type UsernameEntry marta", "type PasswordEntry Mar24", "tap LoginButton");
		Assert.Equal(AppResources.PasswordLengthError, app.Text("PasswordLengthErrorLabel"));
		Assert.Null(app.Text("EmailOrPasswordErrorLabel"));
		app.Do("type PasswordEntry Marta2025", "tap LoginButton");
		Assert.NotNull(app.Text("EmailOrPasswordErrorLabel"));

		app.Do("type UsernameEntry joan", "type PasswordEntry Joan2024", "tap LoginButton");
		Assert.Contains($"ALERT {AppResources.ErrorTitle}: {AppResources.LoginClientInvalid}", app.Screen);
		app.Do("answer " + AppResources.OKButton);

		app.Do("type UsernameEntry pere", "type PasswordEntry Pere2024", "tap LoginButton");
		Assert.Equal("WebsiteView", app.Page);
		Assert.Contains("/DEMO/eClient/ChangePassword.mvc/ChangePassword/", app.Screen);
		Assert.Contains("Pere Roca (pere)", app.Screen);

		app.Do("back", "type UsernameEntry marta", "type PasswordEntry Marta2024", "tap LoginButton");
		Assert.Equal("Marta Ferrer", app.Text("UsernameLabel"));
		app.Restart();
		Assert.Equal("LoginPage", app.Page);
		Assert.NotNull(app.Text("UsernameEntry"));
		Assert.Null(app.Text("VATEntry"));
	}

	// Job 3: brokerage, VAT, password (by the brokerage's limits) and confirmation are checked; a
	// server code shows its message and button, which leads back to registration; the PIN sent
	// signs the new user in.
	[Fact]
	public void RegisterSendsAPinThatSignsIn()
	{
		string Register(string brokerage, string vat) => app.Do("type BrokerageEntry " + brokerage, "type VATEntry " + vat,
			"type PasswordEntry Laura2024", "type ConfirmPasswordEntry Laura2024", "tap LoginButton");

		app.Restart(newHome: true);
		app.Do("tap LoginButton");
		Assert.NotNull(app.Text("BrokerageErrorLabel"));
		app.Do("type BrokerageEntry DEMO", "enter BrokerageEntry", "tap LoginButton");
		Assert.NotNull(app.Text("VatOrPasswordErrorLabel"));
		app.Do("type VATEntry 12345678Z", "type PasswordEntry Gil24", "tap LoginButton");
		Assert.Matches("6.* 10 ", app.Text("PasswordLengthErrorLabel"));
		app.Do("type PasswordEntry Laura2024", "type ConfirmPasswordEntry Laura2025", "tap LoginButton");
		Assert.NotNull(app.Text("ConfirmPasswordErrorLabel"));
		Register("NOPE", "12345678Z");
		Assert.NotNull(app.Text("BrokerageErrorLabel"));

		Register("DEMO", "99999999R");
		Assert.Equal(string.Format(AppResources.LOGIN_USER_NO_EXISTS, "99999999R", "DEMO", "Laura2024"), app.Text("NotificationLabel"));
		Assert.Equal(AppResources.OKButton, app.Text("ActionButton"), ignoreCase: true);
		app.Do("tap ActionButton");
		Assert.NotNull(app.Text("VATEntry"));

		Register("DEMO", "12345678Z");
		Assert.Equal(AppResources.AutoRegisterPINSended, app.Text("NotificationLabel"));
		app.Do("type PINEntry 1111", "enter PINEntry");
		Assert.Equal(string.Format(AppResources.VALIDATION_PIN_NOK, "1111"), app.Text("NotificationLabel"));
		Assert.Equal(AppResources.BackButton, app.Text("ActionButton"), ignoreCase: true);
		app.Do("tap ActionButton");
		Assert.NotNull(app.Text("VATEntry"));

		Register("DEMO", "12345678Z");
		app.Do("type PINEntry 4821", "tap LoginButton");
		Assert.Equal("Laura Gil", app.Text("UsernameLabel"));
	}

	// Job 4: forgot password opens the eClient page of the typed brokerage; registering without a
	// brokerage, it asks for one.
	[Fact]
	public void ForgotPasswordOpensTheBrokeragePage()
	{
		app.Restart(newHome: true);
		app.Do("tap ForgotPasswordLabel");
		Assert.NotNull(app.Text("BrokerageErrorLabel"));
		app.Do("tap GoToLoginLabel", "type BrokerageEntry NORTE", "tap ForgotPasswordLabel");
		Assert.Equal("WebsiteView", app.Page);
		Assert.Contains("/NORTE/eClient/RememberPassword.mvc/RememberPassword/", app.Screen);
		Assert.Contains("Norte Mediação de Seguros", app.Screen);
		app.Do("back");
		Assert.Equal("LoginPage", app.Page);
	}

	// Job 5: the user's name, unread-alerts flag and pending-requests badge; each tile opens its
	// section and the toolbar the general request; a stored claim shows the banner; a brokerage
	// without requests shows neither their tile nor the general request.
	[Fact]
	public void HomeShowsTheUserAndOpensEachSection()
	{
		app.Restart(newHome: true);
		app.SignIn("marta", "Marta2024");
		Assert.Equal("Marta Ferrer", app.Text("UsernameLabel"));
		Assert.Contains("AlertsIcon (ic_home_flag_5.png)", app.Screen);
		var badge = app.Text("LabelRequestItemsCount");
		foreach (var (tile, page) in new[] { ("Menu1Image", "ContractsPage"), ("Menu2Image", "PoliciesPage"), ("Menu3Image", "PhonesPage"),
			("Menu5Image", "ProductsPage"), ("Menu6Image", "OfficesPage"), ("PeticionGenerica", "NewRequestPage") })
		{
			app.Do("tap " + tile);
			Assert.Equal(page, app.Page);
			app.Do("back");
		}
		app.Do("tap Menu4Image");
		Assert.Equal("RequestsPage", app.Page);
		Assert.Equal(Regex.Matches(app.Screen, "ic_request_yellow").Count.ToString(), badge);

		// A claim whose sending failed stays in the phone's store.
		new DrateRixDatabase().SaveNewClaimAsync(new NewClaim { PolicyId = "none", Date = DateTime.Today, Description = "Stored" }).Wait();
		app.Do("back");
		Assert.Contains(AppResources.PendingClaimWarningTitle + " " + AppResources.PendingClaimWarningClickHere, app.Screen);

		app.Restart(newHome: true);
		app.SignIn("rui", "Norte2024", brokerage: "NORTE");
		Assert.Equal("Rui Sousa", app.Text("UsernameLabel"));
		Assert.Null(app.Text("Menu4Image"));
		Assert.DoesNotContain("PeticionGenerica", app.Screen);
	}

	// Job 6: every menu entry opens its section; close session returns to sign-in.
	[Fact]
	public void MenuOpensEverySection()
	{
		app.Restart(newHome: true);
		app.SignIn("marta", "Marta2024");
		var pages = new[] { "HomePage", "ContractsPage", "PoliciesPage", "PhonesPage", "OfficesPage", "RequestsPage", "ProductsPage", "FeedPage", "AlertsPage", "ProfilePage", "LoginPage" };
		foreach (var i in new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 10 })
		{
			Assert.Contains($"listView: {pages.Length} rows", app.Do("menu"));
			app.Do($"tap #1.{i + 1}");
			Assert.Equal(pages[i], app.Page);
		}
		Assert.NotNull(app.Text("UsernameEntry"));
	}

	// Job 23: the device language picks the texts; the language stored in the profile at sign-in
	// wins over the device's at the next start.
	[Fact]
	public void DeviceOrProfileLanguagePicksTheTexts()
	{
		try
		{
			CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ca-ES");
			app.Restart(newHome: true);
			Assert.Equal("Heu oblidat la contrasenya?", app.Text("ForgotPasswordLabel"));
			app.SignIn("marta", "Marta2024", savePassword: true);
			Assert.Equal("Els meus contractes", app.Text("Menu1Text"));
			CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-PT");
			app.Restart();
			Assert.Equal("Els meus contractes", app.Text("Menu1Text"));
			app.Restart(newHome: true);
			Assert.Equal("Esqueceu-se da palavra-passe?", app.Text("ForgotPasswordLabel"));
		}
		finally
		{
			CultureInfo.DefaultThreadCurrentUICulture = null;
		}
	}
}
