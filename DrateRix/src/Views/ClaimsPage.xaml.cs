/*
 * Lists claims, optionally for one policy, and opens a claim when its row is tapped. The
 * constructor builds the view model and a helper that drives NewClaimStatusGrid. It then starts a
 * status refresh in the background. Claims load on first appearance only while the list is empty.
 */
using System;
using DrateRix.Models;
using DrateRix.ViewModels;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Xamarin;
using DrateRix.Resources;
using DrateRix.Data;
using DrateRix.Helpers;

using System.Threading.Tasks;
using DrateRix.Enums;

namespace DrateRix.Views
{
	public partial class ClaimsPage : BaseView
	{
        NewClaimStatusHelper _newClaimStatusHelper;

		public ClaimsPage() : this(null)
		{
		}

		public ClaimsPage(Policy policy)
		{
            InitializeComponent();

            _newClaimStatusHelper = new NewClaimStatusHelper(MenuType.Claims, NewClaimStatusGrid);

            BindingContext = new ClaimsViewModel(policy);

			// Passes the tapped item to the view model, then clears the selection so the row does
			// not stay highlighted.
			listView.ItemTapped += (sender, args) =>
			{
				if (listView.SelectedItem == null)
					return;

				ViewModel.ClaimTappedCommand.Execute(listView.SelectedItem);

				listView.SelectedItem = null;
			};

            // Runs on the thread pool and is not awaited, so the constructor returns before the
            // status refresh finishes.
            Task.Run(UpdateOfflineStatus);
		}

		ClaimsViewModel ViewModel => BindingContext as ClaimsViewModel;

		protected override void OnAppearing()
		{
			base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);

            // A non-empty list is kept as is, so returning to the page does not reload it.
            if (ViewModel == null || ViewModel.IsBusy || ViewModel.Claims.Count > 0)
                return;

            ViewModel.LoadClaimsCommand.Execute(null);
		}

        public async Task UpdateOfflineStatus()
        {
            await _newClaimStatusHelper.UpdateNewClaimStatus();
        }
	}
}
