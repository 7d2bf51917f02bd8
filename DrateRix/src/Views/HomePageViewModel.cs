/*
 * View model for the home page: it holds the home item collection, a request count kept as text
 * and a visibility flag, and a load command. Bindable properties go through the ViewModel base's
 * SetProperty with explicit property names. The command is guarded by IsBusy; each run clears the
 * app-wide MustReloadRequestCounter flag and records the time whenever that clearing changed the
 * flag.
 */
using System;
using Xamarin.Forms;
using DrateRix.Helpers;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DrateRix.Models;
using DrateRix.Enums;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Services;
using XLabs.Ioc;
using Newtonsoft.Json;

namespace DrateRix.Views
{
    public class HomePageViewModel : ViewModel
    {
        /// <summary>
        /// Kept as a string for binding; the getter turns null or empty into "0".
        /// </summary>
        string requestItemsCount = "0";

        public HomePageViewModel()
        {
            HomePageItems = new ObservableCollection<HomePageModel>();
        }

        bool _lockData = false;

        public ObservableCollection<HomePageModel> HomePageItems { get; set; }

        public string RequestItemsCount
        {
            get { return (String.IsNullOrEmpty(requestItemsCount)) ? "0" : requestItemsCount; }
            set
            {
                if (requestItemsCount != value)
                {
                    // The comparison above uses the raw incoming value, and normalisation happens
                    // only when storing: setting null while "5" is held stores "0".
                    SetProperty(ref requestItemsCount, String.IsNullOrEmpty(value) ? "0" : value, "RequestItemsCount");
                }
            }
        }

        bool requestItemsVisible;
        public bool RequestItemsVisible
        {
            get { return requestItemsVisible; }
            set
            {
                if (requestItemsVisible != value)
                {
                    SetProperty(ref requestItemsVisible, value, "RequestItemsVisible");
                }
            }
        }

        // Observable Command Property
        Command _loadProductsCommand;
        public Command LoadProductsCommand
        {
            // Built lazily once. Its can-execute predicate reads IsBusy, so every change of IsBusy
            // below is followed by ChangeCanExecute to refresh bound controls.
            get { return _loadProductsCommand ?? (_loadProductsCommand = new Command(async () => await ExecuteLoadProductsCommand(), () => { return !IsBusy; })); }
        }

        public async Task ExecuteLoadProductsCommand()
        {
            // While _lockData is set, the call only refreshes can-execute state and loads nothing.
            if (_lockData)
            {
                LoadProductsCommand.ChangeCanExecute();
                return;
            }

            // A run already in progress makes a second invocation return without touching state.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadProductsCommand.ChangeCanExecute();

            try
            {
                // The timestamp changes only when the flag was true before being cleared: true →
                // false stamps DateTime.Now; false → false leaves it unchanged.
                var anterioPosicaoRequestItemsCount = App.CurrentApp.MustReloadRequestCounter;

                App.CurrentApp.MustReloadRequestCounter = false;

                if (anterioPosicaoRequestItemsCount != App.CurrentApp.MustReloadRequestCounter)
                    App.CurrentApp.DateTimeReloadRequestCounter = DateTime.Now;
            }
            catch (JsonReaderException) { App.CurrentApp.MustRelogin = true; }
            catch (Exception) { }

            IsBusy = false;
            LoadProductsCommand.ChangeCanExecute();
        }
    }
}
