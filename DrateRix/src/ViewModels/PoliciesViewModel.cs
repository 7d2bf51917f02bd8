/*
 * Loads the user's policies from the service, optionally filtered by a search text and a holder
 * value. When the ConstantsBroker filter flag is on, it also builds a sorted list of distinct
 * holder names for a drop-down. The same view model serves the policies list and the new-claim
 * flow, which differ here only in the title. LoadPoliciesCommand reloads with the Busqueda and
 * Tomador values fixed at construction, while ExecuteLoadPoliciesCommand can be called directly
 * with other values.
 */
namespace DrateRix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Data;
    using Enums;
    using Models;
    using Newtonsoft.Json;
    using Resources;
    using XLabs.Forms.Mvvm;
    using Xamarin.Forms;

    public class PoliciesViewModel : ViewModel
    {
        private string _message;
        private Command _loadPoliciesCommand;

        public string Busqueda { get; private set; }
        public string Tomador { get; private set; }

        public ObservableCollection<Policy> Policies { get; private set; }
        public ObservableCollection<ElementoDesplegable> Tomadores { get; set; }

        public bool NewClaimMode { get; private set; }

        /// <summary>
        /// Leaves Busqueda and Tomador null, so the command passes null for both to the service.
        /// </summary>
        public PoliciesViewModel(bool newClaimMode)
        {
            NewClaimMode = newClaimMode;
            Policies = new ObservableCollection<Policy>();
            Tomadores = new ObservableCollection<ElementoDesplegable>();
        }

        public PoliciesViewModel(bool newClaimMode, string buscar, string tomador)
        {
            Busqueda = buscar;
            Tomador = tomador;
            NewClaimMode = newClaimMode;
            Policies = new ObservableCollection<Policy>();
            Tomadores = new ObservableCollection<ElementoDesplegable>();
        }

        public string Title
        {
            // NewClaimMode picks the title: the new-claim title in claim mode, and the policies
            // title otherwise.
            get { return !NewClaimMode ? AppResources.PoliciesTitle : AppResources.NewClaimTitle; }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public Command LoadPoliciesCommand
        {
            get { return _loadPoliciesCommand ?? (_loadPoliciesCommand = new Command(async () => { await ExecuteLoadPoliciesCommand(this.Busqueda, this.Tomador); }, () => !IsBusy)); }
        }

        public async Task ExecuteLoadPoliciesCommand(string buscar, string tomador)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadPoliciesCommand.ChangeCanExecute();

            try
            {
                Message = string.Empty;
                Policies.Clear();
                // Tomadores gets a fresh collection on each load, so holder entries from an
                // earlier load are dropped.
                Tomadores = new ObservableCollection<ElementoDesplegable>();

                // Ids for holder entries count up from 1; the all-holders entry inserted later
                // gets an empty id.
                var contador = 1;
                List<string> listTomadores = new List<string>();
                foreach (var policy in await new Services().GetPendingPoliciesAsync(buscar, tomador, true))
                {
                    Policies.Add(policy);

                    if (ConstantsBroker.showFilterPolizasCalvelio)
                    {
                        // Holder names are compared case-insensitively and the first spelling seen
                        // is kept; for example, 'ABC' followed by 'abc' yields only 'ABC'.
                        var exists = listTomadores.Exists(lt => lt.ToLowerInvariant() == policy.PolicyHolderName.ToLowerInvariant());
                        if (!exists)
                        {
                            listTomadores.Add(policy.PolicyHolderName);
                        }
                    }
                }

                if (ConstantsBroker.showFilterPolizasCalvelio)
                {
                    if (listTomadores.Count > 0)
                    {
                        // Sort uses the default string comparer, so holder order follows the
                        // current culture.
                        listTomadores.Sort();

                        foreach (string tomadorTemp in listTomadores)
                        {
                            Tomadores.Add(new ElementoDesplegable { Key = tomadorTemp, Description = tomadorTemp, Id = Convert.ToString(contador++) });
                        }
                    }
                    // The all-holders entry goes in at index 0 even when no holder names were
                    // found, so the drop-down always has at least this choice while the flag is
                    // on.
                    Tomadores.Insert(0, new ElementoDesplegable { Key = AppResources.AllTomadores, Description = AppResources.AllTomadores, Id = "" });
                }

                // The no-data message depends only on the policies, not on the holders.
                if(Policies.Count == 0)
                {
                    Message = string.Format(AppResources.Culture, AppResources.NoDataFoundMessage, AppResources.PoliciesEntity);
                }
            }
            catch (JsonReaderException)
            {
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch (Exception error)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.PoliciesEntity, error.Message);
            }
            IsBusy = false;
            LoadPoliciesCommand.ChangeCanExecute();
        }
    }
}
