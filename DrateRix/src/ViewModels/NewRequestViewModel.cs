/*
 * Backs the screen for sending a change request. It holds the request, gives the label shown
 * beside its reference and posts the request to the server. It can also build a general request
 * from the user's profile. GetNewRequestFromGeneral uses the cached profile when it has a Nif, and
 * otherwise fetches the profile through a BrokerageServices client built from the configured
 * services URL. If neither yields a profile, it sends the user back to the main view and returns a
 * request of type Unknown.
 */
namespace DrateRix.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Data;
    using Enums;
    using Models;
    using Newtonsoft.Json;
    using Resources;
    using XLabs.Forms.Mvvm;
    using Xamarin.Forms;

    public class NewRequestViewModel : ViewModel
    {
        private readonly BrokerageServices _brokerageServices;

        public Request Request { get; set; }

        public NewRequestViewModel(Request newRequest)
        {
            Request = newRequest;

            var configuration = App.CurrentApp.Configuration;
            // Built once per view model from the app configuration, so
            // App.CurrentApp.Configuration must already be set when this is constructed.
            _brokerageServices = new BrokerageServices(configuration.ServicesUrl);
        }

        public string ReferenceLabel
        {
            get
            {
                // Each known request type maps to its localized name plus a colon; for example,
                // Policy gives the Policy resource text followed by ':'. Any other type, such as
                // Unknown, gives an empty label.
                switch (Request.Type)
                {
                    case RequestType.Policy:
                        return AppResources.Policy + ":";
                    case RequestType.Receipt:
                        return AppResources.Receipt + ":";
                    case RequestType.Claim:
                        return AppResources.Claim + ":";
                    case RequestType.General:
                        return AppResources.General + ":";
                }
                return string.Empty;
            }
        }

        public async Task SendRequest()
        {
            // A call made while a send is running returns at once without sending.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                await new Services().PostChangeRequestAsync(Request);
            }
            catch (JsonReaderException)
            {
                // Invalid JSON in the reply is treated as an expired session: the app is flagged
                // for relogin and the user is told.
                App.CurrentApp.MustRelogin = true;
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.ServerSessionTimeout, AppResources.OKButton);
            }
            catch (Exception error)
            {
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, string.Format(AppResources.Culture, AppResources.UnableToSendData, AppResources.RequestsEntity, error.Message), AppResources.OKButton);
            }

            // Reached after a success and after either error, since both catches fall through; the
            // method returns nothing, so a failure is visible only through the alerts.
            IsBusy = false;
        }

        public async Task<Request> GetNewRequestFromGeneral()
        {
            var profile = App.CurrentApp.Profile;

            // The cached profile is used only when it exists and has a Nif; otherwise the profile
            // is fetched from the service.
            if (profile == null || string.IsNullOrEmpty(profile.Nif))
            {
                profile = await _brokerageServices.GetProfileAsync();
            }

            if (profile != null)
            {
                // The new request points at the profile: its Id becomes ObjectId and its Nif the
                // reference, and the request starts as Pending with the current local time.
                return new Request
                {
                    Type = RequestType.General,
                    Status = RequestStatus.Pending,
                    ObjectId = profile.Id,
                    Reference = profile.Nif,
                    Date = DateTime.Now,
                    Name = profile.Name,
                    Surname1 = profile.Surname1,
                    Surname2 = profile.Surname2,
                    Email = profile.Email,
                    Language = profile.Language
                };
            }
            else
            {
                App.CurrentApp.MustRelogin = true;
                App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, string.Format(AppResources.RequestNotSended, (profile != null ? profile.Id : string.Empty)), AppResources.OKButton);
                // The main page is replaced by MasterView, which leaves this screen.
                Application.Current.MainPage = new Views.MasterView();
            }

            // Returned only when no profile was found; callers can test for Type Unknown.
            return new Request { Type = RequestType.Unknown };
        }
    }
}
