/*
 * Backs the offices list. It loads the offices from the service into an observable collection and
 * offers commands to open an office on a map, dial its phone or start an email to it. All four
 * actions share the view model's IsBusy flag as a guard, so while one runs, the others return
 * without acting. Errors are not thrown to the caller; they are written to Message, which the view
 * can bind to, and a JSON parse failure also flags the app for relogin. The device service used
 * for phone and email is resolved from the XLabs container when the view model is built.
 */
namespace DrateRix.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Data;
    using Models;
    using Newtonsoft.Json;
    using Resources;
    using XLabs.Forms.Mvvm;
    using XLabs.Platform.Device;
    using Xamarin.Forms;
    using XLabs.Ioc;

    public class OfficesViewModel : ViewModel
    {
        private readonly IDevice _device;
        private string _message;
        private Command _loadOfficesCommand;
        private Command<Office> _openMapCommand;
        private Command<Office> _openPhoneCommand;
        private Command<Office> _openEmailCommand;

        public ObservableCollection<Office> Offices { get; set; }

        public OfficesViewModel()
        {
            Offices = new ObservableCollection<Office>();
            // Resolved once here; the phone and email commands call it directly, so an IDevice
            // must be registered before construction.
            _device = Resolver.Resolve<IDevice>();
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public Command LoadOfficesCommand
        {
            // Cached after the first read, so the ChangeCanExecute calls below always reach the
            // same instance the view bound to.
            get { return _loadOfficesCommand ?? (_loadOfficesCommand = new Command(ExecuteLoadOfficesCommand)); }
        }

        /// <summary>
        /// This method blocks the calling thread until the offices have loaded. If the load throws,
        /// the exception reaches the catch blocks as it was thrown.
        /// Its CanExecute is never false, so ChangeCanExecute here only notifies bindings.
        /// </summary>
        public void ExecuteLoadOfficesCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadOfficesCommand.ChangeCanExecute();

            try
            {
                // Message and the list are cleared first, so a reload never shows stale offices or
                // an old error next to new data.
                Message = string.Empty;
                Offices.Clear();
                // Running the async call through Task.Run keeps its continuation off the calling
                // thread, so waiting on the result here does not need that thread back; each
                // office added raises a collection change for the view.
                foreach (var office in Task.Run(() => new Services().GetOfficesAsync()).GetAwaiter().GetResult())
                {
                    Offices.Add(office);
                }

                // A load that succeeds but returns nothing sets the no-data message for the
                // offices entity instead of leaving Message blank.
                if (Offices.Count == 0)
                {
                    Message = string.Format(AppResources.Culture, AppResources.NoDataFoundMessage, AppResources.OfficesEntity);
                }
            }
            catch (JsonReaderException)
            {
                // A reply that isn't valid JSON is taken as an expired session, so the app is
                // flagged for relogin.
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }            
            catch(Exception error)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.OfficesEntity, error.Message);
            }

            IsBusy = false;
            LoadOfficesCommand.ChangeCanExecute();
        }

        public Command<Office> OpenMapCommand
        {
            get { return _openMapCommand ?? (_openMapCommand = new Command<Office>(async (office) => await ExecuteOpenMapCommand(office))); }
        }

        /// <summary>
        /// Pushes an animated map page for the office, titled with its name, onto this view model's
        /// Navigation; navigation errors go to Message.
        /// </summary>
        public async Task ExecuteOpenMapCommand(Office office)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadOfficesCommand.ChangeCanExecute();

            try
            {
                await Navigation.PushAsync(new Views.MapView(office, office.Name), true);
            }
            catch (Exception error)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.OfficesEntity, error.Message);
            }

            IsBusy = false;
            LoadOfficesCommand.ChangeCanExecute();
        }

        public Command<Office> OpenPhoneCommand
        {
            get { return _openPhoneCommand ?? (_openPhoneCommand = new Command<Office>((office) => ExecuteOpenPhoneCommand(office))); }
        }

        public void ExecuteOpenPhoneCommand(Office office)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadOfficesCommand.ChangeCanExecute();

            try
            {
                // Spaces and dots are removed before the tel: URI is built, so '91 123.45.67'
                // becomes 'tel:911234567'; a null Phone throws, and that error goes to Message.
                _device.LaunchUriAsync(new Uri("tel:" + office.Phone.Replace(" ", "").Replace(".", "")));
            }
            catch (Exception error)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.OfficesEntity, error.Message);
            }

            // The launch call is started but not awaited, so the busy flag is cleared right after
            // it begins.
            IsBusy = false;
            LoadOfficesCommand.ChangeCanExecute();
        }

        public Command<Office> OpenEmailCommand
        {
            get { return _openEmailCommand ?? (_openEmailCommand = new Command<Office>((office) => ExecuteOpenEmailCommand(office))); }
        }

        public void ExecuteOpenEmailCommand(Office office)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadOfficesCommand.ChangeCanExecute();

            try
            {
                // The address follows mailto: exactly as stored, with no trimming or escaping.
                _device.LaunchUriAsync(new Uri("mailto:" + office.Email));
            }
            catch (Exception error)
            {
                // Unlike the phone command, errors here use the generic error text rather than the
                // load-failure text.
                Message = string.Format(AppResources.Culture, AppResources.GenericErrorMessage, error.Message);
            }

            IsBusy = false;
            LoadOfficesCommand.ChangeCanExecute();
        }
    }
}
