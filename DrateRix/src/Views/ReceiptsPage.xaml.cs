/*
 * Shows a policy's receipts: a ReceiptsViewModel is built from the given policy, tapping a row
 * opens its ReceiptPage, and receipts load on appearing.
 */
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateRix.Views {
	public partial class ReceiptsPage : ContentPage {
		public ReceiptsPage() : this(null) { }

		public ReceiptsPage(Policy policy) {
			InitializeComponent();
			BindingContext = new ReceiptsViewModel(policy);

			listView.ItemTapped += (sender, args) => {
				if (listView.SelectedItem == null) return;
				var receipt = listView.SelectedItem as Receipt;
				Navigation.PushAsync(new ReceiptPage(receipt));
				listView.SelectedItem = null;
			};
		}

		ReceiptsViewModel ViewModel {
			get { return BindingContext as ReceiptsViewModel; }
		}

		protected override void OnAppearing() {
			base.OnAppearing();
			GAService.TrackPage(GetType().Name);

			// Receipts load only when none are held and no load is running, so returning from a
			// ReceiptPage does not fetch again.
			if (ViewModel == null || ViewModel.IsBusy || ViewModel.Receipts.Count > 0)
				return;

			ViewModel.LoadReceiptsCommand.Execute(null);
		}
	}


}
