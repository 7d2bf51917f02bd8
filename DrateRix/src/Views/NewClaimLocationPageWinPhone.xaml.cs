/*
 * Runs the same location step as NewClaimLocationPage, but without the pre-filling and the zip
 * code check. The NewClaimViewModel passed to the constructor is shared with the neighbouring
 * pages. The geolocation switch stores latitude and longitude on the claim and centers the map on
 * them, and it clears GeoLocate when no position is obtained. Previous and Next push a new page
 * for the adjacent step and then remove this one.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;
using FFImageLoading.Forms;
using DrateRix.Models;
using DrateRix.ViewModels;
using DrateRix.Helpers;
using DrateRix.Resources;


namespace DrateRix.Views
{
    public partial class NewClaimLocationPageWinPhone : ContentPage
    {
        public NewClaimLocationPageWinPhone(NewClaimViewModel newClaimViewModel)
		{
            // All handlers cast BindingContext to NewClaimViewModel, so it must stay that type.
            InitializeComponent();

            BindingContext = newClaimViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only tracks the page; no address fields are filled in from the policy risk here.
            GAService.TrackPage(GetType().Name);
        }

        /// <summary>
        /// The description page is rebuilt with the same view model and this page is removed, so
        /// the data the user entered is kept.
        /// </summary>
        async void OnPrevious(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewClaimDescriptionPage((NewClaimViewModel)this.BindingContext));

            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Moves on without any zip code validation.
        /// </summary>
        async void OnNext(object sender, EventArgs e)
        {
            // Motor policies continue to the driver step, and all other types go on to images.
            if (((NewClaimViewModel)this.BindingContext).NewClaim.Policy.Type == Enums.PolicyType.Motor)
            {
                await Navigation.PushAsync(new NewClaimDriverPage((NewClaimViewModel)this.BindingContext));
            }
            else
            {
                await Navigation.PushAsync(new NewClaimImagesPage((NewClaimViewModel)this.BindingContext));
            }

            Navigation.RemovePage(this);
        }

        private async void OnGeolocateToggled(object sender, EventArgs e)
        {
            // Switching off only clears GeoLocate; latitude and longitude keep their last values.
            if (((Switch)sender).IsToggled)
            {
                indicatorContainer.IsVisible = true;
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;

                // IsBusy and the spinner stay on until the request finishes or fails.
                this.IsBusy = true;
                try
                {
                    var geoLocator = DependencyService.Get<IGeolocator>();

                    // When geolocation is unavailable, turned off or fails, GeoLocate is reset so
                    // the claim does not ask for coordinates it never got.
                    if (!geoLocator.IsGeolocationAvailable)
                    {
                        ((NewClaimViewModel)this.BindingContext).NewClaim.GeoLocate = false;
                        await DisplayAlert(AppResources.ErrorTitle, String.Format(AppResources.Culture, AppResources.UnableToGeolocate, AppResources.NoGeolocationDevice), AppResources.OKButton);
                    }
                    else if (!geoLocator.IsGeolocationEnabled)
                    {
                        ((NewClaimViewModel)this.BindingContext).NewClaim.GeoLocate = false;
                        await DisplayAlert(AppResources.ErrorTitle, String.Format(AppResources.Culture, AppResources.UnableToGeolocate, AppResources.DisabledGeolocation), AppResources.OKButton);
                    }
                    else
                    {
                        // The error handler is attached only while the request runs and is
                        // detached on both the success path and the failure path.
                        geoLocator.PositionError += GeoLocator_PositionError;

                        // Allows at most 10,000 ms for a fix before the request fails into the
                        // catch block.
                        var position = await geoLocator.GetPositionAsync(timeoutMilliseconds: 10000);

                        geoLocator.PositionError -= GeoLocator_PositionError;

                        ((NewClaimViewModel)this.BindingContext).NewClaim.Latitude = position.Latitude;
                        ((NewClaimViewModel)this.BindingContext).NewClaim.Longitude = position.Longitude;
                        // The label is set after both coordinates are written so that Coordinates
                        // reflects the new position.
                        CoordinatesDataLabel.Text = ((NewClaimViewModel)this.BindingContext).NewClaim.Coordinates;

                        Position newPosition = new Position(position.Latitude, position.Longitude);
                        // Centers the map on the new position with a 100 m radius.
                        ClaimLocationMap.MoveToRegion(MapSpan.FromCenterAndRadius(newPosition, Distance.FromMeters(100)));
                    }
                }
                catch (Exception ex)
                {
                    // Every exception is reported as a signal problem, with the exception message
                    // added to the text; the claim keeps no flag without coordinates.
                    DependencyService.Get<IGeolocator>().PositionError -= GeoLocator_PositionError;
                    ((NewClaimViewModel)this.BindingContext).NewClaim.GeoLocate = false;
                    await DisplayAlert(AppResources.ErrorTitle, String.Format(AppResources.Culture, AppResources.UnableToGeolocate, AppResources.NotEnoughSignal + ". " + ex.Message), AppResources.OKButton);
                }

                // Runs after both the try block and the catch block, so the spinner always stops.
                this.IsBusy = false;

                indicatorContainer.IsVisible = false;
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
            }
            else
            {
                ((NewClaimViewModel)this.BindingContext).NewClaim.GeoLocate = false;
            }

            var temp = ((NewClaimViewModel)this.BindingContext);
            this.BindingContext = temp;
        }

        private void GeoLocator_PositionError(object sender, PositionErrorEventArgs e)
        {
        }
    }
}
