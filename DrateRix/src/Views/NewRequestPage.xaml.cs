/*
 * Lets the user write a request described by a Request, which is wrapped in a NewRequestViewModel
 * that the XAML binds to. The constructor picks the title and prompt from the request type. On
 * send, a blank description blocks the request and shows an error. Otherwise the view model sends
 * the request, the page is popped and the contracts page, when found, is refreshed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateRix.ViewModels;
using DrateRix.Enums;
using DrateRix.Converters;
using DrateRix.Resources;
using Plugin.Toasts;
using DrateRix.Helpers;
using DrateRix.Models;

namespace DrateRix.Views
{
    public partial class NewRequestPage : ContentPage
    {
        public NewRequestPage(Request request)
        {
            InitializeComponent();
            // Set before the type checks so ViewModel works even for a null request, which falls
            // through both branches and gets the modification prompt.
            BindingContext = new NewRequestViewModel(request);
            // Request general
            if (request != null && request.Type == RequestType.General)
            {
                Title = AppResources.TitleGeneralRequest;
                AskModificationRequest.Text = AppResources.AskGeneralRequest;
                // Returning here keeps the general prompt from being overwritten by the
                // modification prompt assigned at the end.
                return;
            }
            // Request policy
            else if (request != null && request.Type == RequestType.Policy && !string.IsNullOrEmpty(request.Reference))
            {
                // Reached only for policy requests with a non-empty reference, which goes through
                // Hide5LastChars.GetPolicyNumber before it is shown.
                string policyNumber = Hide5LastChars.GetPolicyNumber(request.Reference);
                TextReference.Text = policyNumber;
            }
            AskModificationRequest.Text = AppResources.AskModificationRequest;
        }

        private NewRequestViewModel ViewModel { get { return BindingContext as NewRequestViewModel; } }

        protected override void OnAppearing()
        {
            base.OnAppearing();
			GAService.TrackPage(GetType().Name);
        }

        async void OnSend(object sender, EventArgs e)
        {
            bool result = true;
            // Mostrar reqfields
            string reqFields = AppResources.RequieredFields;
            List<string> infoReq = new List<string>();
            if (ViewModel.Request.Type == RequestType.General 
                || ViewModel.Request.Type == RequestType.Receipt 
                || ViewModel.Request.Type == RequestType.Claim
                || ViewModel.Request.Type == RequestType.Policy)
            {
                // A description of only spaces, such as "   ", trims to empty and counts as
                // missing; types outside the four listed skip the check and always send.
                if (ViewModel.Request.Description == null || string.IsNullOrEmpty(ViewModel.Request.Description.Trim()))
                {
                    result = false;
                    infoReq.Add(AppResources.Description);
                }
            }
                
                // Si falta algún campo obligatorio se muestra notificación
            if (!result)
            {
                var notificator = DependencyService.Get<IToastNotificator>();
                // The message is the required-fields text followed by the comma-joined missing
                // names; on Android and iOS it shows as an error toast for 8 seconds, elsewhere as
                // an alert.
                if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
                {
                    // toast notification
                    await notificator.Notify(ToastNotificationType.Error, AppResources.Request, reqFields + string.Join(",", infoReq), TimeSpan.FromSeconds(8));
                }
                else
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.Request, reqFields + string.Join(",", infoReq), AppResources.OKButton);
                }
            }
            else
            {
                // Sending is awaited before PopAsync, so the page closes only after SendRequest
                // finishes.
                await ViewModel.SendRequest();
                await Navigation.PopAsync();
                var contractsPage = (App.Current.MainPage as MasterView).GetPage(MenuType.Contracts) as ContractsPage;
                if (contractsPage != null)
                {
                    contractsPage.Refresh();
                }
            }
        }
    }
}
