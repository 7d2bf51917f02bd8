/*
 * Backs the phone list. It loads phone numbers from the service and splits them into two groups,
 * assistance and emergency, which the view shows as grouped collections. A command dials a chosen
 * number. Loading and calling share the IsBusy flag, and errors are reported through Message
 * rather than thrown.
 */
namespace DrateRix.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Data;
    using Enums;
    using Models;
    using Newtonsoft.Json;
    using Resources;
    using XLabs.Forms.Mvvm;
    using XLabs.Platform.Device;
    using Xamarin.Forms;
    using XLabs.Ioc;

    public class PhonesViewModel : ViewModel
    {
        private IDevice _device;
        private string _message;
        private Command _loadPhonesCommand;
        private Command<Phone> _callCommand;

        public ObservableCollection<PhoneCollection> Phones { get; private set; }

        public PhonesViewModel()
        {
            Phones = new ObservableCollection<PhoneCollection>();

            _device = Resolver.Resolve<IDevice>();
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public bool IsCallable
        {
            // True once an IDevice was resolved; the view can use it to enable calling, since
            // ExecuteCallCommand relies on the device.
            get { return _device != null; }
        }

        public Command LoadPhonesCommand
        {
            // Can execute only while not busy; the ChangeCanExecute calls around the load
            // re-evaluate this, so bound controls are disabled during loading.
            get { return _loadPhonesCommand ?? (_loadPhonesCommand = new Command(async () => await ExecuteLoadPhonesCommand(), () => !IsBusy)); }
        }

        public async Task ExecuteLoadPhonesCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadPhonesCommand.ChangeCanExecute();

            try
            {
                Message = string.Empty;
                Phones.Clear();

                // Both groups are added before the fetch, assistance first and then emergency, so
                // they exist even when the service returns no phones or fails.
                var assistancePhones = new PhoneCollection(PhoneType.Assistance);
                var emergencyPhones = new PhoneCollection(PhoneType.Emergency);
                Phones.Add(assistancePhones);
                Phones.Add(emergencyPhones);

                var phones = await new Services().GetPhonesAsync();
                if (phones != null && phones.Count() > 0)
                {
                    // Sorting by name before the split keeps each group in name order; for
                    // example, assistance phones named B, A, C end up as A, B, C.
                    phones = phones.OrderBy(p => p.Name);
                }

                foreach (var phone in phones)
                {
                    // IsEmergency alone picks the group; every other phone goes to assistance.
                    if (phone.IsEmergency)
                    {
                        emergencyPhones.Add(phone);
                    }
                    else
                    {
                        assistancePhones.Add(phone);
                    }
                }
            }
            catch (JsonReaderException)
            {
                App.CurrentApp.MustRelogin = true;
                Message = AppResources.ServerSessionTimeout;
            }
            catch(Exception error)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.PhonesEntity, error.Message);
            }

            IsBusy = false;
            LoadPhonesCommand.ChangeCanExecute();
        }

        public Command<Phone> CallCommand
        {
            get { return _callCommand ?? (_callCommand = new Command<Phone>((phone) => ExecuteCallCommand(phone))); }
        }

        public void ExecuteCallCommand(Phone phone)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            CallCommand.ChangeCanExecute();

            try
            {
                // Spaces and dots are removed from the number for the tel: URI; the launch is not
                // awaited, so IsBusy is cleared right after it starts.
                _device.LaunchUriAsync(new Uri("tel:" + phone.Number.Replace(" ", "").Replace(".", "")));
            }
            catch (Exception error)
            {
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.PhonesEntity, error.Message);
            }

            IsBusy = false;
            CallCommand.ChangeCanExecute();
        }
    }
}
