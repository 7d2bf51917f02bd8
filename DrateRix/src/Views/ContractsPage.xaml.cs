/*
 * Shows a list of contract entries and opens a different page depending on which entry is tapped.
 * The choice is made by comparing the entry's Caption with localized caption resources, so a
 * caption that matches none of them opens nothing. The constructor builds the new-claim status
 * helper over NewClaimStatusGrid, sets the view model, and starts the status update on a
 * background task. OnAppearing loads contracts only while the list is empty, and Refresh skips
 * loading while the view model is busy.
 */
using System;
using System.Threading.Tasks;
using DrateRix.Data;
using DrateRix.Enums;
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.ViewModels;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class ContractsPage : ContentPage
    {
        private NewClaimStatusHelper _newClaimStatusHelper;

        public ContractsPage()
        {
            InitializeComponent();

            _newClaimStatusHelper = new NewClaimStatusHelper(MenuType.Contracts, NewClaimStatusGrid);

            BindingContext = new ContractsViewModel();

            // The handler reads SelectedItem rather than the event's item, returns early when
            // nothing is selected, and clears the selection once navigation has started.
            listView.ItemTapped += (sender, args) =>
            {
                if (listView.SelectedItem == null)
                {
                    return;
                }
                var contract = listView.SelectedItem as Contract;

                // Captions are compared with the current-culture resource strings; PoliciesPage
                // gets false, so it opens outside new-claim mode, while RequestsPage gets true.
                if (contract.Caption == DrateRix.Resources.AppResources.CurrentPoliciesCaption)
                {
                    Navigation.PushAsync(new PoliciesPage(false));
                }
                else if (contract.Caption == DrateRix.Resources.AppResources.CurrentReceiptsCaption)
                {
                    Navigation.PushAsync(new ReceiptsPage());
                }
                else if (contract.Caption == DrateRix.Resources.AppResources.CurrentClaimsCaption)
                {
                    Navigation.PushAsync(new ClaimsPage());
                }
                else if (contract.Caption == DrateRix.Resources.AppResources.CurrentRequestsCaption)
                {
                    Navigation.PushAsync(new RequestsPage(true));
                }
				listView.SelectedItem = null;
			};

            // The status update runs off the UI thread and is not awaited, so the constructor
            // returns without waiting for it.
            Task.Run(UpdateOfflineStatus);
		}

        ContractsViewModel ViewModel
        {
            get { return BindingContext as ContractsViewModel; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Google Analytics support
            GAService.TrackPage(GetType().Name);

            // Contracts are loaded only when none are held, so coming back to the page keeps the
            // list already loaded.
            if (ViewModel.Contracts.Count == 0)
            {
                Refresh();
            }
        }

        public void Refresh()
        {
            // The busy check stops a second load from starting while one is running; if
            // BindingContext is not a ContractsViewModel, the call does nothing.
            if (ViewModel != null && !ViewModel.IsBusy)
            {
                ViewModel.LoadContractsCommand.Execute(null);
            }
        }

        public async Task UpdateOfflineStatus()
        {
            await _newClaimStatusHelper.UpdateNewClaimStatus();
        }
	}
}
