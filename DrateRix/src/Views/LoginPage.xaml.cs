/*
 * Drives one screen that handles both sign-in and self-registration, and the registerMode
 * constructor flag decides which entries, labels and images are shown. Completing an entry moves
 * focus forward and calls LoadLimitacionesLogin, which copies per-brokerage password length bounds
 * into PasswordMinLength and PasswordMaxLength. DoLogin checks the fields against those bounds,
 * then calls Login, or Register followed by AutoRegister, and replaces
 * Application.Current.MainPage on success. App.CurrentApp's Configuration, Profile, IsOffline and
 * IsRegisterMode are shared state that most methods here read or overwrite. The forgot-password
 * and change-password flows open server pages in WebsiteView, passing cookies taken from Services.
 */
using Plugin.Settings;
using Plugin.Toasts;
using DrateRix.Data;
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateRix.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Becomes true only after a LoadLimitacionesLogin call whose result reports Success. While
        /// it is false, every call fetches again; once it is true, DoLogin shows
        /// limitacionesLoginLoaded.Resource for registration length errors.
        /// </summary>
        private bool hasLimitacionesLogin = false;
        /// <summary>
        /// Holds the last fetched result. On success its BrokerEntry is stamped with the brokerage
        /// code it was loaded for, so a later call with a different code (compared ignoring case)
        /// fetches again.
        /// </summary>
        private DrateRix.Models.LimitacionesLogin limitacionesLoginLoaded;
        /// <summary>
        /// DoLogin branches on this copy of the constructor flag rather than on
        /// App.CurrentApp.IsRegisterMode, because DoLogin itself sets the shared flag to false
        /// after each attempt.
        /// </summary>
        bool _registerMode;
        /// <summary>
        /// These are defaults until server limits load and overwrite them. Login mode checks only
        /// the minimum, while registration checks both bounds.
        /// </summary>
        int PasswordMinLength = 8;
        int PasswordMaxLength = 10;

        /// <summary>
        /// Opens in login mode without starting the change-password flow.
        /// </summary>
        public LoginPage() : this (false, false)
        {
        }

        public LoginPage(bool registerMode, bool changePassword)
        {
            InitializeComponent();

            this.Version.Text = DependencyService.Get<IPlatformVersionInfo>().GetOSVersion();

            // Stored on shared app state so the entry handlers, Login and DoForgotPassword can
            // tell which mode the page is in.
            App.CurrentApp.IsRegisterMode = registerMode;
            _registerMode = registerMode;
            if (registerMode)
            {
                this.BackImage.Source = ImageSource.FromResource("DrateRix.Images.bg_register.png");

				this.LogoImage.Source = null;

				// Hidden for broker builds; the if below then fixes the text and disables the
				// entry, or makes it visible and editable.
				this.BrokerageEntry.IsVisible = !ConstantsBroker.isBroker;
                this.GoToRegisterLabel.IsVisible = false;
                // Collapses the first column of AdvancedActions, since GoToRegisterLabel is hidden
                // in this mode.
                this.AdvancedActions.ColumnDefinitions[0].Width = 0;
                this.LoginButton.Text = AppResources.RegisterButton;
                this.Title = ConstantsBroker.appName;

                this.GoToLoginLabel.IsVisible = true;

                this.SavePasswordSwitch.IsVisible = false;
                this.SavePasswordLabel.IsVisible = false;
                this.UsernameEntry.IsVisible = false;
                this.VATEntry.IsVisible = true;
                this.ConfirmPasswordEntry.IsVisible = true;

                if (ConstantsBroker.isBroker) {
                    this.BrokerageEntry.Text = ConstantsBroker.brokerageEntry;
					this.BrokerageEntry.IsEnabled = false;					
                } else {
                    this.BrokerageEntry.IsEnabled = true;
					this.BrokerageEntry.IsVisible = true;					
                }
            } else  
            {
                // The form is prefilled only when a saved profile chose SavePassword and a
                // configuration exists. The password goes into both Text and EntryText, because
                // DoLogin reads EntryText back on iOS when Text is empty.
                if (App.CurrentApp != null && App.CurrentApp.Profile != null && App.CurrentApp.Configuration != null && App.CurrentApp.Profile.SavePassword)
                {
                    this.SavePasswordSwitch.IsToggled = App.CurrentApp.Profile.SavePassword;
                    this.BrokerageEntry.Text = App.CurrentApp.Configuration.CompanyCode;
                    this.UsernameEntry.Text = App.CurrentApp.Profile.Username;
                    this.PasswordEntry.Text = App.CurrentApp.Profile.Password;
                    this.PasswordEntry.EntryText = App.CurrentApp.Profile.Password;
                }

                // When no configuration exists but a brokerage code is known, it is fetched
                // synchronously here, so the background and logo below can use its URLs.
                if (App.CurrentApp == null || App.CurrentApp.Configuration == null)
                {
                    if (!string.IsNullOrEmpty(this.BrokerageEntry.Text))
                    {
                        if (App.CurrentApp.Configuration == null)
                        {
                            var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
                            var configurationApp = Task.Run(() => drateRixServices.GetConfigurationAsync(this.BrokerageEntry.Text)).Result;
                            App.CurrentApp.Configuration = configurationApp;
                        }
                    }
                }

                this.GoToRegisterLabel.IsVisible = true;
                this.GoToLoginLabel.IsVisible = false;
                this.SavePasswordSwitch.IsVisible = true;
                this.SavePasswordLabel.IsVisible = true;
                this.UsernameEntry.IsVisible = true;
                this.VATEntry.IsVisible = false;
                this.ConfirmPasswordEntry.IsVisible = false;
                // Broker builds replace any saved company code with the fixed one and hide the
                // entry.
                if (ConstantsBroker.isBroker)
                {
                    this.BrokerageEntry.Text = ConstantsBroker.brokerageEntry;
					this.BrokerageEntry.IsVisible = false;
				}
                else
                {
					this.BrokerageEntry.IsVisible = true;
				}

                // A remote background is cached for one day, since TimeSpan(1,0,0,0) is 1 day.
                // Without a URL the bundled image is used.
                string background = App.CurrentApp.Configuration != null ? App.CurrentApp.Configuration.BackgroundImageUrl : null;
                if (!String.IsNullOrEmpty(background))
                {
                    this.BackImage.Source = new UriImageSource
                    {
                        Uri = new Uri(background),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                }
                else
                {
                    this.BackImage.Source = ImageSource.FromResource("DrateRix.Images.bg_register.png");
                }

                // The logo is set only when the configuration supplies a URL; otherwise LogoImage
                // keeps whatever the XAML gave it.
                string logo = App.CurrentApp.Configuration != null ? App.CurrentApp.Configuration.LargeLogoUrl : null;
                if (!String.IsNullOrEmpty(logo))
                {
                    this.LogoImage.Source = new UriImageSource
                    {
                        Uri = new Uri(logo),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                }

                this.Title = ConstantsBroker.appName;
            }

            this.LoginButton.Clicked += async (object sender, EventArgs e) => {
                await DoLogin();
            };

            this.ForgotPasswordLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => {
                await DoForgotPassword();
            })});

            // Switching mode replaces the whole MainPage with a new LoginPage inside a new
            // NavigationPage rather than pushing onto the stack.
            this.GoToRegisterLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                Application.Current.MainPage = new NavigationPage(new LoginPage(true, false));
            })});

            this.GoToLoginLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                Application.Current.MainPage = new NavigationPage(new LoginPage(false, false));
            })});

            // Queued on the main thread so the change-password page is pushed after the
            // constructor has returned and the page can navigate.
            if (changePassword)
            {
                Device.BeginInvokeOnMainThread(async () => await DoChangePassword());
            }
        }

        /// <summary>
        /// Tries to load password limits for the current brokerage text each time the page is
        /// shown. LoadLimitacionesLogin catches its own exceptions, so this async void handler does
        /// not surface them.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);

            await LoadLimitacionesLogin(this.BrokerageEntry.Text);
        }

        async void OnBrokerageEntryCompleted(object sender, EventArgs e)
        {
            // Moves focus to the next field of the active form: VAT in registration, username in
            // login.
            if (App.CurrentApp.IsRegisterMode)
                this.VATEntry.Focus();
            else
                this.UsernameEntry.Focus();

            await LoadLimitacionesLogin(this.BrokerageEntry.Text);
        }

        async void OnVATEntryCompleted(object sender, EventArgs e)
        {
            this.PasswordEntry.Focus();

            await LoadLimitacionesLogin(this.BrokerageEntry.Text);
        }

        async void OnUsernameEntryCompleted(object sender, EventArgs e)
        {
            this.PasswordEntry.Focus();

            await LoadLimitacionesLogin(this.BrokerageEntry.Text);
        }

        async void OnPasswordEntryCompleted(object sender, EventArgs e)
        {
            // In registration, Return on the password only moves to the confirmation entry. In
            // login it loads limits and then submits.
            if (App.CurrentApp.IsRegisterMode)
            {
                this.ConfirmPasswordEntry.Focus();
            }
            else
            {
                await LoadLimitacionesLogin(this.BrokerageEntry.Text);

                DoLogin();
            }
        }

        async void OnConfirmPasswordEntryCompleted(object sender, EventArgs e)
        {
            // This is the last field of registration. Limits load first so DoLogin's length check
            // uses the server bounds when they are available.
            await LoadLimitacionesLogin(this.BrokerageEntry.Text);
            DoLogin();
        }

        /// <summary>
        /// Returns true only when a fetch ran and its result reported Success. It returns false
        /// when the fetch is skipped, when the brokerage text is empty, when the result is
        /// unsuccessful, or on any exception. Example: limits already loaded for "ABC" and a call
        /// with "abc" skips the fetch and returns false, while a call with "XYZ" fetches again.
        /// </summary>
        async Task<bool> LoadLimitacionesLogin(string brokerageEntry)
        {
            bool limitacoesLoadedSuccess = false;
            try
            {
                // A fetch happens when nothing has loaded yet, whenever the app is offline, or
                // when the loaded limits belong to a different, non-empty brokerage code.
                if (!hasLimitacionesLogin || App.CurrentApp.IsOffline || (hasLimitacionesLogin && !App.CurrentApp.IsOffline && limitacionesLoginLoaded != null && !String.IsNullOrEmpty(brokerageEntry) && !limitacionesLoginLoaded.BrokerEntry.Equals(brokerageEntry, StringComparison.OrdinalIgnoreCase)))
                {
                    if (!String.IsNullOrEmpty(brokerageEntry))
                    {
                        // The shared configuration is filled on demand here when still missing.
                        if (App.CurrentApp.Configuration == null)
                        {
                            var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
                            App.CurrentApp.Configuration = await drateRixServices.GetConfigurationAsync(brokerageEntry);
                        }

                        var loginsServices = new Services();
                        // Sends the profile's language when a profile exists, otherwise the
                        // current UI culture name.
                        var limitacionesLogin = await loginsServices.GetLimitacionesLoginAsync(App.CurrentApp.Profile != null ? App.CurrentApp.Profile.Language : AppResources.Culture.Name, brokerageEntry);
                        // Stored before Success is checked. On a failed result
                        // hasLimitacionesLogin and the length bounds keep their earlier values.
                        limitacionesLoginLoaded = limitacionesLogin;
                        if (limitacionesLoginLoaded.Success)
                        {
                            PasswordMinLength = limitacionesLoginLoaded.MinPasswordLength;
                            PasswordMaxLength = limitacionesLoginLoaded.MaxPasswordLength;
                            limitacionesLoginLoaded.BrokerEntry = brokerageEntry;
                            hasLimitacionesLogin = true;
                            limitacoesLoadedSuccess = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                limitacoesLoadedSuccess = false;
            }

            return limitacoesLoadedSuccess;
        }

       /// <summary>
       /// Shows the spinner and clears every error label. It then validates in a fixed order,
       /// showing only the first failing label, and performs login or registration. The spinner is
       /// hidden at the end even after a caught exception.
       /// </summary>
       async Task DoLogin()
        {
            indicatorContainer.IsVisible = true;
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            BrokerageErrorLabel.IsVisible = false;
            EmailOrPasswordErrorLabel.IsVisible = false;
            PasswordLengthErrorLabel.IsVisible = false;
            VatOrPasswordErrorLabel.IsVisible = false;
            ConfirmPasswordErrorLabel.IsVisible = false;

            PasswordLengthErrorLabel.Text = AppResources.PasswordLengthError;


            try
            {
                var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
                // Fetched again on every submit for the typed brokerage, so Login, AutoRegister
                // and later calls use that brokerage's ServicesUrl.
                App.CurrentApp.Configuration = await drateRixServices.GetConfigurationAsync(this.BrokerageEntry.Text);

                // On iOS, Text can be empty while EntryText holds the value, for example the saved
                // password set in the constructor. Copying it over lets the checks below see it.
                if (Device.RuntimePlatform == Device.iOS && string.IsNullOrEmpty(this.PasswordEntry.Text) && !string.IsNullOrEmpty(PasswordEntry.EntryText))
                {
                    PasswordEntry.Text = this.PasswordEntry.EntryText;
                }

                if (Device.RuntimePlatform == Device.iOS && string.IsNullOrEmpty(this.ConfirmPasswordEntry.Text) && !string.IsNullOrEmpty(ConfirmPasswordEntry.EntryText))
                {
                    ConfirmPasswordEntry.Text = this.ConfirmPasswordEntry.EntryText;
                }

                // Login checks run in this order: username or password empty, then shorter than
                // PasswordMinLength, then the server login. The upper bound is not checked here.
                if (!_registerMode)
                {
                    if (string.IsNullOrEmpty(this.UsernameEntry.Text) || string.IsNullOrEmpty(this.PasswordEntry.Text))
                    {
                        this.EmailOrPasswordErrorLabel.IsVisible = true;
                    }
                    else if (this.PasswordEntry.Text.Length < PasswordMinLength)
                    {
                        this.PasswordLengthErrorLabel.Text = AppResources.PasswordLengthError;
                        this.PasswordLengthErrorLabel.IsVisible = true;
                    }
                    else if (!await Login(this.BrokerageEntry.Text, this.UsernameEntry.Text, this.PasswordEntry.Text, this.SavePasswordSwitch.IsToggled, AppResources.Culture.Name))
                    {
                        this.EmailOrPasswordErrorLabel.IsVisible = true;
                    }
                    else
                    {
                        // Pops the navigation stack to its root before MainPage is replaced by
                        // MasterView.
                        if (Application.Current.MainPage != null)
                        {
                            await this.Navigation.PopToRootAsync();
                        }

                        Application.Current.MainPage = new MasterView();
                    }
                }
                else
                {
                    // Registration checks run in this order: brokerage, VAT or password empty,
                    // password length within [min, max], confirmation match, Register, then
                    // AutoRegister. With the default 8..10, "abcdefg" (7 characters) and
                    // "abcdefghijk" (11 characters) fail, and "abcdefgh" passes.
                    if (string.IsNullOrEmpty(this.BrokerageEntry.Text))
                    {
                        this.BrokerageErrorLabel.IsVisible = true;
                    }
                    else if (string.IsNullOrEmpty(this.VATEntry.Text) || string.IsNullOrEmpty(this.PasswordEntry.Text))
                    {
                        this.VatOrPasswordErrorLabel.IsVisible = true;
                    }
                    else if (this.PasswordEntry.Text.Length < PasswordMinLength || this.PasswordEntry.Text.Length > PasswordMaxLength)
                    {
						// Once server limits have loaded, their Resource text is shown as a toast
						// on Android or iOS and as an alert elsewhere. The label shows the same
						// text unless it starts with "$", in which case the generic localized
						// message is used.
						if (hasLimitacionesLogin)
						{
						    var notificator = DependencyService.Get<IToastNotificator>();

						    if ((Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
						    {
						        await notificator.Notify(ToastNotificationType.Error, AppResources.Password, limitacionesLoginLoaded.Resource, TimeSpan.FromSeconds(8));
						    }
						    else
						    {
						        await App.CurrentApp.MainPage.DisplayAlert(AppResources.Password, limitacionesLoginLoaded.Resource, AppResources.OKButton);
						    }

						    if (!String.IsNullOrEmpty(limitacionesLoginLoaded.Resource) && limitacionesLoginLoaded.Resource.StartsWith("$", StringComparison.OrdinalIgnoreCase))
						    {
						        PasswordLengthErrorLabel.Text = AppResources.PasswordLengthError;
						    }
						    else
						    {
						        PasswordLengthErrorLabel.Text = limitacionesLoginLoaded.Resource;
						    }
                        }
                        else
                        {
					       PasswordLengthErrorLabel.Text = AppResources.PasswordLengthError;
						}

						this.PasswordLengthErrorLabel.IsVisible = true;
                    }
                    else if (this.PasswordEntry.Text.CompareTo(this.ConfirmPasswordEntry.Text) != 0)
                    {
                        this.ConfirmPasswordErrorLabel.IsVisible = true;
                    }
                    else if (!await Register(this.BrokerageEntry.Text))
                    {
                        this.BrokerageErrorLabel.IsVisible = true;
                    }
                    else
                    {
                        // A result of 0 opens PinPage with the entered values. Any other code
                        // opens MsgPage with the "AutoRegister" key and that code. Null falls
                        // through to a normal Login that uses the VAT as username.
                        var result = await AutoRegister(this.BrokerageEntry.Text, this.VATEntry.Text, this.PasswordEntry.Text, this.ConfirmPasswordEntry.Text, AppResources.Culture.Name);
                        if (result != null)
                        {
                            if (result == 0)
                            {
                                Application.Current.MainPage = new NavigationPage(new PinPage(this.BrokerageEntry.Text, this.VATEntry.Text, this.PasswordEntry.Text));
                            }
                            else
                            {
                                Application.Current.MainPage = new NavigationPage(new MsgPage("AutoRegister", (int)result, new string[] { this.VATEntry.Text, this.BrokerageEntry.Text, this.PasswordEntry.Text }));
                            }
                        }
                        else if (!await Login(this.BrokerageEntry.Text, this.VATEntry.Text, this.PasswordEntry.Text, this.SavePasswordSwitch.IsToggled, App.CurrentApp.Profile != null ? App.CurrentApp.Profile.Language : AppResources.Culture.Name))
                        {
                            this.EmailOrPasswordErrorLabel.IsVisible = true;
                        }
                        else
                        {
                            Application.Current.MainPage = new MasterView();
                        }
                    }
                }

                // Runs after every outcome of the block above, including failed validation. It
                // posts push registration with the stored device token and clears IsRegisterMode.
                // Its exceptions are swallowed, so they do not change what the user saw.
                try
                {
                    var currentPlatform = NotificationHubHelper.GetCurrentPlatformName();
                    string pushDeviceToken = CrossSettings.Current.GetValueOrDefault<string>(Constants.PushDeviceToken);
                    await new Services().PostRegistrationAsync(currentPlatform, null, pushDeviceToken);
                    App.CurrentApp.IsRegisterMode = false;
                }
                catch (Exception ex)
                {
                }
            }
            catch (TaskCanceledException ex)
            {
                // Caught before the general handler so that a cancelled or timed-out request gets
                // the timeout message rather than the generic one.
                await DisplayAlert(AppResources.ErrorTitle, AppResources.ServerRequestTimeout, AppResources.OKButton);
            }
            catch (Exception ex)
            {
                // A message containing "NameResolutionFailure" is reported as no connection. Any
                // other message is embedded in the UnableToLogin text.
                string strErr = ex.Message.Contains("NameResolutionFailure") 
                    ? AppResources.NoConnectionAvailable 
                    : string.Format(AppResources.UnableToLogin, ex.Message);

                await DisplayAlert(AppResources.ErrorTitle, strErr, AppResources.OKButton);
            }

            indicatorContainer.IsVisible = false;
            activityIndicator.IsVisible = false;
            activityIndicator.IsRunning = false;
        }
        
        /// <summary>
        /// Fetches the configuration for the company code. When one is found, it becomes the shared
        /// configuration and is saved to the local database. The result tells whether one was
        /// found.
        /// </summary>
        async Task<bool> Register(string company)
        {
            var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
            var configuration = await drateRixServices.GetConfigurationAsync(company);
            if (configuration != null)
            {
                App.CurrentApp.Configuration = configuration;
                var database = new DrateRixDatabase();
                await database.SaveConfigurationAsync(configuration);
            }
            return configuration != null;
        }

        /// <summary>
        /// Offline, it returns null whatever the profile comparison gives, so the caller goes on to
        /// Login. Online, "302" maps to 0, the strings "0" to "7" map to their own number, and
        /// anything else maps to null. Example: "3" gives 3, "302" and "0" both give 0, and "9"
        /// gives null.
        /// </summary>
        async Task<int?> AutoRegister(string company, string vat, string password, string confirmPassword, string culture)
        {
            int? numError = null;
            Profile profile = App.CurrentApp.Profile;

            if (App.CurrentApp.IsOffline)
            {
                if (profile != null && profile.Company == company && profile.Username == vat && profile.Password == password && profile.Language == culture)
                    return numError;
            }
            else
            {
                // Throws when no configuration is set; DoLogin always fetches one before calling
                // this.
                var brokerageServices = new BrokerageServices(App.CurrentApp.Configuration.ServicesUrl);
                brokerageServices.ResetCookies();
                string autoRegisterResult = (await brokerageServices.AutoRegister(company, vat, password, culture));

                switch (autoRegisterResult)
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
                        int resultCode;
                        int.TryParse(autoRegisterResult, out resultCode);
                        numError = resultCode;
                        break;
                    default:
                        break;
                }
            }

            return numError;
        }

        /// <summary>
        /// Offline, it succeeds only when company, username, password and language all equal the
        /// cached profile. Online, "302" counts as success, "ChangePassword" opens the
        /// change-password page and returns false, "ClientInvalid" shows an alert, and any other
        /// result simply returns false.
        /// </summary>
        public async Task<bool> Login(string company, string username, string password, bool savePassword, string culture)
        {
            var authenticated = false;

            var profile = App.CurrentApp.Profile;

            if (App.CurrentApp.IsOffline)
            {
                if (profile != null && profile.Company == company && profile.Username == username && profile.Password == password && profile.Language == culture)
                    authenticated = true;
            }
            else
            {
                // DoLogin has already set the configuration, so this fetch only runs for other
                // callers.
                if (App.CurrentApp.Configuration == null)
                {
                    var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
                    App.CurrentApp.Configuration = await drateRixServices.GetConfigurationAsync(this.BrokerageEntry.Text);
                }

                var brokerageServices = new BrokerageServices(App.CurrentApp.Configuration.ServicesUrl);
                brokerageServices.ResetCookies();

                var result = await brokerageServices.Login(company, username, password, culture);

                if (result == "302")
                {
                    authenticated = true;
                }
                else if (result == "ChangePassword")
                {
                    authenticated = false;
                    await DoChangePassword();
                }
                else if (result == "ClientInvalid")
                {
                    authenticated = false;
                    await DisplayAlert(AppResources.ErrorTitle, AppResources.LoginClientInvalid, AppResources.OKButton);
                }

                if (authenticated)
                {
                    var database = new DrateRixDatabase();
                    // When a stored profile belongs to another user or company, the local database
                    // is recreated and the old profile dropped, so one account's data is not
                    // carried into another's session.
                    if(profile != null)
                    {
                        if (username != profile.Username || company != profile.Company)
                        {
                            await database.CreateDatabaseAsync(true);
                            profile = null;
                        }
                    }
                    if(profile == null)
                    {
                        var services = new Services();
                        // Puts a profile holding the entered credentials on the app state and
                        // flags MustRelogin. The GetProfile result then replaces it.
                        if (App.CurrentApp.Profile == null || App.CurrentApp.Profile.Id == null)
                        {
                            App.CurrentApp.MustRelogin = true;
                            App.CurrentApp.Profile = new Profile();
                            App.CurrentApp.Profile.Company = company;
                            App.CurrentApp.Profile.Username = username;
                            App.CurrentApp.Profile.Password = password;
                            App.CurrentApp.Profile.Language = culture;
                            App.CurrentApp.Profile.SavePassword = savePassword;
                        }

                        App.CurrentApp.Profile = profile = await services.GetProfile();

                        // In registration, the fetched profile is posted back to the server.
                        if (App.CurrentApp.IsRegisterMode)
                            await services.PostProfileAsync(profile);
                    }

					// The entered credentials override those fields of the fetched or stored
					// profile before it is saved; Language is left as it is.
					profile.Company = company;
					profile.Username = username;
					profile.Password = password;
					profile.SavePassword = savePassword;

					await database.SaveProfileAsync(profile);
                }
            }

            return authenticated;
        }

        /// <summary>
        /// Chooses the brokerage code as follows. In registration with an empty entry it uses the
        /// broker constant. In login with a configuration it uses the typed code when non-empty and
        /// different from the configured code, otherwise the configured code. If still empty it
        /// falls back to the broker constant. Example: configured "A" and typed "B" gives "B";
        /// configured "A" and empty entry gives "A".
        /// </summary>
        async Task DoForgotPassword()
        {
            this.BrokerageErrorLabel.IsVisible = false;
            var configurationApp = App.CurrentApp.Configuration;
            var currentBrokerageEntry = this.BrokerageEntry.Text;

            if (App.CurrentApp.IsRegisterMode && string.IsNullOrEmpty( this.BrokerageEntry.Text)) {
				currentBrokerageEntry = ConstantsBroker.brokerageEntry;
			} else if (!App.CurrentApp.IsRegisterMode && App.CurrentApp.Configuration != null) {
				if (!String.IsNullOrEmpty(this.BrokerageEntry.Text) && App.CurrentApp.Configuration.CompanyCode != this.BrokerageEntry.Text)
                    currentBrokerageEntry = this.BrokerageEntry.Text;
                else
				  currentBrokerageEntry = App.CurrentApp.Configuration.CompanyCode;
			}

            if (String.IsNullOrEmpty(currentBrokerageEntry))
				currentBrokerageEntry = ConstantsBroker.brokerageEntry;

			// An empty code shows an error in registration but does nothing in login mode.
			if (String.IsNullOrEmpty(currentBrokerageEntry))
			{
				if (App.CurrentApp.IsRegisterMode) {
					this.BrokerageErrorLabel.IsVisible = true;
				}
			}
			else
            {
				//get configuration web services by brokerage id (if different or new)
				if (configurationApp == null || (App.CurrentApp.Configuration != null && !App.CurrentApp.Configuration.CompanyCode.Equals(currentBrokerageEntry, StringComparison.OrdinalIgnoreCase)))
				{
					var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
					configurationApp = await drateRixServices.GetConfigurationAsync(currentBrokerageEntry);
				}

				// With no configuration for the code, login mode switches to a fresh registration
				// page, while registration shows a brokerage error.
				if (configurationApp == null)
				{
					if (!App.CurrentApp.IsRegisterMode)
					{
						Application.Current.MainPage = new NavigationPage(new LoginPage(true, false)) { BarBackgroundColor = Color.FromHex(Constants.ToolbarBackgroundColorHex), BarTextColor = Color.FromHex(Constants.ToolbarForegroundColorHex) };
					}
					else
					{
						await DisplayAlert(AppResources.ForgotPassword, AppResources.BrokerageError, AppResources.OKButton);
					}

					return;
				}

				App.CurrentApp.Configuration = configurationApp;

				try
				{
                    // The placeholders are used out of order: the eClient subfolder ({2}) follows
                    // ServicesUrl directly, then come culture ({1}) and company code ({3}).
                    var uri = string.Format("{0}{2}/RememberPassword.mvc/RememberPassword/?ec_Culture={1}&ec_Company_Code={3}&IsApp=True", configurationApp.ServicesUrl, AppResources.Culture.Name, App.CurrentApp.Configuration.ServicesSubdomainEClient ?? ConstantsBroker.eClientSubFolderUrl, App.CurrentApp.Configuration.CompanyCode);

					if (App.CurrentApp.Configuration != null)
					{
						// Resets MainPage to a new page in the same mode, then pushes WebsiteView,
						// pops it and pushes it again. Cookies are read afresh before each push.
						Application.Current.MainPage = new NavigationPage(new LoginPage(_registerMode, false)) { BarBackgroundColor = Color.FromHex(Constants.ToolbarBackgroundColorHex), BarTextColor = Color.FromHex(Constants.ToolbarForegroundColorHex) };

						CookieCollection cookies = new Services().GetCookies();
						await ((Application.Current.MainPage as NavigationPage).PushAsync(new WebsiteView(uri, AppResources.ForgotPassword, cookies)));
						await (Application.Current.MainPage as NavigationPage).PopAsync();
                        cookies = new Services().GetCookies();
						await (Application.Current.MainPage as NavigationPage).PushAsync(new WebsiteView(uri, AppResources.ForgotPassword, cookies));
					}
					else
					{
						await XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Device.IDevice>().LaunchUriAsync(new Uri(uri));
					}
				}
				catch (Exception ex)
				{
					await DisplayAlert(AppResources.ErrorTitle, string.Format(AppResources.ServerRequestTimeout, ex.Message), AppResources.OKButton);
				}
			}
		}

		async Task DoChangePassword()
        {
            // Needs a non-null App.CurrentApp.Configuration. The URL marks the change as required
            // and comes from the same ServicesUrl and subfolder pattern as the forgot-password
            // page.
            var uri = string.Format("{0}{2}/ChangePassword.mvc/ChangePassword/?ec_Culture={1}&isRequired=True&IsApp=True", App.CurrentApp.Configuration.ServicesUrl, AppResources.Culture.Name, App.CurrentApp.Configuration.ServicesSubdomainEClient ?? ConstantsBroker.eClientSubFolderUrl);
            CookieCollection cookies = new Services().GetCookies();
            await this.Navigation.PushAsync(new WebsiteView(uri, AppResources.ChangePassword, cookies));

            // On Android, we need to reload otherwise it won't perform the operation correctly (changed the password)
            if (Device.RuntimePlatform == Device.Android)
            {
                await this.Navigation.PopAsync();
                cookies = new Services().GetCookies();
                await this.Navigation.PushAsync(new WebsiteView(uri, AppResources.ChangePassword, cookies));
            }
        }

        /// <summary>
        /// Returns true when online and a configuration exists for the code, or when offline after
        /// showing an alert. It returns false otherwise, including on any exception.
        /// </summary>
        async Task<Boolean> ValidatedBrokeragrId(string company)
        {
            try
            {
                if (!App.CurrentApp.IsOffline)
                {
                    var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);

                    if (await drateRixServices.GetConfigurationAsync(company) != null)
                    {
                        return true;
                    }
                }
                else
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.RequestsTitle, string.Format(AppResources.Culture, AppResources.NoConnectionAvailableToRequest, AppResources.ReceiptsEntity), AppResources.OKButton);
                    return true;
                }

            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Builds a login-mode page, saves the current profile locally, then replaces MainPage with
        /// another new LoginPage wrapped in a styled NavigationPage.
        /// </summary>
        public LoginPage(bool closeSession) : this (false, false)
        {
            Profile profile = App.CurrentApp.Profile;
            this.SaveProfileAsync(profile);
            var loginNav = new NavigationPage(new LoginPage()) { BarBackgroundColor = Color.FromHex(Constants.ToolbarBackgroundColorHex), BarTextColor = Color.FromHex(Constants.ToolbarForegroundColorHex) };
            Application.Current.MainPage = loginNav;
        }

        async Task SaveProfileAsync(Profile profile)
        {
            var database = new DrateRixDatabase();
            await database.SaveProfileAsync(profile);
        }

        /// <summary>
        /// Drops the last character when the text exceeds PasswordMaxLength, and login mode allows
        /// 2 extra characters. With a max of 10, registration trims the 11th character and login
        /// trims the 13th. Setting Text raises this event again, so longer pasted text is cut one
        /// character per pass.
        /// </summary>
        void OnEntryPasswordChanged(object sender, TextChangedEventArgs e)
        {
            Entry entryPassword = (Entry)sender;

            if (entryPassword.Text.Length > PasswordMaxLength + (((App.CurrentApp != null && App.CurrentApp.IsRegisterMode)) ? 0 : 2))
            {
                string text = entryPassword.Text;
                text = text.Remove(text.Length - 1); // Remove Last character
                entryPassword.Text = text;
            }
        }
    }
}
