/*
 * Shows one receipt through a ReceiptViewModel, may add a secondary toolbar item that opens a
 * NewRequestPage filled from that receipt, and reports each appearance to GAService.
 */
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.ViewModels;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class ReceiptPage : ContentPage
    {
        public ReceiptPage(Receipt receipt)
        {
            InitializeComponent();
            BindingContext = new ReceiptViewModel(receipt);

            // The change request is offered only when requests are on.
            if (App.CurrentApp.Configuration.IsVisibleRequestsActive)
                ToolbarItems.Add(new ToolbarItem(AppResources.ChangeRequest, null, OnChangeRequest, ToolbarItemOrder.Secondary));
        }

        /// <summary>
        /// Null if BindingContext holds anything other than a ReceiptViewModel.
        /// </summary>
        ReceiptViewModel ViewModel => BindingContext as ReceiptViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(GetType().Name);
        }

        /// <summary>
        /// async void because the toolbar item takes a plain Action; the page push is awaited
        /// inside it.
        /// </summary>
        async void OnChangeRequest()
        {
            await Navigation.PushAsync(new NewRequestPage(ViewModel.GetNewRequestFromReceipt()));
        }
    }
}
