/*
 * Shows one claim and lets the user start a change request from it. The constructor binds a
 * ClaimViewModel, renames the toolbar item named "ClaimRequest" to the localized ChangeRequest
 * text, and removes that item when the loaded configuration has visible requests turned off. Each
 * time the page appears it reloads the claim through the view model's command.
 */
using DrateRix.Models;
using DrateRix.ViewModels;
using DrateRix.Helpers;
using System;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class ClaimPage : ContentPage
    {
        public ClaimPage(Claim claim)
        {
            InitializeComponent();

            BindingContext = new ClaimViewModel(claim);

			foreach(var toolbar in ToolbarItems)
			{
				// Names are compared lower-cased, so "claimrequest" or "CLAIMREQUEST" in the
				// markup also match.
				if (toolbar.Name.ToLowerInvariant() == "ClaimRequest".ToLowerInvariant())
				{
					toolbar.Name = DrateRix.Resources.AppResources.ChangeRequest;
					break;
				}
			}

            // Runs after the rename, so it finds the renamed item by its localized name.
            if (!genericRequestToolbarItemDeleted && App.CurrentApp.Configuration != null && !App.CurrentApp.Configuration.IsVisibleRequestsActive)
            {
                // Starts at -1 so that after the pre-increment it holds the index of the current
                // item; with items [Share, ChangeRequest] it stops at 1.
                var i = -1;
	            foreach(var toolbar in ToolbarItems)
	            {
	                i++;
	                if (toolbar.Name.ToLowerInvariant() == DrateRix.Resources.AppResources.ChangeRequest.ToLowerInvariant())
	                {
	                    genericRequestToolbarItemDeleted = true;
	                    break;;
	                }
	            }

                // Removal happens after the loop because changing ToolbarItems while enumerating
                // it would throw.
                if(genericRequestToolbarItemDeleted)
                    ToolbarItems.RemoveAt(i);
            }
        }

        bool genericRequestToolbarItemDeleted { get; set; } = false;


        ClaimViewModel ViewModel => BindingContext as ClaimViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);

            // Skips loading while a load is running or when there is no claim to load.
            if (ViewModel == null || ViewModel.IsBusy || ViewModel.Claim == null)
                return;

            ViewModel.LoadClaimCommand.Execute(null);
        }

        async void OnChangeRequest(object sender, EventArgs e)
        {
            // The new request is built from the bound claim and opened on the navigation stack.
            var request = ViewModel.GetNewRequestFromClaim();

            await Navigation.PushAsync(new NewRequestPage(request));
        }
    }
}
