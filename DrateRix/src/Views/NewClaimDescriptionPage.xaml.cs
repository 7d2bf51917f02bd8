/*
 * Runs the first step of the new-claim wizard, filling the claim date, insured risk and
 * description on a NewClaimViewModel shared by all wizard pages. When the page appears, the policy
 * risks load in the background and fill the picker on the main thread. Each selection writes the
 * matching PolicyRisk into NewClaim. OnNext asks for location permission on Android, checks that
 * the required fields are filled, then pushes the location step and removes this page. Cancel asks
 * for confirmation and goes back to the policies page instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Toasts;
using DrateRix.Resources;
using DrateRix.Models;
using DrateRix.ViewModels;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using DrateRix.Helpers;

namespace DrateRix.Views
{
    public partial class NewClaimDescriptionPage : ContentPage
    {
        /// <summary>
        /// Holds the risks from the last load, in the same order as the picker items, so a picker
        /// index can be used as an index into this sequence. It is null until
        /// UpdateInsuredRiskPicker completes.
        /// </summary>
        IEnumerable<PolicyRisk> _risks;

        /// <summary>
        /// Initializes a new instance of the <see cref="DrateRix.Views.NewClaimDescriptionPage"/> class.
        /// </summary>
        /// <param name="newClaimViewModel">View model.</param>
        public NewClaimDescriptionPage(NewClaimViewModel newClaimViewModel)
        {
            InitializeComponent();
            this.BindingContext = newClaimViewModel;


            // Limits the claim date to the last 30 days, a range of 31 calendar days including
            // today, and defaults it to today.
            ClaimDatePicker.MinimumDate = DateTime.Today.AddDays(-30);
            ClaimDatePicker.MaximumDate = DateTime.Today;
            ClaimDatePicker.Date = DateTime.Today;
        }

        /// <summary>
        /// Called when OnCancel button completed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        async void OnCancel(object sender, EventArgs e)
        {
        	var mustCancel = await DisplayAlert(AppResources.NewClaimTitle, AppResources.CancelNewClaim, AppResources.Yes, AppResources.No);
        
        	if (mustCancel)
        	{
        		// Pushing first and then removing this page means Back does not return to the
        		// abandoned claim.
        		await Navigation.PushAsync(new PoliciesPage(true));
        		Navigation.RemovePage(this);
        	}
        }

        /// <summary>
        /// Called when onNext button completed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        async void OnNext(object sender, EventArgs e)
        {
            // The permission result only decides whether an alert is shown. Validation and
            // navigation below run whatever the outcome, and other platforms skip this block.
            if (Device.RuntimePlatform == Device.Android)
            {
                try
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (status != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                        {
                            await DisplayAlert("Need location", "You need that location", "OK");
                        }

                        // The request returns a dictionary keyed by permission, so the new status
                        // is read under Permission.Location.
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                        //Best practice to always check that the key exists
                        status = results[Permission.Location];
                    }

                    switch (status)
                    {
                        case PermissionStatus.Granted:
                            break;
                        case PermissionStatus.Unknown:
                            break;
                        case PermissionStatus.Denied:
                        default:
                            await DisplayAlert("Location Denied", "Can not continue, try again.", "OK");
                            break;
                    }
                }
                catch (Exception ex)
                {

                }
            }

            var validationOK = true;
            string fieldsErr = AppResources.RequieredFields;
            var ErrLabels = new List<string>();

            var date = ClaimDatePicker.Date; // It cannot be null, has a default value.
            // A risk is required only when the picker has items, so an empty risk list, or one
            // that has not loaded yet, passes this check.
            if ((InsuredRiskPicker != null) && (InsuredRiskPicker.Items.Count > 0) && (InsuredRiskPicker.SelectedIndex == -1))
            {
                validationOK = false;
                ErrLabels.Add(AppResources.InsuredRisk);
            }

            // IsNullOrEmpty accepts whitespace, so a description made only of spaces passes.
            if (String.IsNullOrEmpty(NewClaimDescription.Text))
            {
                validationOK = false;
                ErrLabels.Add(AppResources.Description);
            }


            if (!validationOK)
            {
                var toaster = DependencyService.Get<IToastNotificator>();
                // The message is RequieredFields followed by the missing labels joined with commas
                // and no spaces, for example the two labels "InsuredRisk,Description". Android and
                // iOS show it as an 8-second toast, and other platforms show a dialog.
                if ((Device.RuntimePlatform == "Android") || (Device.RuntimePlatform == "iOS"))
                    await toaster.Notify(ToastNotificationType.Error, AppResources.SendClaim, fieldsErr + String.Join(",", ErrLabels), TimeSpan.FromSeconds(8));
                else
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.SendClaim, fieldsErr + String.Join(",", ErrLabels), AppResources.OKButton);
            }
            else
            {
                // UWP gets its own version of the location step, and every other platform gets
                // NewClaimLocationPage.
                if (Device.RuntimePlatform == "UWP")
                    await Navigation.PushAsync(new NewClaimLocationPageWinPhone(BindingContext as NewClaimViewModel));
                else
                    await Navigation.PushAsync(new NewClaimLocationPage(BindingContext as NewClaimViewModel));
    
                // Removing this page after the push keeps a single wizard page on the stack.
                Navigation.RemovePage(this);
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);
            // The load is not awaited, so the page appears before the picker is filled.
            Task.Run(UpdateInsuredRiskPicker);
        }

        async Task UpdateInsuredRiskPicker()
        {
            _risks = await (BindingContext as NewClaimViewModel).GetPolicyRisks();

            // Picker items are changed on the main thread because this code runs on a Task.Run
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                InsuredRiskPicker.Items.Clear();
                foreach (var item in _risks)
                    InsuredRiskPicker.Items.Add(item.Description);
                // Preselecting index 0 means the risk check in OnNext passes once at least one
                // risk has loaded.
                if (_risks.Count() > 0)
                    InsuredRiskPicker.SelectedIndex = 0;
            });
        }

        protected void InsuredRiskPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the items can raise this handler with index -1, which the guard skips.
            // Because the items were added in the order of _risks, the index picks the matching
            // PolicyRisk.
            if (InsuredRiskPicker.SelectedIndex >= 0)
                (BindingContext as NewClaimViewModel).NewClaim.PolicyRisk = _risks.ToArray()[InsuredRiskPicker.SelectedIndex];
        }
    }
}
