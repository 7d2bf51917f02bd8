/*
 * A PIN entry page that finishes an automatic login. It holds the brokerage, VAT and password
 * values passed in from the previous step and sends them with the typed PIN for validation. The
 * validation result decides the next page: a message page with an error code, or, after a second
 * brokerage login, the main MasterView with a saved local profile. Both requests need
 * App.CurrentApp.Configuration, so each path loads it first when it is missing.
 */
using System;
using System.Threading.Tasks;
using DrateRix.Models;
using DrateRix.Resources;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class PinPage : ContentPage
    {
        private bool _registerMode = false;
        int MinLength = 4;
        /// <summary>
        /// Upper bound for the PIN length, enforced in OnEntryPINChanged as the user types.
        /// </summary>
        int MaxLength = 9;

        public PinPage(String brokerageEntry, String vatEntry, string passwordEntry)
        {
            InitializeComponent();

            var OSVersion = DependencyService.Get<IPlatformVersionInfo>().GetOSVersion();

            NotificationLabel.Text = AppResources.AutoRegisterPINSended;

            // These entries stay hidden but still hold the credentials that DoPINLogin reads from
            // their Text.
            BrokerageEntry.IsVisible = false;
            VATEntry.IsVisible = false;
            PasswordEntry.IsVisible = false;

            BackButton.Text = AppResources.BackButton.ToUpperInvariant();

            VATEntry.Text = vatEntry;
            PasswordEntry.Text = passwordEntry;

            // When no configuration is loaded, it is fetched by blocking on the async call, so the
            // constructor waits for the network request before it returns.
            if(App.CurrentApp == null || App.CurrentApp.Configuration == null)
            {
                if (!string.IsNullOrEmpty(BrokerageEntry.Text)) { 

                    Configuration configuration = App.CurrentApp.Configuration;


                    if (configuration == null) { 
					    var services = new Data.DrateRixServices(Constants.DrateRixServicesUrl);
                        configuration = Task.Run(() => services.GetConfigurationAsync(BrokerageEntry.Text)).Result;
                        App.CurrentApp.Configuration = configuration;
                    }
                }
            }

            // Broker builds replace the brokerage value from the caller with the fixed
            // ConstantsBroker value.
            if (ConstantsBroker.isBroker)
            {
                BrokerageEntry.Text = ConstantsBroker.brokerageEntry;
            }
            else
            {
                BrokerageEntry.Text = brokerageEntry;
            }
            Title = ConstantsBroker.appName;


            LoginButton.Clicked += (sender, e) =>
            {
                DoPINLogin();
            };

            // Back replaces the whole navigation stack with a fresh LoginPage instead of popping
            // this page.
            BackButton.Clicked += async (sender, e) =>
            {
                    await GoRegisterPage();
            };
        }

        private void OnPINEntryCompleted(object sender, EventArgs e)
        {
            // An empty PIN only shows the error label; no request is made.
            if (!String.IsNullOrEmpty(PINEntry.Text) && PINEntry.Text.Length > 0)
            {
                PINErrorLabel.IsVisible = false;
                DoPINLogin();
            }
            else
            {
                PINErrorLabel.IsVisible = true;
            }
        }


        private void OnEntryPINChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Only the last character is trimmed, so typing a tenth digit leaves the first nine.
            if (entry.Text.Length > MaxLength)
            {
                var entryText = entry.Text;

                entryText = entryText.Remove(entryText.Length - 1);
                entry.Text = entryText;
            }
        }

        async Task GoRegisterPage()
        {
                Application.Current.MainPage = new NavigationPage(new LoginPage(true, false));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Helpers.GAService.TrackPage(this.GetType().Name);
        }

        /// <summary>
        /// The busy indicator is shown for the whole attempt and hidden at the end, after either
        /// success or a caught exception.
        /// </summary>
        async void DoPINLogin()
        {
            indicatorContainer.IsVisible = true;
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            try
            {
                //Try to fix iOS autocompleted PIN entry not setting .Text property
                if (Device.RuntimePlatform == "iOS" && String.IsNullOrEmpty(PINEntry.Text) && !String.IsNullOrEmpty(PINEntry.EntryText))
                {
                    PINEntry.Text = PINEntry.EntryText;
                }

                // Ensures ServicesUrl is available before the validation and login requests are
                // built.
                if (App.CurrentApp.Configuration == null)
                {
                    var services = new Data.DrateRixServices(Constants.DrateRixServicesUrl);
                    App.CurrentApp.Configuration = await services.GetConfigurationAsync(BrokerageEntry.Text);
                }

                var numError = await AutoLoginPinValidation(BrokerageEntry.Text, PasswordEntry.Text, VATEntry.Text, PINEntry.Text);

                // Validation codes: null means an unrecognised reply and shows message code 1; 1
                // to 7 are passed to MsgPage; 0 continues to the full login.
                if (numError == null)
                {
                    Application.Current.MainPage = new NavigationPage(new MsgPage("PinPage", 1, PINEntry.Text));
                }
                else if(numError != 0)
                {
                    Application.Current.MainPage = new NavigationPage(new MsgPage("PinPage", numError.Value, PINEntry.Text));
                }
                else
                {
                    var brokeragePinServices = new Data.BrokerageServices(App.CurrentApp.Configuration.ServicesUrl);
                    var resultLogin = await brokeragePinServices.Login(BrokerageEntry.Text, VATEntry.Text, PasswordEntry.Text, AppResources.Culture.Name);

                    // The brokerage login counts as successful only when it returns "302"; any
                    // other reply shows message code 999 with the brokerage and VAT values.
                    if (resultLogin != "302")
                    {
                        Application.Current.MainPage = new NavigationPage(new MsgPage("PinPage", 999, BrokerageEntry.Text, VATEntry.Text));
                    }
                    else
                    {
                        var db = new Data.DrateRixDatabase();

                        if (App.CurrentApp.Profile != null)
                        {
                            // A stored profile for another user or company causes the local
                            // database to be recreated and the profile discarded, so data from the
                            // earlier account does not carry over.
                            if (VATEntry.Text != App.CurrentApp.Profile.Username || BrokerageEntry.Text != App.CurrentApp.Profile.Company)
                            {
                                await db.CreateDatabaseAsync(true);
                                App.CurrentApp.Profile = null;
                            }
                        }

                        if (App.CurrentApp.Profile == null)
                        {
                            var services = new Data.Services();
                            App.CurrentApp.Profile = await services.GetProfile();

                            // In register mode the newly fetched profile is also posted back to
                            // the service.
                            if (App.CurrentApp.IsRegisterMode)
                            {
                                await services.PostProfileAsync(App.CurrentApp.Profile);
                            }
                        }

                        // The entered credentials always overwrite the profile fields, and
                        // SavePassword is set to false before saving.
                        App.CurrentApp.Profile.Company = BrokerageEntry.Text;
                        App.CurrentApp.Profile.Username = VATEntry.Text;
                        App.CurrentApp.Profile.Password = PasswordEntry.Text;
                        App.CurrentApp.Profile.SavePassword = false;

                        await db.SaveProfileAsync(App.CurrentApp.Profile);

                        Application.Current.MainPage = new MasterView();
                    }
                }
            }


            catch (TaskCanceledException)
            {
                // A timed-out request shows a timeout alert instead of the generic login error.
                await DisplayAlert(AppResources.ErrorTitle, AppResources.ServerRequestTimeout, AppResources.OKButton);
            }

            catch (Exception exception)
            {
                string strErr;

                // A message containing "NameResolutionFailure" is reported as no connection; any
                // other message is formatted into the UnableToLogin text.
                if (exception.Message.Contains("NameResolutionFailure"))
                {
                    strErr = AppResources.NoConnectionAvailable;
                }
                else
                {
                    strErr = string.Format(AppResources.UnableToLogin, exception.Message);
                }

                await DisplayAlert(AppResources.ErrorTitle, strErr, AppResources.OKButton);
            }
            

            indicatorContainer.IsVisible = false;
            activityIndicator.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Maps the validation reply to a nullable code. For example, "302" gives 0, "4" gives 4
        /// and "500" gives null. The reply "0" also gives 0, so DoPINLogin treats it like "302".
        /// </summary>
        private async Task<int?> AutoLoginPinValidation(string brokerageEntry, string passwordEntry, string vatEntry, string pinEntry)
        {
            int? numError = null;

            if (App.CurrentApp.Configuration == null)
            {
                var servicesDrateRix = new Data.DrateRixServices(Constants.DrateRixServicesUrl);
                App.CurrentApp.Configuration = Task.Run(() => servicesDrateRix.GetConfigurationAsync(BrokerageEntry.Text)).Result;
            }

            Data.BrokerageServices brokerageServices = new Data.BrokerageServices(App.CurrentApp.Configuration.ServicesUrl);
            // Cookies are reset before the validation request.
            brokerageServices.ResetCookies();
            var validationPinUserResponse = await brokerageServices.AutoLoginPinValidation(brokerageEntry, passwordEntry, vatEntry, pinEntry, AppResources.Culture.Name);

            switch (validationPinUserResponse)
            {
                case "302":
                    numError = 0;
                    break;
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":

                    // Every case that reaches this point is a single digit from 0 to 7, so the
                    // parse always succeeds.
                    int PINCheck;
                    int.TryParse(validationPinUserResponse, out PINCheck);
                    numError = PINCheck;

                    break;
            }

            return numError;
        }
    }
}
