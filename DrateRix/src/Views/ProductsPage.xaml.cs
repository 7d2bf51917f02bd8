/*
 * Shows a list of products and turns a tap on one into navigation. The constructor builds the view
 * model from an optional product list, hooks the tap handler and picks the title from the company
 * profile. OnAppearing asks the view model to load products only when it is idle and has none. A
 * tap is dispatched in this order: nested products open another ProductsPage, then a link type,
 * then one action or a chosen one of several, and last a plain link URL. ExecuteAction turns an
 * action into an eClient query URL shown in a WebsiteView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using DrateRix.Data;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.ViewModels;

namespace DrateRix.Views
{
    public partial class ProductsPage : ContentPage
    {
        /// <summary>
        /// Passes null, so the view model gets no initial product list.
        /// </summary>
        public ProductsPage() : this(null) { }
        public ProductsPage(IEnumerable<Product> products)
        {
            InitializeComponent();

            BindingContext = new ProductsViewModel(products);
						
			listView.ItemTapped += listView_ItemTapped;

			// Show home title according to company branding
			Title = App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? AppResources.ProductsTitleRenroRex : AppResources.ProductsTitle;
        }

		ProductsViewModel ViewModel
		{
			get {
				return BindingContext as ProductsViewModel;
			}
		}

		protected override void OnAppearing() 
		{
			base.OnAppearing();
				
		    Helpers.GAService.TrackPage(GetType().Name);

			// Skips loading while a load is running or items are already present, so returning to
			// the page does not reload it.
			if (ViewModel == null || ViewModel.IsBusy || ViewModel.Products.Count > 0 ) {
				return;
			}

			ViewModel.LoadProductsCommand.Execute(null);
		}


        protected async void listView_ItemTapped(object sender, EventArgs e)
        {
            if (listView.SelectedItem == null)
            {
                return;
            }

            var selectedProduct = listView.SelectedItem as Product;
            
            // Nested products win over any link or action on the same item; an item matching no
            // branch only has its selection cleared.
            if (selectedProduct.Products != null && selectedProduct.Products.Count() > 0)
            {
                // REDIRECT
                Navigation.PushAsync(new ProductsPage(selectedProduct.Products));
            }
            else if (selectedProduct.LinkType.HasValue)
            {
                // ACTION
                ExecuteAction(selectedProduct.LinkType, selectedProduct.LinkValue, null, ConstantsBroker.appName, selectedProduct.Id, selectedProduct.Title);
            }
            else if (selectedProduct.Actions != null && selectedProduct.Actions.Count() == 1)
            {
                // A single action runs at once, without showing a sheet.
                var action = selectedProduct.Actions.ToArray()[0];
                // ACTION
                ExecuteAction(action.LinkType, action.LinkValue, null, ConstantsBroker.appName, action.Id, selectedProduct.Title);
            }
            else if (selectedProduct.Actions != null && selectedProduct.Actions.Count() > 1)
            {
                var actions = selectedProduct.Actions.Select(x => x.Title).ToArray();
                var selectedTitle = await DisplayActionSheet(AppResources.SelectAction, AppResources.Cancel, null, actions);

                // Actions are matched by title, so the first action with a repeated title wins; a
                // cancelled sheet matches none and nothing runs.
                var selectedAction = selectedProduct.Actions.FirstOrDefault(x => x.Title == selectedTitle);
                if (selectedAction!=null)
                // ACTION
                    ExecuteAction(selectedAction.LinkType, selectedAction.LinkValue, null, ConstantsBroker.appName, selectedAction.Id, selectedProduct.Title);

            }
            else if (!string.IsNullOrEmpty(selectedProduct.LinkUrl))
            {
                // Only non-iOS platforms fetch cookies from Services and pass them to the web
                // view.
                if (Device.RuntimePlatform == Device.iOS)
                    Navigation.PushAsync(new WebsiteView(selectedProduct.LinkUrl, selectedProduct.Title));
                else
                {
                    var cookieCollection = new Services().GetCookies();
                    Navigation.PushAsync(new WebsiteView(selectedProduct.LinkUrl, selectedProduct.Title, cookieCollection));
                    Navigation.PopAsync();
                    Navigation.PushAsync(new WebsiteView(selectedProduct.LinkUrl, selectedProduct.Title, cookieCollection));
                }
            }


            // Clears the selection after every non-empty tap.
            listView.SelectedItem = null;
        }

        void ExecuteAction(int? actionType, string actionLink, object clientInfo, string pageName, int id, string title)
        {
            // An empty action link does nothing.
            if (!string.IsNullOrEmpty(actionLink))
            {
                var targetData = "";
                
                // targetData always becomes "{}".
                targetData = "{" + targetData + "}";

                // create action link
                if (actionType == 4)
                    actionLink = "";
                var pageNameParam = pageName;
                if (string.IsNullOrEmpty(pageName))
                    pageNameParam = "";

                var eClientLink = "http://demo.eclient.example/eClient";
                // For example, actionType 2, link "abc", id 7 and page "X" give
                // "…/eClient?actionType=2&actionLink=abc&id=7&targetPage=X&targetData={}". Values
                // go in unencoded, and a null actionType yields an empty field.
                var actionArguments = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}?actionType={1}&actionLink={2}&id={3}&targetPage={4}&targetData={5}",
                    eClientLink, actionType, actionLink, id, pageNameParam, targetData);

                // navigate to eClient
                Navigation.PushAsync(new WebsiteView(actionArguments, title));

            }
        }
    }
}
