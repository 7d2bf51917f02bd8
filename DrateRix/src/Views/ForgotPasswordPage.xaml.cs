/*
 * Handles company configuration lookup, self-registration and sign-in against the brokerage
 * services, keeping App.CurrentApp's configuration and profile in step with the local database.
 * Offline, sign-in is checked only against the cached profile. Online, string result codes from
 * the services decide the outcome. The password entry handler caps input at PasswordMaxLength
 * characters.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using DrateRix.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.Renders;
using DrateRix.Helpers;
using System.Threading.Tasks;

namespace DrateRix.Views
{
	public partial class ForgotPasswordPage : ContentPage
	{
		public ForgotPasswordPage(string company)
		{
		}

		bool _registerMode;

		protected override void OnAppearing()
		{
			base.OnAppearing();

			GAService.TrackPage(this.GetType().Name);
		}

		private void OnBrokerageEntryCompleted(object sender, EventArgs e)
		{
		}

		private void OnUsernameEntryCompleted(object sender, EventArgs e)
		{
		}

		private void OnPasswordEntryCompleted(object sender, EventArgs e)
		{
		}

		private void OnConfirmPasswordEntryCompleted(object sender, EventArgs e)
		{
		}
        
        private async Task DoChangePassord(string brokerageEntry, string usernameEntry, string passwordEntry, string confirmPasswordEntry)
        {
        }

        /// <summary>
        /// Returns true only when the services return a configuration for the company; the
        /// configuration is then set on the app and saved locally.
        /// </summary>
        private async Task<bool> Register(string company)
        {
            var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);

            var configuration = await drateRixServices.GetConfigurationAsync(company);

            if(configuration != null)
            {
                App.CurrentApp.Configuration = configuration;

                var db = new DrateRixDatabase();
                await db.SaveConfigurationAsync(configuration);
            }
                
            return configuration != null;
        }
        
		private async Task<int?> AutoRegister(string company, string vat, string password, string confirmPassword, string culture)
        {
			// Stays null unless the online call returns one of the codes handled below.
			int? numError = null;

			// Profile da app
			var profile = App.CurrentApp.Profile;

			// When offline, the method returns null whether or not the cached profile matches.
			if (App.CurrentApp.IsOffline)
			{
				if (profile != null && profile.Company == company && profile.Username == vat && 
					profile.Password == password && profile.Language == culture)
					return null;
			}
			else
			{
				// Needs App.CurrentApp.Configuration to be set, for example by Register, because
				// its ServicesUrl is read here.
				var authenticationService = new BrokerageServices(App.CurrentApp.Configuration.ServicesUrl);
				authenticationService.ResetCookies();

				string autoRegisterResult = await authenticationService.AutoRegister(company, vat, password, culture);

				switch (autoRegisterResult)
				{
					// "302" maps to 0, so a "302" and a "0" reply give the same result.
					case "302":
						numError = 0;
						break; 
					// Each single-digit code from "0" to "7" becomes the same number, for example
					// "4" gives 4; any other reply leaves null.
					case "0":
					case "1":
					case "2":
					case "3":
					case "4":
					case "5":
					case "6":
					case "7":
						int.TryParse(autoRegisterResult, out int resultCode);
						numError = resultCode;
						break;
				}
			}

			return numError;
        }
        
		public async Task<bool> Login(string company, string username, string password, bool savePassword, string culture)
        {
			var authenticated = false;

			// Profile da app
			var profile = App.CurrentApp.Profile;

			// Offline, every field of the cached profile, language included, must equal the given
			// values.
			if (App.CurrentApp.IsOffline)
			{
				// Validar se o profile da base de dados corresponde
				if (profile != null && profile.Company == company && profile.Username == username && 
					profile.Password == password && profile.Language == culture)
				{
					authenticated = true;
				}
			}
			else
			{
				var authenticationService = new BrokerageServices(App.CurrentApp.Configuration.ServicesUrl);
                authenticationService.ResetCookies();

				// Autenticar o utilizador atraves de login no webService da seguradora 
				string resultLogin = await authenticationService.Login(company, username, password, culture);

				// Only "302" signs the user in; any reply other than "ClientInvalid" fails without
				// an alert.
				if (resultLogin == "302")
				{
					authenticated = true;
				}
					
				else if (resultLogin == "ChangePassword")
				{
					authenticated = false;
				}
				else if (resultLogin == "ClientInvalid")
				{
					authenticated = false;
					await DisplayAlert(AppResources.ErrorTitle, AppResources.LoginClientInvalid, AppResources.OKButton);
				}

				if (authenticated)
				{
					var db = new DrateRixDatabase();

					// A cached profile for another user or company is discarded and the database
					// is recreated, so that user's data does not remain.
					if (profile != null)
					{
						if (username != profile.Username || company != profile.Company)
						{
							await db.CreateDatabaseAsync(true);
							profile = null;
						}
					}

					// The profile is fetched from the services when none was cached or the old one
					// was discarded; in register mode it is also posted back.
					if(profile == null)
					{
						var services = new Services();

						// Obter os dados do utilizador
						App.CurrentApp.Profile = profile = await services.GetProfile();

						if (App.CurrentApp.IsRegisterMode)
						{
							await services.PostProfileAsync(profile);
						}
					}

					// Atualizar o profile
					profile.Company = company;
					// Credentials are updated on every successful online sign-in, but Language is
					// not changed here.
					profile.Username = username;
					profile.Password = password;
					profile.SavePassword = savePassword;

					// Guardar o profile na base de dados
					await db.SaveProfileAsync(profile);
				}
			}

			return authenticated;
		}

        private async Task DoForgotPassword()
        {
        }


        const int PasswordMinLength = 5;
        const int PasswordMaxLength = 12;

        /// <summary>
        /// Setting Text raises TextChanged again, so text pasted at 15 characters is trimmed one
        /// character per event until it reaches 12.
        /// </summary>
        void OnEntryPasswordChanged(object sender, TextChangedEventArgs e)
        {
            var passwordEntry = (Entry)sender;

            if (passwordEntry.Text.Length > PasswordMaxLength)
            {
                string text = passwordEntry.Text;
                // Typing a 13th character, as in "abcdefghijklm", yields "abcdefghijkl".
                text = text.Remove(text.Length - 1); // remove last char
                passwordEntry.Text = text;
            }
        }
	}
}
