/*
 * Shows alerts from an AlertsViewModel set as the binding context. Tapping a row passes the
 * selected Alert to the view model's ProcessAlert and clears the selection once that finishes. On
 * appearing, the page name is sent to GAService, and alerts are loaded only if none are loaded and
 * no load is running.
 */
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.ViewModels;
using System;

using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class AlertsPage : ContentPage
    {
        public AlertsPage()
        {
            InitializeComponent();

            BindingContext = new AlertsViewModel();

            listView.ItemTapped += async (sender, args) =>
            {
                if (listView.SelectedItem == null)
                    return;

                var alert = listView.SelectedItem as Alert;
                await ViewModel.ProcessAlert(alert);
                listView.SelectedItem = null; // de-select
            };
        }

        /// <summary>
        /// Returns null if BindingContext holds anything other than an AlertsViewModel, which
        /// OnAppearing checks before use.
        /// </summary>
        AlertsViewModel ViewModel
        {
            get { return BindingContext as AlertsViewModel; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            GAService.TrackPage(this.GetType().Name);

            // A load starts only when the view model is idle and the list is empty, so coming back
            // to the page keeps the alerts already shown.
            if (ViewModel == null || ViewModel.IsBusy)
                return;

            if (ViewModel.Alerts.Count > 0)
                return;

            ViewModel.LoadAlertsCommand.Execute(null);
        }
    }
}
