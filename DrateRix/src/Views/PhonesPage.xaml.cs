/*
 * Shows phones bound to a view model created with the page, and clears the list selection after
 * each tap so rows don't stay highlighted; each time it appears it records a page view and starts
 * a load only if needed.
 */
using DrateRix.Helpers;
using DrateRix.ViewModels;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class PhonesPage : ContentPage
    {
        public PhonesPage()
        {
            this.InitializeComponent();
            this.BindingContext = new PhonesViewModel();
            listView.ItemTapped += (sender, args) =>
            {
                if (args == null)
                    return;
                ((ListView) sender).SelectedItem = null;
            };
        }

        private PhonesViewModel ViewModel
        {
            get { return BindingContext as PhonesViewModel; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

			GAService.TrackPage(GetType().Name);

            // Skips the load while one is running or once phones exist, so returning to the page
            // doesn't reload.
            if (ViewModel == null || ViewModel.IsBusy || ViewModel.Phones.Count > 0)
                return;

            ViewModel.LoadPhonesCommand.Execute(null);
        }
    }
}
