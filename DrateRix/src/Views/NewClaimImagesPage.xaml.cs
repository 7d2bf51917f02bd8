using System;
using Xamarin.Forms;
using DrateRix.Models;
using DrateRix.ViewModels;
using DrateRix.Helpers;

namespace DrateRix.Views
{
    public partial class NewClaimImagesPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrateRix.Views.NewClaimImagesPage"/> class.
        /// </summary>
        /// <param name="newClaimViewModel">View model.</param>
        public NewClaimImagesPage(NewClaimViewModel newClaimViewModel)
        {
            InitializeComponent();
            BindingContext = newClaimViewModel;
            // Gives the view model a reference to this page while photos are being taken.
            newClaimViewModel.CurrentPage = this;
        }

        NewClaimViewModel ViewModel
        {
            get { return BindingContext as NewClaimViewModel; }
        }

        /// <summary>
        /// Called when onPrevious button completed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        async void OnPrevious(object sender, EventArgs e)
        {
            // Only Motor policies have a driver step, so Back from photos skips it for any other
            // type.
            if ((BindingContext as NewClaimViewModel).NewClaim.Policy.Type == Enums.PolicyType.Motor)
            {
                await Navigation.PushAsync(new NewClaimDriverPage(BindingContext as NewClaimViewModel));
            }
            else
                if (Device.RuntimePlatform == "UWP")
                    await Navigation.PushAsync(new NewClaimLocationPageWinPhone(BindingContext as NewClaimViewModel));
                else
                    await Navigation.PushAsync(new NewClaimLocationPage(BindingContext as NewClaimViewModel));

            // Removed only after the push finishes, so the stack is never left without this step.
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Called when onNext button completed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        async void OnNext(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewClaimSummaryPage(BindingContext as NewClaimViewModel));
            Navigation.RemovePage(this);
            
        }

        /// <summary>
        /// Called when page Appearing
        /// </summary>
        protected override void OnAppearing()
        {
			base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);
        }
    }
}
