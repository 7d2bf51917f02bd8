/*
 * Fills a bindable receipt list either with pending receipts or with one policy's receipts,
 * depending on whether a policy was passed to the constructor. Title follows the same choice. Each
 * load sets IsBusy, calls ChangeCanExecute before and after, and clears Message, which is set
 * again on an empty result or a failure.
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
    public class ReceiptsViewModel : ViewModel
    {
        #region Attributes
        private Policy _policy;
        private string _message;
        #endregion

        #region Properties
        public ObservableCollection<Receipt> Receipts { get; set; }
        /// <summary>
        /// A null policy gives the general receipts title; any policy gives the policy receipts
        /// title.
        /// </summary>
        public string Title { get { return _policy == null ? AppResources.ReceiptsTitle : AppResources.PolicyReceiptsTitle; } }
        #endregion

        #region Constructors
        // Constructor used for all receipts (_policy == null)
        // or filtered by policy
        public ReceiptsViewModel(Policy policy)
        {
            Receipts = new ObservableCollection<Receipt>();
            // The policy is fixed for the object's lifetime, so every load uses the same source.
            _policy = policy;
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
        private Command _loadReceiptsCommand;
        public Command LoadReceiptsCommand
        {
            get
            {
                return _loadReceiptsCommand ?? (_loadReceiptsCommand = new Command(
                async () => await ExecuteLoadReceiptsCommand(),
                () => !IsBusy));
            }
        }
        #endregion

        #region Methods
        public async Task ExecuteLoadReceiptsCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            LoadReceiptsCommand.ChangeCanExecute();
            try
            {
                Message = string.Empty;

                // Cleared before the await, so the list is empty during the fetch and stays empty
                // if the fetch throws.
                Receipts.Clear();
                // With no policy the pending receipts are fetched; otherwise the receipts are
                // fetched by the policy's Id.
                var receipts = _policy == null ? await new Services().GetPendingReceiptsAsync() : await new Services().GetReceiptsFromPolicyAsync(_policy.Id);

                foreach (var receipt in receipts)
                {
                    Receipts.Add(receipt);
                }

                // An empty result is not an error; the message only names the receipts entity.
                if (Receipts.Count == 0)
                {
                    Message = string.Format(AppResources.Culture, AppResources.NoDataFoundMessage, AppResources.ReceiptsEntity);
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
                // Every other exception is shown as the no-connection message, and the exception
                // text is dropped.
                Message = string.Format(AppResources.Culture, AppResources.NoConnectionAvailable);
            }

            // Reached after success or after either caught exception, so the command is enabled
            // again.
            IsBusy = false;
            LoadReceiptsCommand.ChangeCanExecute();
        }
        #endregion
    }
}
