/*
 * Loads alerts through Services, sorts them newest first and splits them by read flag into two
 * AlertCollection groups. A message is shown when none come back or when loading fails, and a
 * JsonReaderException is taken as a lost server session that sets MustRelogin. ProcessAlert saves
 * a tapped alert as read and refreshes the groups. It then pushes the unread count to the badge
 * and the app, asks the server to reset its count, and opens the alert's target.
 */
#region Usings
using DrateRix.Data;
using DrateRix.Enums;
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using XLabs.Platform.Device;
#endregion

namespace DrateRix.ViewModels
{
    /// <summary>
    /// Lists the user's alerts in two groups, unread first, and acts on a tapped alert.
    /// </summary>
    public class AlertsViewModel : ViewModel
    {
        #region Attributes
        private string _message;
        #endregion

        #region Properties
        /// <summary>
        /// These are the groups bound to the list, emptied and rebuilt on every load.
        /// </summary>
        public ObservableCollection<AlertCollection> Alerts { get; private set; }
        #endregion

        #region Constructors
        public AlertsViewModel()
        {
            Alerts = new ObservableCollection<AlertCollection>();
        }
        #endregion

        #region Observable Properties
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }
        #endregion

        #region Commands
        private Command _loadAlertsCommand;
        public Command LoadAlertsCommand
        {
            get
            {
                return _loadAlertsCommand ?? (_loadAlertsCommand = new Command(
                async () => await ExecuteLoadAlertsCommand(),
                () => !IsBusy));
            }
        }
        #endregion

        #region Methods
        public async Task ExecuteLoadAlertsCommand()
        {
            // The guard and ChangeCanExecute keep a second load from starting while one runs.
            if (IsBusy) return;
            IsBusy = true;
            LoadAlertsCommand.ChangeCanExecute();
            try
            {
                Message = string.Empty;
                Alerts.Clear();

                var unread = new AlertCollection(false);
                var read = new AlertCollection(true);
                // Sorting before the split keeps each group newest first.
                foreach (var alert in (await new Services().GetAlertsAsync()).OrderByDescending(x => x.Date))
                {
                    (alert.Read ? read : unread).Add(alert);
                }

                // Empty groups are left out, so no header shows without rows under it.
                if (unread.Count > 0) Alerts.Add(unread);
                if (read.Count > 0) Alerts.Add(read);

                if (Alerts.Count == 0)
                {
                    Message = string.Format(AppResources.Culture, AppResources.NoDataFoundMessage, AppResources.AlertsEntity);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                // A sign-in page where JSON was expected means the session ended, so the app is
                // flagged to sign in again.
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch (Exception ex)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.AlertsEntity, ex.Message);
            }

            // This line is reached after either catch too, so the command is enabled again
            // whatever happened.
            IsBusy = false;
            LoadAlertsCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Marks the alert read locally and on every counter (groups, badge, home flag, server),
        /// then runs its action: a section of the app, a web page or a phone call.
        /// </summary>
        public async Task ProcessAlert(Alert alert)
        {
            alert.Read = true;
            // The read flag is saved before the counters, so the local store keeps it even if a
            // later step throws.
            await new DrateRixDatabase().SaveAlertAsync(alert);

            foreach (var group in Alerts)
            {
                // The alert stays in its current group until the next load.
                group.Refresh();
            }

            // The count runs over both groups: 3 unread before the tap gives 2 here.
            var unreadCount = Alerts.SelectMany(x => x).Count(x => !x.Read);
            BadgeHelper.UpdateBadge(unreadCount);
            await App.CurrentApp.UpdateAlerts(unreadCount);

            // The server count only feeds the push badge; failing to reset it keeps the action.
            try
            {
                await new Services().ResetAlertsCountAsync();
            }
            catch { }

            switch (alert.ActionType)
            {
                case ActionType.AppLink:
                    var masterView = Application.Current.MainPage as MasterView;
                    // ActionData is handed to GetStartingPage to choose the page shown.
                    await masterView.SetPage(masterView.GetStartingPage(alert.ActionData));
                    break;
                case ActionType.WebLink:
                case ActionType.PhoneLink:
                    // Empty ActionData means there is nothing to open. SafeActionData is what is
                    // launched.
                    if (!string.IsNullOrEmpty(alert.ActionData))
                    {
                        await Resolver.Resolve<IDevice>().LaunchUriAsync(new Uri(alert.SafeActionData));
                    }
                    break;
            }
        }
        #endregion
    }
}
