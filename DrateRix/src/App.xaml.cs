/*
 * Boots the app: it tracks connectivity, loads the stored profile and configuration from the local
 * database, picks the UI culture, and then chooses the first page. With no stored profile or no
 * configuration it shows the login page. With a saved password it checks the login again online,
 * or trusts it offline, before opening MasterView. Connectivity changes flip IsOffline and the
 * relogin and reload flags, then reach the visible pages through UpdateOfflineStatus. That method,
 * like UpdateProfile and UpdateAlerts, acts only once MainPage is a MasterView.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Settings;
using DrateRix.Data;
using DrateRix.Enums;
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.ViewModels;
using DrateRix.Views;
using System;
using System.Globalization;
using System.Threading.Tasks;
using XLabs.Forms.Services;
using XLabs.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace DrateRix
{
    public partial class App : Application
    {
        public string ActionData
        {
            get;
            set;
        }

        public bool IsOffline
        {
            get;
            set;
        }

        public bool MustRelogin
        {
            get;
            set;
        }

        /// <summary>
        /// Null until first read or set; the getter turns null into true, so a fresh instance
        /// reports that the counter must be reloaded.
        /// </summary>
        private bool? mustReloadRequestCounter;
        public bool MustReloadRequestCounter
        {
            get
            {
                if (!this.mustReloadRequestCounter.HasValue)
                    this.mustReloadRequestCounter = true;
                return this.mustReloadRequestCounter.Value;
            }
            set { this.mustReloadRequestCounter = value; }
        }

        private DateTime? dateTimeReloadRequestCounter;
        public DateTime? DateTimeReloadRequestCounter
        {
            get { return this.dateTimeReloadRequestCounter; }
            set { this.dateTimeReloadRequestCounter = value; }
        }

        public Profile Profile
        {
            get;
            set;
        }

        public Configuration Configuration
        {
            get;
            set;
        }

        public bool IsRegisterMode
        {
            get;
            set;
        }

        /// <summary>
        /// Null whenever Application.Current is not an App.
        /// </summary>
        public static App CurrentApp
        {
            get { return Application.Current as App; }
        }

        public App(string actionData = null)
        {
            InitializeComponent();

            this.ActionData = actionData;

            // The factory runs at each resolve rather than now, and it casts MainPage to
            // MasterView at that moment to reach its Detail navigation.
            Resolver.Resolve<IDependencyContainer>().Register<INavigationService>(x => new NavigationService(((MasterView)MainPage).Detail.Navigation));

            // The handler is called once by hand so IsOffline reflects the current state before
            // the login decisions below read it.
            if (CrossConnectivity.Current != null)
            {
                CrossConnectivity.Current.ConnectivityChanged += this.CurrentConnectivity_ConnectivityChanged;
                CurrentConnectivity_ConnectivityChanged(null, new ConnectivityChangedEventArgs { IsConnected = CrossConnectivity.Current.IsConnected });
            }

            DrateRixDatabase database = new DrateRixDatabase();
            // Each database call runs on the thread pool and the constructor blocks on it, so
            // Profile and Configuration are loaded before any page is chosen.
            Task.Run(() => database.CreateDatabaseAsync(false)).Wait();
            this.Profile = Task.Run(() => database.GetProfileAsync()).Result;
            this.Configuration = Task.Run(() => database.GetConfigurationAsync()).Result;

            string currentLanguage = CultureInfo.CurrentUICulture.Name;

            // A language stored in the profile wins; otherwise the device culture is mapped onto
            // one of the supported cultures.
            if (this.Profile != null && this.Profile.Language != null)
            {
                AppResources.Culture = new CultureInfo(this.Profile.Language);
            }
            else
            {
                // Outside UWP the culture comes from the platform ILocalizeService; on UWP
                // CurrentUICulture is used. Both branches map the same way: empty gives en-GB, an
                // es-, ca- or pt- prefix gives es-ES, ca-ES or pt-PT (es-MX becomes es-ES), and
                // any other language gives en-GB only when the profile company matches one fixed
                // code, else es-ES.
                if (Device.RuntimePlatform != Device.UWP)
                {
                    currentLanguage = DependencyService.Get<ILocalizeService>().GetCurrentCultureInfo().Name;

                    if (string.IsNullOrEmpty(currentLanguage))
                        currentLanguage = "en-GB";
                    else if (currentLanguage.ToLowerInvariant().StartsWith("es-"))
                        currentLanguage = "es-ES";
                    else if (currentLanguage.ToLowerInvariant().StartsWith("ca-"))
                        currentLanguage = "ca-ES";
                    else if (currentLanguage.ToLowerInvariant().StartsWith("pt-"))
                        currentLanguage = "pt-PT";
                    else if (!(CurrentApp == null || CurrentApp.Profile == null || string.IsNullOrEmpty(CurrentApp.Profile.Company) || CurrentApp.Profile.Company.ToUpperInvariant() != "JALBERO"))
                        currentLanguage = "en-GB";
                    else
                        currentLanguage = "es-ES";

                    AppResources.Culture = new CultureInfo(currentLanguage);
                }
                else
                {
                    if (string.IsNullOrEmpty(currentLanguage))
                        currentLanguage = "en-GB";
                    else if (currentLanguage.ToLowerInvariant().StartsWith("es-"))
                        currentLanguage = "es-ES";
                    else if (currentLanguage.ToLowerInvariant().StartsWith("ca-"))
                        currentLanguage = "ca-ES";
                    else if (currentLanguage.ToLowerInvariant().StartsWith("pt-"))
                        currentLanguage = "pt-PT";
                    else if (!(CurrentApp == null || CurrentApp.Profile == null || string.IsNullOrEmpty(CurrentApp.Profile.Company) || CurrentApp.Profile.Company.ToUpperInvariant() != "JALBERO"))
                        currentLanguage = "en-GB";
                    else
                        currentLanguage = "es-ES";
                    
                    AppResources.Culture = new CultureInfo(currentLanguage);
                }
            }

            // Set only by the saved-password login below; the earlier login pages always receive
            // false.
            bool mustChangePassword = false;

            // No stored profile: try to fetch and store the configuration for the default
            // brokerage, then show the login page whatever happens.
            if (this.Profile == null)
            {
                if(!this.IsOffline)
                {
                    try
                    {
                        // Profile is null in this branch, so the constant entry is the one used.
                        var brokerageEntry = this.Profile != null && this.Profile.Company != null ? this.Profile.Company : ConstantsBroker.brokerageEntry;
                        if(!String.IsNullOrEmpty(brokerageEntry))
                        {
                            var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);

                            this.Configuration = Task.Run(() => drateRixServices.GetConfigurationAsync(brokerageEntry)).Result;

                            // Saved in the background without waiting; nothing after this reads it
                            // back.
                            if (this.Configuration != null)
                                Task.Run(() => database.SaveConfigurationAsync(this.Configuration));

                            if (this.Configuration != null)
                            {
                                var brokerageService = new BrokerageServices(this.Configuration.ServicesUrl);

                                // Started without awaiting, and its result is not kept.
                                Task.Run(() => brokerageService.GetLimitacionesLogin(currentLanguage, brokerageEntry));
                            }
                        }
                    }
                    catch {}
                }

                // Any network or service failure above was swallowed, so this page is shown either
                // way. The first LoginPage argument is true here and on the missing-configuration
                // path, and false only on the final path below.
                SetMainPage(new NavigationPage(new LoginPage(true, mustChangePassword))
                {
                    BarBackgroundColor = Color.FromHex(Constants.ToolbarBackgroundColorHex),
                    BarTextColor = Color.FromHex(Constants.ToolbarForegroundColorHex)
                });
                
                return;
            }

            if(!this.IsOffline)
            {
                try
                {
                    var drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);

                    // Refreshes the configuration for the profile's company; a thrown error keeps
                    // the one read from the database, while a null result replaces it and leads to
                    // the login page below.
                    this.Configuration = Task.Run(() => drateRixServices.GetConfigurationAsync(this.Profile.Company)).Result;

                    if (this.Configuration != null)
                        Task.Run(() => database.SaveConfigurationAsync(this.Configuration));
                }
                catch {}
            }

            // Without a configuration there is no ServicesUrl to log in against.
            if (this.Configuration == null)
            {
                SetMainPage(new NavigationPage(new LoginPage(true, mustChangePassword))
                {
                    BarBackgroundColor = Color.FromHex(Constants.ToolbarBackgroundColorHex),
                    BarTextColor = Color.FromHex(Constants.ToolbarForegroundColorHex)
                });

                return;
            }

            // Offline, the saved credentials are accepted as they are; online, they are sent again
            // and only a "302" reply opens MasterView.
            if (this.Profile.SavePassword)
            {
                bool valid = true;

                if (!this.IsOffline)
                {
                    var brokerageService = new BrokerageServices(this.Configuration.ServicesUrl);
                    // "302" means success and "ChangePassword" makes the login screen demand a new
                    // password; any other reply rejects, and so does a failure (no reply).
                    string login = null;
                    try
                    {
                        login = Task.Run(() => brokerageService.Login(this.Profile.Company, this.Profile.Username, this.Profile.Password, this.Profile.Language)).Result;
                    }
                    catch {}
                    if (login == "ChangePassword")
                    {
                        // The login page below then opens with the change-password flag set.
                        mustChangePassword = true;
                        valid = false;
                    }else if (login != "302")
                    {
                        valid = false;
                    }
                }

                if (valid)
                {
                    SetMainPage(new MasterView());
                    return;
                }
            }

            // Reached when the password is not saved or the online login did not return "302".
            SetMainPage(new NavigationPage(new LoginPage(false, mustChangePassword))
            {
                BarBackgroundColor = Color.FromHex(Constants.ToolbarBackgroundColorHex),
                BarTextColor = Color.FromHex(Constants.ToolbarForegroundColorHex)
            });
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Raised by the connectivity plugin and also called once from the constructor.
        /// </summary>
        void CurrentConnectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            bool wasOffline = this.IsOffline;
            
            this.IsOffline = !e.IsConnected;

            // True only on an online-to-offline change, which sets both flags to true; going back
            // online leaves them unchanged. Example: wasOffline false and IsConnected false give
            // IsOffline true, so MustRelogin and MustReloadRequestCounter become true.
            if (!wasOffline && wasOffline != this.IsOffline)
            {
                this.MustRelogin = !wasOffline;
                this.MustReloadRequestCounter = !wasOffline;
            }

            // The pages are updated on the thread pool without awaiting, so the handler returns at
            // once.
            Task.Run(() => this.UpdateOfflineStatus());
        }

        private void SetMainPage(Page page)
        {
            MainPage = page;
        }

        /// <summary>
        /// With force, the profile is fetched again from Services, and a failure keeps the current
        /// one. The home page is then told to refresh whenever MasterView is showing, even without
        /// force.
        /// </summary>
        public async Task UpdateProfile(bool force)
        {          
            if (force)
            {
                try
                {
                    this.Profile = await new Services().GetProfile();
                }
                catch { }
            }

            var mv = Xamarin.Forms.Application.Current.MainPage as MasterView;
            if (mv == null)
                return;

            var hp = mv.GetPage(MenuType.Home) as HomePage;
            if (hp == null)
                return;

            await hp.UpdateProfile();
        }

        /// <summary>
        /// Passes precalculatedAlertCount to the home page unchanged; does nothing unless
        /// MasterView and its home page exist.
        /// </summary>
        public async Task UpdateAlerts(int? precalculatedAlertCount)
        {
            var mv = Xamarin.Forms.Application.Current.MainPage as MasterView;
            if (mv == null)
                return;

            var hp = mv.GetPage(MenuType.Home) as HomePage;
            if (hp == null)
                return;

            await hp.UpdateAlerts(precalculatedAlertCount);
        }

        /// <summary>
        /// Notifies the home page, the menu view model, the contracts page and the claims page in
        /// turn, skipping any that is not present; each is awaited before the next.
        /// </summary>
        public async Task UpdateOfflineStatus()
        {
            var mv = Xamarin.Forms.Application.Current.MainPage as MasterView;
            if (mv == null)
                return;

            var hp = mv.GetPage(MenuType.Home) as HomePage;
            if (hp != null)
            {
                await hp.UpdateOfflineStatus();
            }

            var mp = mv.Master as MenuPage;
            if (mp != null && mp.BindingContext is MenuViewModel)
            {
                await (mp.BindingContext as MenuViewModel).UpdateOfflineStatus();
            }

            var cp = mv.GetPage(MenuType.Contracts) as ContractsPage;
            if (cp != null)
            {
                await cp.UpdateOfflineStatus();
            }

            var dp = mv.GetPage(MenuType.Claims) as ClaimsPage;
            if (dp != null)
            {
                await dp.UpdateOfflineStatus();
            }
        }
    }
}
