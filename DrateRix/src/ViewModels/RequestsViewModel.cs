/*
 * Loads requests through Services into a bindable list, passing OnlyPending to limit the result to
 * pending ones. The flag is a public settable property read at each load, so changing it before
 * running the command changes the next result. Each load sets IsBusy, calls ChangeCanExecute
 * before and after, and clears Message before setting it for an empty result or a failure.
 */
#region Usings
using DrateRix.Data;
using DrateRix.Models;
using DrateRix.Resources;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    public class RequestsViewModel : ViewModel
    {
        #region Attributes
        string _message;
        #endregion

        #region Properties
        public ObservableCollection<Request> Requests { get; set; }
        public bool OnlyPending { get; set; }
        #endregion

        #region Constructors
        public RequestsViewModel(bool onlyPending = false)
        {
            Requests = new ObservableCollection<Request>();
            OnlyPending = onlyPending;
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
        private Command _loadRequestsCommand;
        public Command LoadRequestsCommand
        {
            get
            {
                return _loadRequestsCommand ?? (_loadRequestsCommand = new Command(
                async () => await ExecuteLoadRequestsCommand(),
                () => !IsBusy));
            }
        }
        #endregion

        #region Methods
        public async Task ExecuteLoadRequestsCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            LoadRequestsCommand.ChangeCanExecute();
            try
            {
                Message = string.Empty;

                // Cleared before the await, so a failed fetch leaves the list empty rather than
                // stale.
                Requests.Clear();
                // OnlyPending is read at call time, not when the object is built.
                var requests = await new Services().GetRequestsAsync(OnlyPending);
                foreach (var request in requests)
                {
                    Requests.Add(request);
                }

                // An empty result is not an error; the message names the requests entity.
                if (Requests.Count == 0)
                {
                    Message = string.Format(
                            AppResources.Culture,
                            AppResources.NoDataFoundMessage,
                            AppResources.RequestsEntity);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                // A JSON read failure means the server session expired; the app is flagged to log
                // in again.
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch (Exception ex)
            {
                // Other failures name the entity and append the exception text.
                Message = string.Format(
                    AppResources.Culture,
                    AppResources.UnableToLoadData,
                    AppResources.RequestsEntity, ex.Message);
            }

            // Reached after success or after either caught exception, so the command becomes
            // usable again.
            IsBusy = false;
            LoadRequestsCommand.ChangeCanExecute();
        }
        #endregion
    }
}
