/*
 * Shows the summary of a new claim and sends it. OnSend first saves the claim through the view
 * model to get an id and stops with a warning when that id is -1. Otherwise it sends the claim by
 * id, refreshes the app's offline status, pops the page and reports the result. Android and iOS
 * get a toast, and other platforms get an alert. The constructor also registers the page as the
 * view model's CurrentPage.
 */
using System;
using Plugin.Toasts;
using Xamarin.Forms;
using XLabs.Platform.Device;
using DrateRix.Models;
using DrateRix.ViewModels;
using DrateRix.Helpers;
using DrateRix.Resources;

namespace DrateRix.Views
{
    public partial class NewClaimSummaryPage : ContentPage
    {
        public NewClaimSummaryPage(NewClaimViewModel newClaimViewModel)
        {
            InitializeComponent();

            BindingContext = newClaimViewModel;

            // The shared view model holds a reference back to this page as CurrentPage.
            newClaimViewModel.CurrentPage = this;
        }

        /// <summary>
        /// Because of the "as" cast, this returns null when BindingContext is not a
        /// NewClaimViewModel.
        /// </summary>
        private NewClaimViewModel ViewModel
        {
            get
            {
                return this.BindingContext as NewClaimViewModel;
            }
        }

        /// <summary>
        /// Pops back to the previous page; the view model and its data are left unchanged.
        /// </summary>
        async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnSend(object sender, EventArgs e)
        {
            var notificator = DependencyService.Get<IToastNotificator>();
            // The spinner and the message stay visible through both the save step and the send
            // step.
            indicatorContainer.IsVisible = true;
            activityIndicator.IsRunning = true;
            messageContainer.IsVisible = true;

            // The claim is saved before it is sent; the returned id is then used to send it.
            int newClaimId = await ViewModel.SaveClaim();

            // An id of -1 means the claim could not be prepared, so the indicators are hidden and
            // the user stays on the page without any send.
            if (newClaimId == -1)
            {
                indicatorContainer.IsVisible = false;
                activityIndicator.IsRunning = false;
                messageContainer.IsVisible = false;
                if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                {
                    await notificator.Notify(ToastNotificationType.Warning, AppResources.SendClaim, AppResources.ClaimCannotBePrepared, TimeSpan.FromSeconds(5));
                } else
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.SendClaim, AppResources.ClaimCannotBePrepared, AppResources.OKButton);
                }
                return;
            }

            var result = await ViewModel.SendClaim(newClaimId);

            // The offline status is refreshed after every send attempt, whether it succeeded or
            // failed.
            await App.CurrentApp.UpdateOfflineStatus();

            indicatorContainer.IsVisible = false;
            activityIndicator.IsRunning = false;
            messageContainer.IsVisible = false;

            // The pop is started but not awaited, so the result message goes out without waiting
            // for the navigation to finish.
            Navigation.PopAsync();

            // A true result gets a success message; false gets an error, and in both cases the
            // page has already been popped.
            if (result)
            {
                if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                {
                    await notificator.Notify(ToastNotificationType.Success, AppResources.SendClaim, AppResources.ClaimSendResultOK, TimeSpan.FromSeconds(5));
                } else
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.SendClaim, AppResources.ClaimSendResultOK, AppResources.OKButton);
                }
            }
            else
            {
                if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                {
                    await notificator.Notify(ToastNotificationType.Error, AppResources.SendClaim, AppResources.ClaimSendResultKO, TimeSpan.FromSeconds(5));
                } else
                {
                     await App.CurrentApp.MainPage.DisplayAlert(AppResources.SendClaim, AppResources.ClaimSendResultKO, AppResources.OKButton);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(GetType().Name);
        }
    }
}
