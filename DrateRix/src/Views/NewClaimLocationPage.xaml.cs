/*
 * Runs the location step of a new-claim flow, with one NewClaimViewModel handed from page to page
 * through constructors. Each time the page appears, it copies the policy risk's address, zip code,
 * city and country into claim fields that are still empty, but only for risk type "4". The
 * geolocation switch asks the platform geolocator for a position, stores latitude and longitude on
 * the claim and centers the map on it, clearing GeoLocate when it gets no position. Next checks
 * the zip code format when Andorra is configured, then moves on to the driver page or the images
 * page, and removes this page once the new page is pushed.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;
using FFImageLoading.Forms;
using DrateRix.Models;
using DrateRix.ViewModels;
using DrateRix.Helpers;
using DrateRix.Resources;
using Plugin.Toasts;

namespace DrateRix.Views
{
    public partial class NewClaimLocationPage : ContentPage
    {
        /// <summary>
        /// Every handler casts BindingContext back to NewClaimViewModel, so the context must stay
        /// that type for the page's lifetime.
        /// </summary>
        public NewClaimLocationPage(NewClaimViewModel newClaimViewModel)
        {
            InitializeComponent();

            BindingContext = newClaimViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The page is tracked under its runtime type name, so a subclass would report its own
            // name.
            GAService.TrackPage(GetType().Name);

			// A claim with no PolicyRisk gets nothing filled in and keeps whatever the user
			// entered.
			PolicyRisk currentPolicyRisk = ((NewClaimViewModel)this.BindingContext).NewClaim.PolicyRisk;
			if (currentPolicyRisk != null)
            {
				// Risks of any other Type leave all four fields untouched.
				if (currentPolicyRisk.Type == "4")
                {
					//Fill in some attributes
					if (string.IsNullOrEmpty(((NewClaimViewModel)this.BindingContext).NewClaim.Address) && !(string.IsNullOrEmpty(currentPolicyRisk.Direccion)))
                    {
						((NewClaimViewModel)this.BindingContext).NewClaim.Address = currentPolicyRisk.Direccion;
                    }

					// A field is copied only when the claim value is null or empty and the risk
					// value is not, so text already on the claim is never overwritten when the
					// page appears again.
					if (string.IsNullOrEmpty(((NewClaimViewModel)this.BindingContext).NewClaim.ZipCode) && !(string.IsNullOrEmpty(currentPolicyRisk.CP)))
					{
						((NewClaimViewModel)this.BindingContext).NewClaim.ZipCode = currentPolicyRisk.CP;
					}

					if (string.IsNullOrEmpty(((NewClaimViewModel)this.BindingContext).NewClaim.City) && !(string.IsNullOrEmpty(currentPolicyRisk.Localidad)))
					{
						((NewClaimViewModel)this.BindingContext).NewClaim.City = currentPolicyRisk.Localidad;
					}

					if (string.IsNullOrEmpty(((NewClaimViewModel)this.BindingContext).NewClaim.Country) && !(string.IsNullOrEmpty(currentPolicyRisk.Pais)))
					{
						((NewClaimViewModel)this.BindingContext).NewClaim.Country = currentPolicyRisk.Pais;
					}
				}
            }
         }

        /// <summary>
        /// A new description page is pushed with the same view model and this page is then removed,
        /// so going back rebuilds the earlier step instead of popping to it, and the entered data
        /// survives in the view model.
        /// </summary>
        async void OnPrevious(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewClaimDescriptionPage((NewClaimViewModel)this.BindingContext));

            Navigation.RemovePage(this);
        }

        async void OnNext(object sender, EventArgs e)
        {
			bool isValid = true; //For apps that do not require ZipCode or ZipCode not mandatory, it is valid
            // Either the constant flag or the app configuration is enough to turn the Andorran
            // check on.
            if (ConstantsBroker.isAndorra || App.CurrentApp.Configuration.IsAndorra)
            {
	            // An empty zip code skips the check and counts as valid.
	            if (!string.IsNullOrEmpty(ZipCode.Text))
				{
				    // The value must be "AD" followed by exactly three digits, in any letter case:
				    // "ad500" passes, while "AD50" and "AD5000" fail. A match that runs past 50 ms
				    // throws RegexMatchTimeoutException instead of returning false.
				    isValid = Regex.IsMatch ( ZipCode.Text , "^AD[0-9]{3}$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(50) ) ; 
					if (!isValid){
						var localNotificator = DependencyService.Get<IToastNotificator>();
                        // Android and iOS get an 8-second toast and other platforms get an alert;
                        // in both cases the page stays open for correction.
                        if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
						{
							await localNotificator.Notify(ToastNotificationType.Error, AppResources.SendClaim, AppResources.ZipCodeNotAndorranFormat, TimeSpan.FromSeconds(8));
						} else
						{
							await App.CurrentApp.MainPage.DisplayAlert(AppResources.SendClaim, AppResources.ZipCodeNotAndorranFormat, AppResources.OKButton);
						}
					}
				}
            }
            if (isValid)
			{
				// Motor policies go on to the driver step, and every other type goes straight to
				// images.
				if (((NewClaimViewModel)this.BindingContext).NewClaim.Policy.Type == Enums.PolicyType.Motor)
				{
					await Navigation.PushAsync(new NewClaimDriverPage((NewClaimViewModel)this.BindingContext));
				}
				else
				{
					await Navigation.PushAsync(new NewClaimImagesPage((NewClaimViewModel)this.BindingContext));
				}

				// The page is removed only after the push completes, so the stack never lacks a
				// page during the switch.
				Navigation.RemovePage(this);
			}
        }

        /// <summary>
        /// Turning the switch on starts a position request behind a spinner; turning it off only
        /// clears GeoLocate and keeps the stored coordinates.
        /// </summary>
        private async void OnGeolocateToggled(object sender, EventArgs e)
        {
            if (((Switch)sender).IsToggled)
            {
                indicatorContainer.IsVisible = true;
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;

                this.IsBusy = true;
                try
                {
                    var geoLocator = DependencyService.Get<IGeolocator>();

                    // Both early exits and a failed request reset GeoLocate, so the claim never keeps
                    // the flag without coordinates.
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
                        // The handler is attached just for this request and detached again on the
                        // success path and in the catch block.
                        geoLocator.PositionError += GeoLocator_PositionError;

                        // Waits up to 10,000 ms for a fix; a failure or timeout ends up in the
                        // catch block.
                        var position = await geoLocator.GetPositionAsync(timeoutMilliseconds: 10000);

                        geoLocator.PositionError -= GeoLocator_PositionError;

                        ((NewClaimViewModel)this.BindingContext).NewClaim.Latitude = position.Latitude;
                        ((NewClaimViewModel)this.BindingContext).NewClaim.Longitude = position.Longitude;
                        // The label reads the claim's Coordinates property after both values have
                        // been set, so it shows the new fix.
                        CoordinatesDataLabel.Text = ((NewClaimViewModel)this.BindingContext).NewClaim.Coordinates;

                        Position newPosition = new Position(position.Latitude, position.Longitude);
                        // Centers the map on the fix with a 100 m radius around it.
                        ClaimLocationMap.MoveToRegion(MapSpan.FromCenterAndRadius(newPosition, Distance.FromMeters(100)));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is shown as a signal problem, with its message appended; the
                    // claim keeps no flag without coordinates.
                    DependencyService.Get<IGeolocator>().PositionError -= GeoLocator_PositionError;
                    ((NewClaimViewModel)this.BindingContext).NewClaim.GeoLocate = false;
                    await DisplayAlert(AppResources.ErrorTitle, String.Format(AppResources.Culture, AppResources.UnableToGeolocate, AppResources.NotEnoughSignal + ". " + ex.Message), AppResources.OKButton);
                }

                // This point is reached after both the try block and the catch block, so the busy
                // state and spinner are always cleared once the request ends.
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

		/// <summary>
		/// Typing in the zip code does nothing here; the format is checked only when Next is
		/// pressed.
		/// </summary>
		async void OnEntryZipCodeChanged(object sender, TextChangedEventArgs e) { }
    }
}
