/*
 * Fills the claims list for the page, showing either every opened claim or one policy's claims.
 * When the app is online, it first tries to send the new claims kept on the phone. Errors become
 * the page message, and a JsonReaderException flags that the app must sign in again. Tapping a
 * claim pushes its detail page.
 */
#region Usings
using DrateRix.Data;
using DrateRix.Models;
using DrateRix.Resources;
using DrateRix.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    /// <summary>
    /// Lists the opened claims when no policy is given, or the claims of one policy.
    /// </summary>
    public class ClaimsViewModel : ViewModel
    {
        #region Attributes
        /// <summary>
        /// Null selects the opened claims instead of one policy's claims.
        /// </summary>
        private Policy _policy;
        private string _message;
        #endregion

        #region Properties
        public ObservableCollection<Claim> Claims { get; private set; }
        #endregion

        #region Constructors
        public ClaimsViewModel(Policy policy)
        {
            Claims = new ObservableCollection<Claim>();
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
        private Command _loadClaimsCommand;
        public Command LoadClaimsCommand
        {
            get
            {
                return _loadClaimsCommand ?? (_loadClaimsCommand = new Command(
                async () => await ExecuteLoadClaimsCommand(),
                () => !IsBusy));
            }
        }

        private Command<Claim> _claimTappedCommand;
        public Command<Claim> ClaimTappedCommand
        {
            // Pushes the tapped claim's detail page with animation.
            get { return _claimTappedCommand ?? (_claimTappedCommand = new Command<Claim>(async (claim) => await Navigation.PushAsync(new ClaimPage(claim), true))); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Online, the new claims stored on the phone are sent first (the banner's retry), so
        /// the list that follows includes them.
        /// </summary>
        public async Task ExecuteLoadClaimsCommand()
        {
            // The guard and ChangeCanExecute keep overlapping loads from running.
            if (IsBusy) return;
            IsBusy = true;
            LoadClaimsCommand.ChangeCanExecute();
            try
            {
                Message = string.Empty;
                // The list is cleared first, so a failed load leaves it empty beside the error
                // message.
                Claims.Clear();

                var services = new Services();
                // When offline, stored claims are left alone and only the list is read.
                if (!App.CurrentApp.IsOffline)
                {
                    await SendNewClaimsAsync(services);
                }

                var claims = _policy == null ? await services.GetOpenedClaimsAsync() : await services.GetClaimsFromPolicyAsync(_policy.Id);
                foreach (var claim in claims)
                {
                    Claims.Add(claim);
                }

                if (Claims.Count == 0)
                {
                    Message = string.Format(AppResources.Culture, AppResources.NoDataFoundMessage, AppResources.ClaimsEntity);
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
            LoadClaimsCommand.ChangeCanExecute();
        }

        /// <summary>
        /// A claim that fails to go stays stored and the banner keeps offering the retry; once
        /// any claim went, the banners are refreshed.
        /// </summary>
        private async Task SendNewClaimsAsync(Services services)
        {
            var sent = false;
            // Each stored claim is sent on its own, so one that throws does not stop the rest.
            foreach (var newClaim in await services.GetNewClaimsAsync())
            {
                try
                {
                    await services.SendNewClaimAsync(newClaim.Id);
                    sent = true;
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    // A lost session is flagged, but the loop still goes on to the remaining
                    // claims.
                    App.CurrentApp.MustRelogin = true;
                }
                catch { }
            }

            // The offline status is updated once after the loop, and only when at least one send
            // succeeded.
            if (sent)
            {
                await App.CurrentApp.UpdateOfflineStatus();
            }
        }
        #endregion
    }
}
