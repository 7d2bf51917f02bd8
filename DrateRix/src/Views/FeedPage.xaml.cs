/*
 * Shows feed items from a FeedViewModel set as the binding context. Tapping a row opens a
 * WebsiteView with that item's Link and Title and clears the selection. On appearing, the page
 * name is sent to GAService, and items are loaded only when none are loaded yet and the view model
 * is idle.
 */
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.ViewModels;

using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class FeedPage : ContentPage
    {
        public FeedPage()
        {
            InitializeComponent();

            BindingContext = new FeedViewModel();

            listView.ItemTapped += (sender, args) =>
            {
                if (listView.SelectedItem == null)
                    return;
                // PushAsync is not awaited, so the selection is cleared as soon as navigation
                // starts.
                Navigation.PushAsync(new WebsiteView((listView.SelectedItem as FeedItem).Link, (listView.SelectedItem as FeedItem).Title));
                listView.SelectedItem = null; // de-select
            };
        }

        FeedViewModel ViewModel
        {
            get { return BindingContext as FeedViewModel; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            GAService.TrackPage(this.GetType().Name);

            // Returning from a WebsiteView finds items already loaded, so the existing list stays
            // and is not fetched again.
            if (ViewModel == null || ViewModel.IsBusy)
                return;

            if (ViewModel.FeedItems.Count > 0)
                return;

            ViewModel.LoadItemsCommand.Execute(null);
        }
    }
}
