#region Usings
using DrateRix.Data;
using DrateRix.Enums;
using DrateRix.Models;
using DrateRix.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    /// <summary>
    /// Wraps one claim for its detail page, reloads its full data and can start a request from it.
    /// </summary>
    public class ClaimViewModel : ViewModel
    {
        #region Attributes
        private Claim _claim;
        private string _message;
        #endregion

        #region Properties
        public Claim Claim
        {
            get { return _claim; }
            private set { SetProperty(ref _claim, value); }
        }
        #endregion

        #region Constructors
        public ClaimViewModel(Claim claim)
        {
            Claim = claim;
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
        private Command _loadClaimCommand;
        public Command LoadClaimCommand
        {
            get
            {
                return _loadClaimCommand ?? (_loadClaimCommand = new Command(
                async () => await ExecuteLoadClaimCommand(),
                () => !IsBusy));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The claim from the list stays shown when the reload fails or returns nothing.
        /// </summary>
        public async Task ExecuteLoadClaimCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            LoadClaimCommand.ChangeCanExecute();
            try
            {
                Message = string.Empty;
                var claim = await new Services().GetClaimAsync(Claim.Id);
                if (claim != null)
                {
                    Claim = claim;
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch (Exception ex)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.ClaimsEntity, ex.Message);
            }

            IsBusy = false;
            LoadClaimCommand.ChangeCanExecute();
        }

        /// <summary>
        /// The new request is Pending, of type Claim, points to the claim by Id and number, and is
        /// dated with local time.
        /// </summary>
        public Request GetNewRequestFromClaim()
        {
            return new Request
            {
                Type = RequestType.Claim,
                Status = RequestStatus.Pending,
                ObjectId = Claim.Id,
                Reference = Claim.ClaimNumber,
                Date = DateTime.Now,
            };
        }
        #endregion
    }
}
