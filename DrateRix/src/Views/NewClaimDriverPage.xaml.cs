using System;
using Xamarin.Forms;
using DrateRix.Resources;
using DrateRix.ViewModels;
using DrateRix.Helpers;

namespace DrateRix.Views
{
    public partial class NewClaimDriverPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrateRix.Views.NewClaimDriverPage"/> class.
        /// </summary>
        /// <param name="newClaimViewModel">View model.</param>
        public NewClaimDriverPage(NewClaimViewModel newClaimViewModel)
        {
            InitializeComponent();
            this.BindingContext = newClaimViewModel;
        }

        /// <summary>
        /// Called when page Appearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);
        }

        /// <summary>
        /// Called when onPrevious button completed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        async void OnPrevious(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "UWP")
                await Navigation.PushAsync(new NewClaimLocationPageWinPhone(BindingContext as NewClaimViewModel));
            else
                await Navigation.PushAsync(new NewClaimLocationPage(BindingContext as NewClaimViewModel));

            // The previous step is pushed as a fresh page with the same view model, so values
            // entered earlier survive.
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Called when onNext button completed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        async void OnNext(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewClaimImagesPage(BindingContext as NewClaimViewModel));
            Navigation.RemovePage(this); 
          
        }

        /// <summary>
        /// Called when OnDriverIsPolicyHolderToggled.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        void OnDriverIsPolicyHolderToggled(object sender, EventArgs e)
        {
            var newClaim = (BindingContext as NewClaimViewModel).NewClaim;
            // Turning the switch on copies the policy holder's name and VAT as the driver; turning
            // it off clears both.
            if ((sender as Switch).IsToggled)
            {
                // newClaim.Policy must be set already, or this throws NullReferenceException.
                newClaim.DriverName = newClaim.Policy.PolicyHolderName;
                newClaim.DriverID = newClaim.Policy.PolicyHolderVAT;
            }
            else
            {
                newClaim.DriverName = string.Empty;
                newClaim.DriverID = string.Empty;
            }
        }
    }
}
