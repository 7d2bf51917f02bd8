/*
 * Observable user profile whose identity, picture and alert preference properties notify through
 * SetProperty. Company, Username, Password and SavePassword are plain auto-properties, so changing
 * them raises no change event. FullName is derived on read from Name and Surname1.
 */
using DrateRix.Resources;
using XLabs.Data;

namespace DrateRix.Models
{
    public class Profile : ObservableObject {

        private string _id;
        private string _name;
        private string _surname1;
        private string _surname2;
        private string _email;
        private string _language;
        private string _nif;
        private string _pictureGuid;
        private string _localPicture;
        private bool _managementAlerts;
        private bool _expirationAlerts;
        private bool _claimsAlerts;
        private bool _recommendationsAlerts;
        private bool _genericAlerts;

        /// <summary>
        /// These four login-related values bypass SetProperty, so views bound to them are not told
        /// when they change.
        /// </summary>
        public string Company { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool SavePassword { get; set; }

        public string Id {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }
        public string Name {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public string Surname1 {
            get { return _surname1; }
            set { SetProperty(ref _surname1, value); }
        }
        public string Surname2 {
            get { return _surname2; }
            set { SetProperty(ref _surname2, value); }
        }
        public string Email {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
        public string Language {
            get { return _language; }
            set { SetProperty(ref _language, value); }
        }
        public string Nif {
            get { return _nif; }
            set { SetProperty(ref _nif, value); }
        }

        /// <summary>
        /// Picture reference kept separately from LocalPicture; both are independent strings and
        /// setting one does not touch the other.
        /// </summary>
        public string PictureGuid {
            get { return _pictureGuid; }
            set { SetProperty(ref _pictureGuid, value); }
        }

        public string LocalPicture {
            get { return _localPicture; }
            set { SetProperty(ref _localPicture, value); }
        }

        /// <summary>
        /// The five alert flags default to false until set, and each notifies on its own.
        /// </summary>
        public bool ManagementAlerts {
            get { return _managementAlerts; }
            set { SetProperty(ref _managementAlerts, value); }
        }

        public bool ExpirationAlerts {
            get { return _expirationAlerts; }
            set { SetProperty(ref _expirationAlerts, value); }
        }

        public bool ClaimsAlerts {
            get { return _claimsAlerts; }
            set { SetProperty(ref _claimsAlerts, value); }
        }

        public bool RecommendationsAlerts {
            get { return _recommendationsAlerts; }
            set { SetProperty(ref _recommendationsAlerts, value); }
        }

        public bool GenericAlerts {
            get { return _genericAlerts; }
            set { SetProperty(ref _genericAlerts, value); }
        }

        /// <summary>
        /// Computed on read and omits Surname2: Name "N" and Surname1 "S" give "N S"; a null
        /// Surname1 formats as empty, leaving "N " with a trailing space. It raises no change event
        /// when Name or Surname1 change.
        /// </summary>
        public string FullName {
            get { return string.Format(AppResources.Culture, "{0} {1}", Name, Surname1); }
        }
    }
}
