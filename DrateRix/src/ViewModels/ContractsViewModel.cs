/*
 * Fills the contracts summary with one card per contract kind, and each card later gets a count
 * and a caption from the service layer. The load command rebuilds the card list, then starts one
 * loader per card. Each loader finds its card by a position worked out from the same configuration
 * flags that decided which optional cards exist, so the add order and the index arithmetic must
 * stay in step. An unreadable JSON response in any loader is treated as an expired server session.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DrateRix.Data;
using DrateRix.Models;
using DrateRix.Resources;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace DrateRix.ViewModels
{
    public class ContractsViewModel : ViewModel
    {
        public ObservableCollection<Contract> Contracts { get; set; }


        public ContractsViewModel()
        {
            this.Contracts = new ObservableCollection<Contract>();
        }


        #region Propiedades

        /// <summary>
        /// Set only by the loaders, when the server session has expired; success and other errors
        /// leave it unchanged.
        /// </summary>
        private string _message;

        public string Message
        {
            get { return _message; }
            set { this.SetProperty(ref this._message, value); }
        }

        #endregion

        #region Comandos

        private Command _loadContractsCommand;

        public Command LoadContractsCommand
        {
            // Created once on first access. It can execute only while IsBusy is false, and
            // ChangeCanExecute is called on each change of IsBusy so bound controls query that
            // again.
            get { return this._loadContractsCommand ?? (this._loadContractsCommand = new Command(async () => await this.ExecuteLoadContractsCommand(), () => !this.IsBusy)); }
        }

        public async Task ExecuteLoadContractsCommand()
        {
            if (this.IsBusy) return;

            this.IsBusy = true;
            this.LoadContractsCommand.ChangeCanExecute();

            // Cleared and rebuilt on every run, so cards and counts from an earlier load are
            // discarded.
            this.Contracts.Clear();
            this.Contracts.Add(new Contract { Icon = "ic_mycontracts_policy.png", Caption = AppResources.CurrentPoliciesCaption });
            // Receipts and requests cards exist only when enabled. With receipts off and requests
            // on, the list is policies, claims, requests.
            if (App.CurrentApp.Configuration.IsVisibleReceiptsActive)
            {
                this.Contracts.Add(new Contract { Icon = "ic_mycontracts_receipt.png", Caption = AppResources.CurrentReceiptsCaption });
            }            
            this.Contracts.Add(new Contract { Icon = "ic_mycontracts_claim.png", Caption = AppResources.CurrentClaimsCaption });
            if (App.CurrentApp.Configuration.IsVisibleRequestsActive)
            {
                this.Contracts.Add(new Contract { Icon = "ic_mycontracts_request.png", Caption = AppResources.CurrentRequestsCaption });
            }

            // The loaders are not awaited, so they run concurrently and each writes its own card
            // when its service call returns; requests are loaded with onlyPending set to true.
            this.LoadPoliciesAsync();
            this.LoadReceiptsAsync();
            this.LoadClaimsAsync();
            this.LoadRequestsAsync(true);

            this.IsBusy = false;
            this.LoadContractsCommand.ChangeCanExecute();
        }

        #endregion

        #region Metodos privados

        private async Task LoadPoliciesAsync()
        {
            try
            {
                var service = new Services();
                var policies = await service.GetPendingPoliciesAsync(string.Empty, string.Empty, true);
                // Policies always occupy card 0, the first one added. A zero count shows its own
                // caption instead of a formatted number.
                Contracts[0].ItemsCount = policies.Count();
                Contracts[0].Text = (Contracts[0].ItemsCount == 0) 
                                        ? AppResources.CurrentPoliciesIsZero 
                                        : string.Format(AppResources.Culture, AppResources.CurrentPoliciesText, Contracts[0].ItemsCount);
            }
            catch (JsonReaderException)
            {
                // A JSON parse failure is taken as an expired session: the app is flagged for
                // relogin and the card text is left as it was.
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch (Exception exp)
            {
                // Other failures are shown on the card itself, naming the entity and the exception
                // message.
                Contracts[0].Text = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.PoliciesEntity, exp.Message);
            }
        }


        private async Task LoadReceiptsAsync()
        {
            // Skipped when receipts are disabled, since then no receipts card exists and index 1
            // belongs to claims.
            if (App.CurrentApp.Configuration.IsVisibleReceiptsActive)
            {
                try
                {
                    var service = new Services();
                    var receipts = await service.GetPendingReceiptsAsync();
                    Contracts[1].ItemsCount = receipts.Count();
                    Contracts[1].Text = (this.Contracts[1].ItemsCount == 0)
                                            ? AppResources.CurrentReceiptsIsZero
                                            : string.Format(AppResources.Culture, AppResources.CurrentReceiptsText, Contracts[1].ItemsCount);
                }
                catch (JsonReaderException)
                {
                    App.CurrentApp.MustRelogin = true;
                    Message = AppResources.ServerSessionTimeout;
                }
                catch (Exception exp)
                {
                    Contracts[1].Text = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.ReceiptsEntity, exp.Message);
                }
            }
        }


        private async Task LoadClaimsAsync()
        {
            // Claims follow policies and the optional receipts card: index 2 with receipts
            // enabled, 1 without.
            int indexClaim = App.CurrentApp.Configuration.IsVisibleReceiptsActive ? 2 : 1;
            try
            {
                var service = new Services();
                var claims = await service.GetOpenedClaimsAsync();
                Contracts[indexClaim].ItemsCount = claims.Count();

                // When any new claims exist, their count replaces the opened-claims caption: 3
                // opened and 2 new claims set ItemsCount to 3 but show the pending-new text with
                // 2.
                var newClaims = await service.GetNewClaimsAsync();
                int pendingNewClaims = newClaims.Count();
                if (pendingNewClaims > 0)
                {                    
                    Contracts[indexClaim].Text = string.Format(AppResources.Culture, AppResources.PendingNewClaimsText, pendingNewClaims);
                }
                else
                {
                    Contracts[indexClaim].Text = (Contracts[indexClaim].ItemsCount == 0)
                                                    ? AppResources.CurrentClaimsIsZero
                                                    : string.Format(AppResources.Culture, AppResources.CurrentClaimsText, Contracts[indexClaim].ItemsCount);
                }
            }
            catch (JsonReaderException)
            {
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch (Exception exp)
            {   
                Contracts[indexClaim].Text = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.ClaimsEntity, exp.Message);
            }
        }

        
        private async Task LoadRequestsAsync(bool onlyPending = false)
        {
            if (App.CurrentApp.Configuration.IsVisibleRequestsActive)
            {
                // Requests come last: index 3 with receipts enabled, 2 without.
                int indexClaim = App.CurrentApp.Configuration.IsVisibleReceiptsActive ? 3 : 2;
                try
                {
                    var service = new Services();
                    var requests = await service.GetRequestsAsync(onlyPending);
                    Contracts[indexClaim].ItemsCount = requests.Count();
                    Contracts[indexClaim].Text = (Contracts[indexClaim].ItemsCount == 0)
                                                    ? AppResources.CurrentRequestsIsZero
                                                    : string.Format(AppResources.Culture, AppResources.CurrentRequestsText, Contracts[indexClaim].ItemsCount);
                }
                catch (JsonReaderException)
                {
                    App.CurrentApp.MustRelogin = true;
                    Message = AppResources.ServerSessionTimeout;
                }
                catch (Exception exp)
                {
                    Contracts[indexClaim].Text = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.RequestsEntity, exp.Message);
                }
            }
        }

        #endregion
    }
}
