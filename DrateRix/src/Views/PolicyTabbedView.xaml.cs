/*
 * Tabbed page for one policy: a data tab always, plus receipts and claims tabs when the
 * configuration enables them. Each tab gets its own secondary toolbar items for declaring a claim
 * and requesting a change, again per configuration flags. Both item handlers push from this tabbed
 * page using the stored policy.
 */
using System;
using Xamarin.Forms;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.Converters;

namespace DrateRix.Views
{
	class PolicyTabbedView : TabbedPage
	{
        Policy _policy;
        string titlePolicy;

		public PolicyTabbedView (Policy policy)
		{
            this._policy = policy;

            // Off UWP the title carries the policy number passed through
            // Hide5LastChars.GetPolicyNumber; UWP gets a generic title.
            if (Device.RuntimePlatform != Device.UWP)
            {
                titlePolicy = Hide5LastChars.GetPolicyNumber(policy.PolicyNumber);
                this.Title = string.Format(AppResources.Culture, AppResources.PolicyTitle, titlePolicy);
            }
            else
            {
                this.Title = AppResources.Policy;
            }

			var policyPage = new PolicyDataPage(policy)
			{ 
				Icon = "ic_tab_info"
			};
			this.Children.Add(policyPage);

			// Toolbar items belong to each child page, so the same pair is repeated per tab. The
			// change request item has priority 1 and the claim item the default.
			if(App.CurrentApp.Configuration.IsCreateClaimsActive)
				policyPage.ToolbarItems.Add(new ToolbarItem(AppResources.DeclareClaim, null, OnDeclareClaim, ToolbarItemOrder.Secondary));
			if(App.CurrentApp.Configuration.IsVisibleRequestsActive)
				policyPage.ToolbarItems.Add(new ToolbarItem(AppResources.ChangeRequest, null, OnChangeRequest, ToolbarItemOrder.Secondary, 1));

			if(App.CurrentApp.Configuration.IsVisibleReceiptsActive)
            {
				var receiptsPage = new ReceiptsPage(policy)
				{ 
					Icon = "ic_tab_receipt"
				};
				this.Children.Add(receiptsPage);

				if(App.CurrentApp.Configuration.IsCreateClaimsActive)
					receiptsPage.ToolbarItems.Add(new ToolbarItem(AppResources.DeclareClaim, null, OnDeclareClaim, ToolbarItemOrder.Secondary));
				if(App.CurrentApp.Configuration.IsVisibleRequestsActive)
					receiptsPage.ToolbarItems.Add(new ToolbarItem(AppResources.ChangeRequest, null, OnChangeRequest, ToolbarItemOrder.Secondary, 1));
			}

			if(App.CurrentApp.Configuration.IsCreateClaimsActive)
            {
				// The claims tab exists only when claim creation is enabled, so its declare-claim
				// item needs no further check.
				var claimsPage = new ClaimsPage(policy)
				{ 
					Icon = "ic_tab_claim"
				};
				this.Children.Add(claimsPage);
				claimsPage.ToolbarItems.Add(new ToolbarItem(AppResources.DeclareClaim, null, OnDeclareClaim, ToolbarItemOrder.Secondary));
				if(App.CurrentApp.Configuration.IsVisibleRequestsActive)
					claimsPage.ToolbarItems.Add(new ToolbarItem(AppResources.ChangeRequest, null, OnChangeRequest, ToolbarItemOrder.Secondary, 1));
			}
		}

		private async void OnDeclareClaim()
		{
			// The claim starts with the stored policy and the current local time, wrapped in a
			// NewClaimViewModel for the description page.
			var newClaim = new NewClaim {
				Policy = _policy,
				Date = DateTime.Now
			};

			await this.Navigation.PushAsync(new NewClaimDescriptionPage(new ViewModels.NewClaimViewModel(newClaim)));
		}

		private async void OnChangeRequest()
		{
			// Offline, an alert on the app's main page replaces navigation; its message is
			// formatted with the receipts entity name.
			if (!App.CurrentApp.IsOffline)
			{
				var request = Request.CreateFromPolicy(_policy);
				await this.Navigation.PushAsync(new NewRequestPage(request));
			}
			else
			{
				await App.CurrentApp.MainPage.DisplayAlert(AppResources.RequestsTitle, string.Format(AppResources.Culture, AppResources.NoConnectionAvailableToRequest, AppResources.ReceiptsEntity), AppResources.OKButton);
			}
		}
	}
}
