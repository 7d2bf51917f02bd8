/*
 * Lists requests, either all or only pending ones as the constructor's flag chooses, and opens a
 * RequestPage for the entry tapped; the list is loaded through the view model's command the first
 * time the page appears.
 */
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.ViewModels;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class RequestsPage : ContentPage
    {
        public RequestsPage(bool onlyPending)
        {
            InitializeComponent();
            BindingContext = new RequestsViewModel(onlyPending);

            listView.ItemTapped += (sender, args) =>
            {
                if (listView.SelectedItem == null)
                    return;

                Navigation.PushAsync(new RequestPage(listView.SelectedItem as Request));
                // Leaves no row selected once the detail page is pushed; the push itself is not
                // awaited.
                listView.SelectedItem = null;
            };
        }

        RequestsViewModel ViewModel
        {
            get { return BindingContext as RequestsViewModel; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(GetType().Name);

            // Loads once: not while a load runs or after requests are shown.
            if (ViewModel == null || ViewModel.IsBusy || ViewModel.Requests.Count > 0)
                return;

            ViewModel.LoadRequestsCommand.Execute(null);
        }
    }
}
