/*
 * Builds the home screen: it sets the background, logo and user images, then attaches a tap
 * handler to each of six menu tiles that opens a page through the MasterView. Several handlers
 * choose their target by reading the tile's current label text, which UpdateOfflineStatus rewrites
 * from the configuration flags and the offline state. The constructor starts profile, alert,
 * offline-data and status refreshes on background tasks, and OnAppearing repeats the status
 * refresh. Background work reaches the UI through Device.BeginInvokeOnMainThread. The view model
 * holds the badge for pending requests.
 */
using Plugin.Media;
using Plugin.Toasts;
using DrateRix.Data;
using DrateRix.Enums;
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class HomePage : ContentPage
    {
        // Control inicio para actualizar estado 
        NewClaimStatusHelper _newClaimStatusHelper;

        /// <summary>
        /// Set once the matching toolbar item has been removed, so later status refreshes skip the
        /// search instead of looking for an item that is already gone.
        /// </summary>
        public bool genericRequestToolbarItemDeleted { get; set; }

        public HomePage()
        {
            InitializeComponent();

            // The view model must be set here, because UpdateOfflineStatus returns without doing
            // anything when BindingContext is not a HomePageViewModel.
            BindingContext = new HomePageViewModel();

            _newClaimStatusHelper = new NewClaimStatusHelper(MenuType.Home, NewClaimStatusGrid);


            UserImage.Transformations = new List<FFImageLoading.Work.ITransformation>() { new FFImageLoading.Transformations.CircleTransformation() };

            var backgroundUrl = DrateRix.App.CurrentApp.Configuration.BackgroundImageUrl;
            if (!string.IsNullOrEmpty(backgroundUrl))
            {
                // A remote background is cached for one day (TimeSpan 1,0,0,0); an empty or null
                // URL falls back to the embedded default image.
                this.SplashImage.Source = new UriImageSource() { Uri = new Uri(backgroundUrl), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
            }
            else
            {
                this.SplashImage.Source = ImageSource.FromResource("DrateRix.Images.bg_default.png");
            }

            // Runs before the tiles have their final labels, so Menu4Text first gets whatever
            // Menu5Text holds from the XAML; UpdateOfflineStatus calls it again after relabelling.
            ShowHideIconHomeRequest();

            var logoUrl = DrateRix.App.CurrentApp.Configuration.SmallLogoUrl;
            if (!string.IsNullOrEmpty(logoUrl))
            {
                this.LogoImage.Source = new UriImageSource() { Uri = new Uri(logoUrl), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
            }

            UserImage.Source = ImageSource.FromResource("DrateRix.Images.user.png");
            UserImage.IsVisible = ConstantsBroker.isUserImageVisible;

            this.Menu1Image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // Routing follows the label that UpdateOfflineStatus set: the contracts title
                    // leads to Contracts, and any other text, including the initial XAML text,
                    // leads to Policies.
                    if (Menu1Text.Text == AppResources.ContractsTitle)
                    {
                        await (App.Current.MainPage as MasterView).SetPage(MenuType.Contracts);
                    }
                    else
                    {
                        await (App.Current.MainPage as MasterView).SetPage(MenuType.Policies);
                    }

                })
            });

            // Defaults to NewClaim when the app or its configuration is missing, and otherwise
            // follows the claims-icon flag; the lambda below captures this local.
            MenuType pageResult = MenuType.NewClaim;

            if ((App.CurrentApp != null) && (App.CurrentApp.Configuration != null))
            {
                if (App.CurrentApp.Configuration.IsVisibleHomeIconClaimsActive)
                {
                    pageResult = MenuType.NewClaim;
                }
                else
                {
                    pageResult = MenuType.Profile;
                }
            }

            // Inside this branch the claims-icon flag is true, so the captured pageResult is
            // NewClaim. If neither this branch nor the company check below matches, Menu2 gets no
            // tap handler.
            if (App.CurrentApp.Configuration.IsVisibleHomeIconClaimsActive && App.CurrentApp.Configuration.IsCreateClaimsActive)
            {
                this.Menu2Image.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        await (App.Current.MainPage as MasterView).SetPage(pageResult);
                    })
                });
            }

            else if (App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX")
            {
                this.Menu2Image.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        await (App.Current.MainPage as MasterView).SetPage(MenuType.Profile);
                    })
                });
            }

            this.Menu3Image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await (App.Current.MainPage as MasterView).SetPage(MenuType.PhoneNumbers);
                })
            });

            this.Menu4Image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await (App.Current.MainPage as MasterView).SetPage(MenuType.Requests);
                })
            });

            this.Menu5Image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // The expected label depends on the company, matching what UpdateOfflineStatus
                    // writes when products are active. Any other text, such as the News label,
                    // sends the user to News.
                    if (Menu5Text.Text == (App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? AppResources.ProductsTitleRenroRex : AppResources.ProductsTitle))
                    {
                        await (App.Current.MainPage as MasterView).SetPage(MenuType.Products);
                    }
                    else
                    {
                        await (App.Current.MainPage as MasterView).SetPage(MenuType.News);
                    }
                })
            });

            // The same brokerage check in UpdateOfflineStatus gives this tile the News label and
            // icon, so the handler chosen here matches what the tile shows.
            if (ConstantsBroker.brokerageEntry.ToUpper() == "CALRAREX")
            {
                this.Menu6Image.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        await (App.Current.MainPage as MasterView).SetPage(MenuType.News);
                    })
                });
            }
            else
            {
                this.Menu6Image.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        await (App.Current.MainPage as MasterView).SetPage(MenuType.Offices);
                    })
                });
            }

            // Comprobar el perfil del usuario, once the main view holding this page is shown: without
            // it UpdateProfile leaves the user's name empty
            Device.BeginInvokeOnMainThread(() => Task.Run(() =>
            {
                return DrateRix.App.CurrentApp.UpdateProfile(true);
            }));

            // These three tasks start together on pool threads, with no order among them and
            // nothing awaiting them; each one marshals its own UI changes to the main thread.
            Task.Run(this.UpdateAlerts);
            Task.Run(this.LoadOfflineData);

            Task.Run(this.UpdateOfflineStatus);
        }

        /// <summary>
        /// When the requests icon is turned off in the configuration, the whole requests column and
        /// its badge are hidden. Menu5's image moves into grid column 0, row 2, and Menu4's label
        /// takes Menu5's text, so the Menu5 tile appears in the requests slot under Menu4's
        /// caption. A null configuration changes nothing.
        /// </summary>
        private void ShowHideIconHomeRequest()
        {
            if (App.CurrentApp.Configuration != null)
            {
                if (!App.CurrentApp.Configuration.IsVisibleHomeIconRequestsActive)
                {
                    this.Menu4Text.Text = this.Menu5Text.Text;
                    this.StackLayoutRequests.IsVisible = false;
                    this.Menu4Image.IsVisible = false;
                    this.ImageRequestItemsCount.IsVisible = false;
                    this.LabelRequestItemsCount.IsVisible = false;
                    this.Menu5Text.IsVisible = false;

                    this.MenuGrid.Children.Add(this.Menu5Image, 0, 2);
                    this.Menu5Image.IsVisible = true;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            GAService.TrackPage(this.GetType().Name);

            // Refreshes again on every appearance, so badge counts and enabled or disabled icons
            // follow changes in the connection made while other pages were shown.
            Task.Run(this.UpdateOfflineStatus);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The vertical position is the page height minus 440, so a page 800 high gives y =
            // 360; it is recomputed on every size change.
            var y = this.Height - 440;
            AbsoluteLayout.SetLayoutBounds(this.UserImage, new Rectangle(0.5, y, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }

        async void OnViewAlerts(object sender, EventArgs e)
        {
            await (App.Current.MainPage as MasterView).SetPage(MenuType.Alerts);
        }

        /// <summary>
        /// The profile is read on the calling thread, and the labels are set later on the main
        /// thread. The picture is replaced only when a local path is set, so otherwise the embedded
        /// default user image stays.
        /// </summary>
        public async Task UpdateProfile()
        {
            var profile = App.CurrentApp.Profile;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.UsernameLabel.Text = profile.FullName;
                if (!string.IsNullOrEmpty(profile.LocalPicture))
                {
                    UserImage.Source = ImageSource.FromFile(profile.LocalPicture);
                }
            });
        }

        /// <summary>
        /// A given count skips the service call; null fetches the alerts and counts the unread
        /// ones.
        /// </summary>
        public async Task UpdateAlerts(int? precalculatedAlertCount)
        {
            int alertsCount = 0;

            // Clearing the icon first means a count of 0 leaves no icon on Android or iOS, because
            // no later branch sets one for zero.
            Device.BeginInvokeOnMainThread(() => AlertsIcon.Icon = null);

            if (!precalculatedAlertCount.HasValue)
            {
                var services = new Services();
                var alerts = await services.GetAlertsAsync();
                alertsCount = alerts.Count(x => !x.Read);
            }
            else
            {
                alertsCount = precalculatedAlertCount.Value;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // On UWP the icon is the same whatever the count. Elsewhere counts from 1 to 9
                // pick a numbered file, so 3 gives ic_home_flag_3.png, and 10 or more use the
                // 9plus image.
                if (Device.RuntimePlatform == "UWP")
                {
                    AlertsIcon.Icon = "ic_home_notifications.png";
                }
                else
                {
                    if (alertsCount >= 1 && alertsCount <= 9)
                    {
                        AlertsIcon.Icon = string.Format("ic_home_flag_{0}.png", alertsCount);
                    }
                    else if (alertsCount >= 10)
                    {
                        AlertsIcon.Icon = "ic_home_flag_9plus.png";
                    }
                }
            });
        }

        /// <summary>
        /// Parameterless overload, so it can be handed straight to Task.Run from the constructor.
        /// </summary>
        public async Task UpdateAlerts()
        {
            await this.UpdateAlerts(null);
        }

        /// <summary>
        /// Offline, it only shows a notice: a five-second toast on Android and iOS, and a dialog on
        /// other platforms. Online, it requests phones, pending policies and each policy's risks,
        /// then posts the push registration and leaves register mode.
        /// </summary>
        async Task LoadOfflineData()
        {
            if (App.CurrentApp.IsOffline)
            {
                // Mostrar aviso de aplicación en modo offline
                Device.BeginInvokeOnMainThread(() =>
                {
                    var notificator = DependencyService.Get<IToastNotificator>();
                    if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                    {
                        notificator.Notify(ToastNotificationType.Error, AppResources.NoConnectionTitle, AppResources.NoConnectionText, TimeSpan.FromSeconds(5));
                    }
                    else
                    {
                        App.CurrentApp.MainPage.DisplayAlert(AppResources.NoConnectionTitle, AppResources.NoConnectionText, AppResources.OKButton);
                    }
                });
            }
            else
            {
                // Trabajar en modo online: refrescar datos
                await new Services().GetPhonesAsync();

                var policies = await new Services().GetPendingPoliciesAsync(string.Empty, string.Empty, true);
                // Risks are fetched one policy at a time, and only when there are at most 200
                // policies. With 250 policies, no risk call is made. The returned values are not
                // used here.
                if (policies != null && policies.Count() <= 200)
                {
                    foreach (var policy in policies)
                    {
                        await new Services().GetPolicyRisksAsync(policy.Id);
                    }
                }

                var platform = NotificationHubHelper.GetCurrentPlatformName();
                // The stored push device token goes to the registration call as its third
                // argument, or null if no token has been saved.
                var tag = Plugin.Settings.CrossSettings.Current.GetValueOrDefault<string>(Constants.PushDeviceToken, null);
                await new Services().PostRegistrationAsync(platform, null, tag);

                App.CurrentApp.IsRegisterMode = false;
            }
        }

        /// <summary>
        /// Counts the pending requests, then on the main thread updates the badge, removes the
        /// matching toolbar item when requests are disabled, and sets the image and label of every
        /// tile for online or offline mode.
        /// </summary>
        public async Task UpdateOfflineStatus()
        {
            var vm = this.BindingContext as HomePageViewModel;
            if (vm == null)
            {
                return;
            }

            var countRequests = 0;
            // Any exception while fetching leaves the count at 0, so a failed request hides the
            // badge instead of stopping the refresh. Offline mode also gives 0.
            try
            {
                if (!App.CurrentApp.IsOffline)
                {
                    var services = new Services();
                    var requests = await services.GetRequestsAsync(true);

                    countRequests = requests.Count();
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
            }
            catch (Exception)
            {
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The badge text is "0" and hidden for zero or less; for example 4 requests show
                // "4" and make the badge visible.
                if(countRequests <=0)
                {
                    vm.RequestItemsCount = "0";
                    vm.RequestItemsVisible = false;
                }
                else
                {
                    vm.RequestItemsCount = countRequests.ToString();
                    vm.RequestItemsVisible = true;
                }

                if (!this.genericRequestToolbarItemDeleted)
                {
                    if (DrateRix.App.CurrentApp.Configuration != null)
                    {
                        if (!DrateRix.App.CurrentApp.Configuration.IsVisibleRequestsActive)
                        {
                            // The index is found first and the item removed after the loop, since
                            // removing inside the foreach would change the collection while it is
                            // being enumerated. If no name matches, the flag stays false and
                            // nothing is removed.
                            int i = -1;
                            foreach (var toolbarItem in this.ToolbarItems)
                            {
                                i++;
                                // Both sides are lowered with the invariant culture, so the
                                // toolbar item name matches regardless of case.
                                if (toolbarItem.Name.ToLowerInvariant() == "PeticionGenerica".ToLowerInvariant())
                                {
                                    this.genericRequestToolbarItemDeleted = true;
                                    break;
                                }
                            }
                            if (this.genericRequestToolbarItemDeleted)
                            {
                                this.ToolbarItems.RemoveAt(i);
                            }
                        }
                    }
                }
                    

                // The online and offline branches pick the same tiles and labels. Offline, they
                // use the disabled image variants for contracts, requests, products, news and
                // offices, and they leave the Menu5 news label and the Menu6 label as they were.
                if (!App.CurrentApp.IsOffline)
                {
                    if (App.CurrentApp.Configuration.IsVisibleHomeIconClaimsActive)
                    {
                        if (App.CurrentApp.Configuration.IsCreateClaimsActive)
                        {
                            this.Menu2Image.Source = "btn_home_claim.png";
                        }
                        else
                        {
                            this.Menu2Image.Source = "btn_home_claim_disabled.png";
                        }
                        this.Menu2Text.Text = AppResources.DeclareClaim;
                    }
                    else
                    {
                        this.Menu2Image.Source = "btn_home_profile.png";
                        this.Menu2Text.Text = AppResources.ProfileTitle;
                    }

                    if (App.CurrentApp.Configuration.IsContractsActive)
                    {
                        this.Menu1Image.Source = "btn_home_contracts.png";
                        this.Menu1Text.Text = AppResources.ContractsTitle;
                    }
                    else
                    {
                        this.Menu1Image.Source = "btn_home_policies.png";
                        this.Menu1Text.Text = AppResources.PoliciesTitle;
                    }
                    this.Menu4Image.Source = "btn_home_requests.png";
                    if (App.CurrentApp.Configuration.IsProductsActive)
                    {
                        this.Menu5Image.Source = App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? "btn_home_gestion.png" : "btn_home_products.png";
                        this.Menu5Text.Text = App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? AppResources.ProductsTitleRenroRex : AppResources.ProductsTitle;
                    }
                    else
                    {
                        this.Menu5Image.Source = "btn_home_news.png";
                        this.Menu5Text.Text = AppResources.News;
                    }

                    // Called after Menu5Text is set, so when requests are hidden, Menu4Text copies
                    // the current products or news label.
                    ShowHideIconHomeRequest();

                    if (ConstantsBroker.brokerageEntry.ToUpper() == "CALRAREX")
                    {
                        this.Menu6Image.Source = "btn_home_news.png";
                        this.Menu6Text.Text = AppResources.News;
                    }
                    else
                    {
                        this.Menu6Image.Source = "btn_home_offices.png";
                        this.Menu6Text.Text = AppResources.Offices;
                    }

                    // The first toolbar item's icon is swapped only when at least two items
                    // remain, which is after any removal made above.
                    if (ToolbarItems.Count >= 2 && ToolbarItems.Count > 0)
                    {
                        this.ToolbarItems[0].Icon = "ic_message.png";
                    }
                }
                else
                {
                    // The claims tile keeps its normal image offline; only whether claim creation
                    // is enabled picks between the active and disabled images.
                    if (App.CurrentApp.Configuration.IsVisibleHomeIconClaimsActive)
                    {
                        if (App.CurrentApp.Configuration.IsCreateClaimsActive)
                        {
                            this.Menu2Image.Source = "btn_home_claim.png";
                        }
                        else
                        {
                            this.Menu2Image.Source = "btn_home_claim_disabled.png";
                        }
                        this.Menu2Text.Text = AppResources.DeclareClaim;

                    }
                    else
                    {
                        this.Menu2Image.Source = "btn_home_profile.png";
                        this.Menu2Text.Text = AppResources.ProfileTitle;
                    }

                    if (App.CurrentApp.Configuration.IsContractsActive)
                    {
                        this.Menu1Image.Source = "btn_home_contracts_disabled.png";
                        this.Menu1Text.Text = AppResources.ContractsTitle;
                    }
                    else
                    {
                        this.Menu1Image.Source = "btn_home_policies.png";
                        this.Menu1Text.Text = AppResources.PoliciesTitle;
                    }
                    this.Menu4Image.Source = "btn_home_requests_disabled.png";
                    if (App.CurrentApp.Configuration.IsProductsActive)
                    {
                        this.Menu5Image.Source = App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? "btn_home_products_disabled.png" : "btn_home_products_disabled.png";
                        this.Menu5Text.Text = App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? AppResources.ProductsTitleRenroRex : AppResources.ProductsTitle;
                    }
                    else
                    {
                        this.Menu5Image.Source = "btn_home_news_disabled.png";
                    }

                    ShowHideIconHomeRequest();

                    if (ConstantsBroker.brokerageEntry.ToUpper() == "CALRAREX")
                    {
                        this.Menu6Image.Source = "btn_home_news_disabled.png";

                    }
                    else
                    {
                        this.Menu6Image.Source = "btn_home_offices_disabled.png";
                    }

                    if (ToolbarItems.Count >= 2 && ToolbarItems.Count > 0)
                    {
                        this.ToolbarItems[0].Icon = "ic_message_disabled.png";
                    }
                }
            });
            // Runs after the UI work is queued, not after it finishes, because
            // BeginInvokeOnMainThread does not wait.
            await _newClaimStatusHelper.UpdateNewClaimStatus();
        }

        /// <summary>
        /// Offline, it shows a dialog whose message is formatted with the receipts entity name
        /// under the resource culture.
        /// </summary>
        async void OnChangeRequest(object sender, EventArgs e)
        {
            if (!App.CurrentApp.IsOffline)
            {
                var request = new Request();
                var vm = new NewRequestViewModel(request);

                // The view model builds the request from the general flow. The new page opens only
                // for a non-null request with a known type, so a null result or a Unknown type
                // does nothing.
                request = await vm.GetNewRequestFromGeneral();
                if (request != null && request.Type != RequestType.Unknown)
                {
                    await Navigation.PushAsync(new NewRequestPage(request));
                }
            }
            else
            {
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.RequestsTitle, string.Format(AppResources.Culture, AppResources.NoConnectionAvailableToRequest, AppResources.ReceiptsEntity), AppResources.OKButton);
            }
        }
    }
}
