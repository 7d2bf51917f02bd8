/*
 * Keeps a bindable list of products that is either fixed when the object is built or fetched from
 * Data.Services, and exposes a load command plus a Message string for empty or failed loads. The
 * parameterless constructor leaves the list empty and unlocked, so the command fetches. Passing a
 * sequence locks the data, so later loads only refresh the command's enabled state. A load sets
 * IsBusy around the fetch and calls ChangeCanExecute before and after, which is what disables and
 * re-enables controls bound to the command.
 */
#region Usings
using DrateRix.Models;
using DrateRix.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    public class ProductsViewModel : ViewModel
    {
        #region Attributes
        /// <summary>
        /// True when the list came from the constructor; ExecuteLoadProductsCommand then never
        /// replaces it.
        /// </summary>
        private bool _lockData;
        private string _message;
        #endregion

        #region Properties
        public ObservableCollection<Product> Products { get; set; }
        #endregion

        #region Constructors
        public ProductsViewModel() : this(null) { }

        public ProductsViewModel(IEnumerable<Product> products)
        {
            Products = new ObservableCollection<Product>();
            // Any non-null sequence locks the data, even an empty one; only null leaves it
            // unlocked.
            if (products != null) // Lock Data
            {
                _lockData = true;
                Products.Clear();
                foreach (var product in products)
                {
                    Products.Add(product);
                }
            }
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
        private Command _loadProductsCommand;
        public Command LoadProductsCommand
        {
            get
            {
                // Built once and cached. The can-execute check reads IsBusy, so bound controls see
                // a change only when ChangeCanExecute is called.
                return _loadProductsCommand ?? (_loadProductsCommand = new Command(
                async () => await ExecuteLoadProductsCommand(),
                () => !IsBusy));
            }
        }
        #endregion

        #region Methods
        public async Task ExecuteLoadProductsCommand()
        {
            // Locked data is kept as given; the command is only re-evaluated, and IsBusy and
            // Message are left untouched.
            if (_lockData)
            {
                LoadProductsCommand.ChangeCanExecute();
                return;
            }

            if (IsBusy) return;
            IsBusy = true;
            LoadProductsCommand.ChangeCanExecute();
            try
            {
                Message = string.Empty;

                // Cleared before the await, so the list stays empty while the fetch runs and
                // remains empty if the fetch throws.
                Products.Clear();
                var products = await new Data.Services().GetProductsAsync();
                foreach (var product in products)
                {
                    Products.Add(product);
                }

                if (Products.Count == 0)
                {
                    // An empty result is not an error; the message names the entity, with a
                    // company-specific wording for RENROREX.
                    Message = string.Format(
                            AppResources.Culture,
                            AppResources.NoDataFoundMessage,
                            App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? AppResources.ProductsEntityRenroRex : AppResources.ProductsEntity);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                // A JSON read failure is treated as an expired server session: the app is flagged
                // to log in again and the message says so.
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch (Exception ex)
            {
                // Any other failure names the entity, using the same company-based wording as the
                // empty case, and appends the exception text.
                Message = string.Format(
                    AppResources.Culture,
                    AppResources.UnableToLoadData,
                    App.CurrentApp.Profile.Company.ToUpperInvariant() == "RENROREX" ? AppResources.ProductsEntityRenroRex : AppResources.ProductsEntity, ex.Message);
            }

            // Reached after success or after either caught exception, so the command becomes
            // usable again.
            IsBusy = false;
            LoadProductsCommand.ChangeCanExecute();
        }
        #endregion
    }
}
