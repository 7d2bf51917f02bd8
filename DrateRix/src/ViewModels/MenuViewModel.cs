/*
 * Builds the side menu as an ordered list of items, skipping the contracts and products entries
 * when the configuration disables them. Items that are coloured grey while the app is offline are
 * marked that way. The constructor keeps each item in a field as well as in the list, so
 * UpdateOfflineStatus can recolour entries later without searching the collection. Optional
 * entries stay null in their fields when they are not added.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DrateRix.Enums;
using DrateRix.Models;
using DrateRix.Resources;
using XLabs.Forms.Mvvm;
namespace DrateRix.ViewModels
{
    public class MenuViewModel : ViewModel
    {
        public ObservableCollection<Models.MenuItem> MenuItems { get; set; }

        /// <summary>
        /// _home, _policies, _phones and _closeSession are never recoloured; they stay white both
        /// online and offline.
        /// </summary>
        private Models.MenuItem _home;
        private Models.MenuItem _contracts;
        private Models.MenuItem _policies;
        private Models.MenuItem _phones;
        private Models.MenuItem _offices;
        private Models.MenuItem _requests;
        private Models.MenuItem _products;
        private Models.MenuItem _news;
        private Models.MenuItem _alerts;
        private Models.MenuItem _profile;
        private Models.MenuItem _closeSession;

        public MenuViewModel()
        {            
            this.MenuItems = new ObservableCollection<Models.MenuItem>();

            // OPCIONES INICIALES
            var config = App.CurrentApp.Configuration;
            var isOffline = App.CurrentApp.IsOffline;

            // Ids are fixed per entry and are not renumbered when optional entries are skipped, so
            // with contracts disabled the list jumps from Id 0 to Id 2.
            this.MenuItems.Add(this._home = new Models.MenuItem { Id = 0, Title = AppResources.Home, MenuType = MenuType.Home, Icon = "ic_menu_home.png", Color = "#ffffff" });

            if (config.IsContractsActive)
            {
                // Grey "#444444" marks an entry while offline; "#ffffff" is the normal colour.
                this.MenuItems.Add(this._contracts = new Models.MenuItem { Id = 1, Title = AppResources.ContractsTitle, MenuType = MenuType.Contracts, Icon =  "ic_menu_contracts.png", Color = (isOffline) ? "#444444" : "#ffffff" });
            }            
            this.MenuItems.Add(this._policies = new Models.MenuItem { Id = 2, Title = AppResources.PoliciesTitle, MenuType = MenuType.Policies, Icon =  "ic_menu_policies.png", Color = "#ffffff" });            
            this.MenuItems.Add(this._phones = new Models.MenuItem { Id = 3, Title = AppResources.PhoneNumbers, MenuType = MenuType.PhoneNumbers, Icon = "ic_menu_phones.png", Color = "#ffffff" });            
            this.MenuItems.Add(this._offices = new Models.MenuItem { Id = 4, Title = AppResources.Offices, MenuType = MenuType.Offices, Icon = "ic_menu_offices.png", Color = (isOffline) ? "#444444" : "#ffffff" });
            this.MenuItems.Add(this._requests = new Models.MenuItem { Id = 5, Title = AppResources.Requests, MenuType = MenuType.Requests, Icon = "ic_menu_requests.png", Color = (isOffline) ? "#444444" : "#ffffff" });            
            if (config.IsProductsActive)
            {
                // Title and icon switch to the RENROREX variants when the profile's company, or
                // the configured company code, equals "RENROREX" after ToUpperInvariant; both
                // tests require a non-null profile.
                this.MenuItems.Add(this._products = new Models.MenuItem
                {
                    Id = 6,
                    Title = (App.CurrentApp.Profile != null && App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX") || (App.CurrentApp.Profile != null && App.CurrentApp.Configuration != null && App.CurrentApp.Configuration.CompanyCode.ToUpperInvariant() == "RENROREX")
                        ? AppResources.ProductsRenroRex
                        : AppResources.Products,
                    MenuType = MenuType.Products,
                    Icon = (App.CurrentApp.Profile != null && App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX") || (App.CurrentApp.Profile != null && App.CurrentApp.Configuration != null && App.CurrentApp.Configuration.CompanyCode.ToUpperInvariant() == "RENROREX")
                        ? "ic_menu_gestion.png"
                        : "ic_menu_products.png",
                    Color = (isOffline) ? "#444444" : "#ffffff"
                });
            }
            this.MenuItems.Add(this._news = new Models.MenuItem { Id = 7, Title = AppResources.News, MenuType = MenuType.News, Icon = "ic_menu_news.png", Color = (isOffline) ? "#444444" : "#ffffff" });            
            this.MenuItems.Add(this._alerts = new Models.MenuItem { Id = 8, Title = AppResources.Alerts, MenuType = MenuType.Alerts, Icon = "ic_menu_notifications.png", Color = (isOffline) ? "#444444" : "#ffffff" });
            // Profile uses a dimmer "#b3b3b3" online, unlike the other entries, and the same grey
            // as them offline.
            this.MenuItems.Add(this._profile = new Models.MenuItem { Id = 9, Title = AppResources.Profile, MenuType = MenuType.Profile, Icon = "ic_menu_profile.png", Color = (isOffline) ? "#444444" : "#b3b3b3"});

            // Close session is added last and stays white whatever the offline state.
            this.MenuItems.Add(this._closeSession = new Models.MenuItem { Id = 10, Title = AppResources.CloseSession, MenuType = MenuType.CloseSession, Icon = "ic_logout.png", Color = "#ffffff"});
        }

        // Actualiza los menu que pueden estar activos o no en modo offline
        public async Task UpdateOfflineStatus()
        {
            // SI ESTA ONLINE
            if (!App.CurrentApp.IsOffline)
            {
                // Null checks are needed only for the two optional entries; the rest are always
                // created by the constructor.
                if (this._contracts != null) this._contracts.Color = "#ffffff";
                                
                this._offices.Color = "#ffffff";
                this._requests.Color = "#ffffff";
                if (this._products != null) this._products.Color = "#ffffff";

                this._news.Color = "#ffffff";
                this._alerts.Color = "#ffffff";

                // These online colours repeat the ones chosen in the constructor, so switching
                // back online restores the menu's first look.
                this._profile.Color = "#b3b3b3";
            }
            // SI ESTA OFFLINE
            else
            {
                if (this._contracts != null) this._contracts.Color = "#444444";

                this._offices.Color = "#444444";
                this._requests.Color = "#444444";
                if (this._products != null) this._products.Color = "#444444";

                this._news.Color = "#444444";
                this._alerts.Color = "#444444";

                this._profile.Color = "#444444";
            }
        }
    }
}
