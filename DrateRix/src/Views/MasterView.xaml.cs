/*
 * Master-detail shell: a menu page on the master side and a navigation page on the detail side,
 * rooted at the home page. A menu selection calls SetPage, which pops the detail stack to home and
 * pushes the page for that menu type. Pages are created on first use and cached by type, except
 * the close-session page, which is built anew each time. Toolbar colours come from the app
 * configuration, falling back to constants. An action string read from the app's ActionData can
 * open a starting page.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using DrateRix.Enums;
using System.Collections.Generic;
using DrateRix.ViewModels;
using DrateRix.Helpers;
using System;
using DrateRix.Resources;
using DrateRix.Models;

namespace DrateRix.Views
{
	public class MasterView : MasterDetailPage
	{
		/// <summary>
		/// Page cache by menu type: Home is registered here and other pages on their first visit,
		/// but CloseSession is never stored.
		/// </summary>
		private Dictionary<MenuType, Page> _pages = null;
		/// <summary>
		/// Last type handled by SetPage; it starts at the enum's default value.
		/// </summary>
		private MenuType _currentMenuType;

		public MasterView()
		{
            // Set first because the ViewModel property reads BindingContext, and the menu page is
            // given that view model.
            BindingContext = new MenuViewModel();

			_pages = new Dictionary<MenuType, Page>();

			Master = new MenuPage(ViewModel);

			HomePage homePage = new HomePage();
			_pages.Add(value: homePage, key: MenuType.Home);

			var config = App.CurrentApp.Configuration;

			Detail = new NavigationPage(homePage);
            // A non-empty configured hex colour wins; otherwise the constant is used. Text colour
            // below follows the same rule.
            if (!string.IsNullOrEmpty(config.ToolbarBackgroundColorHex))
            {
                (Detail as NavigationPage).BarBackgroundColor = Color.FromHex(config.ToolbarBackgroundColorHex);
            }
            else
            {
                (Detail as NavigationPage).BarBackgroundColor = Color.FromHex(Constants.ToolbarBackgroundColorHex);
            }

            if (!string.IsNullOrEmpty(config.ToolbarForegroundColorHex))
            {
                (Detail as NavigationPage).BarTextColor = Color.FromHex(config.ToolbarForegroundColorHex);
            }
            else
            {
                (Detail as NavigationPage).BarTextColor = Color.FromHex(Constants.ToolbarForegroundColorHex);
            }

            (Master as MenuPage).MenuSelectionChanged = async (MenuType menuType) => await SetPage(menuType);

            var actionData = App.CurrentApp.ActionData;
            // Cleared once read, so another MasterView built later starts at Home unless
            // ActionData is set again.
            App.CurrentApp.ActionData = null;
            var startingPage = GetStartingPage(actionData);
            // Home is already the detail root, so only other starting pages need navigation.
            if(startingPage != MenuType.Home)
                SetPage(startingPage);
        }

		MenuViewModel ViewModel
		{
			get { return BindingContext as MenuViewModel; }
		}

        public async Task SetPage(MenuType menuType)
        {
            if (App.CurrentApp.IsOffline)
            {
				// Offline, these menu types just close the menu. Home, Policies, PhoneNumbers,
				// NewClaim and CloseSession still go on.
				if(menuType == MenuType.Alerts ||
				   menuType == MenuType.Claims ||
				   menuType == MenuType.Contracts ||
				   menuType == MenuType.News ||
				   menuType == MenuType.Offices ||
				   menuType == MenuType.Products ||
				   menuType == MenuType.Profile ||
				   menuType == MenuType.Receipts ||
				   menuType == MenuType.Requests)
				{
					this.IsPresented = false;
					return;
				}
			}

			// Choosing the current type again only closes the menu, unless the visible detail page
			// is HomePage, in which case the page is pushed again.
			if(menuType == _currentMenuType && !((this.Detail as NavigationPage).CurrentPage is HomePage))
			{
				this.IsPresented = false;
				return;
			}

			_currentMenuType = menuType;

			// Every menu page is pushed straight onto home, never on top of another menu page.
			await this.Detail.Navigation.PopToRootAsync();

			if (menuType == MenuType.Home)
			{
				this.IsPresented = false;
				return;
			}

			Page newPage;

			if (menuType == MenuType.CloseSession)
			{
				this.IsPresented = false;
				newPage = GetPageFromMenuType(menuType);
			}
			else if (_pages.ContainsKey(menuType))
			{
				newPage = _pages[menuType];
			}
			else
			{
				newPage = GetPageFromMenuType(menuType);
				_pages.Add(menuType, newPage);
			}

			// The profile page is cached and reused, so it is reset on every show.
			if (menuType == MenuType.Profile)
                (newPage as ProfilePage).ResetPage();

            await (Detail as NavigationPage).Navigation.PushAsync(newPage);
            this.IsPresented = false;
		}

		/// <summary>
		/// Pops to the root, inserts the given page beneath that root, then pops to root again so
		/// the inserted page is the one left shown.
		/// </summary>
		public void ClearStackPanelAndNavigateFrist(Page firstPageToNavigate, INavigation navigation) {
			navigation.PopToRootAsync();
			navigation.InsertPageBefore(firstPageToNavigate, navigation.NavigationStack[0]);
			navigation.PopToRootAsync();
		}

		public Page GetPage(MenuType menuType)
		{
			// Null means that type has not been visited yet (or is CloseSession).
			if (_pages.ContainsKey(menuType))
				return _pages[menuType];

			return null;
		}

		private Page GetPageFromMenuType(MenuType menuType)
		{
			switch (menuType)
			{
				case MenuType.Home:
					return new HomePage();
				case MenuType.Contracts:
					return new ContractsPage();
				case MenuType.Policies:
					// Policies and NewClaim both use PoliciesPage and differ only by the boolean;
					// a type not listed returns null.
					return new PoliciesPage(false);
				case MenuType.PhoneNumbers:
					return new PhonesPage();
				case MenuType.Offices:
					return new OfficesPage();
				case MenuType.Alerts:
					return new AlertsPage();
                case MenuType.News:
                    return new FeedPage();
				case MenuType.NewClaim:
					return new PoliciesPage(true);
				case MenuType.Claims:
					return new ClaimsPage();
				case MenuType.Requests:
					return new RequestsPage(false);
				case MenuType.Products:
					return new ProductsPage();
				case MenuType.Profile:
					return new ProfilePage();
				case MenuType.Receipts:
					return new ReceiptsPage();
				case MenuType.CloseSession:
					return new LoginPage(true);
			}

			return null;
		}

		public MenuType GetStartingPage(string actionData)
		{
			// Maps the action strings "1" to "11" onto menu types; any other value, null included,
			// falls to Home.
			switch(actionData)
			{
				case "1": //Gestão de Contratos
					return MenuType.Contracts;

				case "2": //Números de Telefone
					return MenuType.PhoneNumbers;

				case "3": //Delegações
					return MenuType.Offices;

				case "4": //Pedidos
					return MenuType.Requests;

				case "5": //Produtos
					return MenuType.Products;

				case "6": //Noticias
					return MenuType.News;

				case "7": //Alertas
					return MenuType.Alerts;

				case "8": //Perfil
					return MenuType.Profile;

				case "9": //Nova Participação
					return MenuType.NewClaim;

				case "10": //Recibos
					return MenuType.Receipts;

				case "11": //Sinistros
					return MenuType.Claims;

				default:
					return MenuType.Home;
			}
		}
	}
}
