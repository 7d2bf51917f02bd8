/*
 * Describes an insurance claim as an observable record mapped by SQLite attributes, with each
 * setter going through SetProperty so bound views hear of changes. Assigning a Policy or
 * PolicyRisk object copies selected values into flat string and date properties, while the objects
 * themselves are marked Ignore, so only the copied values are stored with the row. Photos attach
 * to a claim through NewClaimImage rows whose NewClaimId holds the claim's Id.
 */
using Newtonsoft.Json;
using DrateRix.Enums;
using DrateRix.Resources;
using System;
using XLabs.Data;
using XLabs.Ioc;

namespace DrateRix.Models
{
    public class NewClaim : ObservableObject {

        #region Fields
        private int _id;
        private Policy _policy;
        private string _policyId;
        private string _policyNumber;
        private string _policyCompany;
        private DateTime? _policyExpiration;
        private PolicyRisk _policyRisk;
        private string _riskType;
        private string _riskName;
        private string _riskDescription;
        /// <summary>
        /// Non-nullable, so an unset claim date is DateTime.MinValue rather than null, unlike the
        /// nullable policy expiration.
        /// </summary>
        private DateTime _date;
        private string _description;
        private bool _geoLocate;
        private double _latitude;
        private double _longitude;
        private string _address;
        private string _city;
        private string _zipCode;
        private string _country;
        private bool _driverIsPolicyHolder;
        private string _driverName;
        private string _driverID;
        private string _drivingLicense;
        private string _oppositeName;
        private string _oppositeCompany;
        private string _oppositePolicy;
        private string _oppositeLicensePlate;
        private string _oppositeCar;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Row key of the claim table; NewClaimImage.NewClaimId refers back to this value.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        /// <summary>
        /// Not stored, so a claim read back from the database has a null Policy while PolicyId,
        /// PolicyNumber, PolicyCompany and PolicyExpiration still hold the copied values.
        /// </summary>
        [SQLite.Ignore]
        public Policy Policy {
            get { return _policy; }
            set {
                SetProperty(ref _policy, value);
                // A null policy leaves the copied fields as they were, so clearing Policy keeps
                // the previous policy's id, number, company and expiration.
                if (value != null) {
                    // Writes the backing fields directly and passes each property name, so the
                    // flat properties raise their own change events without going through their
                    // setters.
                    SetProperty(ref _policyId, value.Id, nameof(PolicyId));
                    SetProperty(ref _policyNumber, value.PolicyNumber, nameof(PolicyNumber));
                    SetProperty(ref _policyCompany, value.Company, nameof(PolicyCompany));
                    SetProperty(ref _policyExpiration, value.Expiration, nameof(PolicyExpiration));
                }
            }
        }
        public string PolicyId {
            get { return _policyId; }
            set { SetProperty(ref _policyId, value); }
        }
        public string PolicyNumber {
            get { return _policyNumber; }
            set { SetProperty(ref _policyNumber, value); }
        }
        public string PolicyCompany {
            get { return _policyCompany; }
            set { SetProperty(ref _policyCompany, value); }
        }

        public DateTime? PolicyExpiration {
            get { return _policyExpiration; }
            set { SetProperty(ref _policyExpiration, value); }
        }

        /// <summary>
        /// Not stored; only RiskType, RiskName and RiskDescription persist, and a null PolicyRisk
        /// leaves them unchanged.
        /// </summary>
        [SQLite.Ignore]
        public PolicyRisk PolicyRisk {
            get { return _policyRisk; }
            set {
                SetProperty(ref _policyRisk, value);
                if (value != null) {
                    SetProperty(ref _riskType, value.Type, nameof(RiskType));
                    // Risk feeds RiskName and RawDescription, not Description, feeds
                    // RiskDescription.
                    SetProperty(ref _riskName, value.Risk, nameof(RiskName));
                    SetProperty(ref _riskDescription, value.RawDescription, nameof(RiskDescription));
                }
            }
        }
        public string RiskType {
            get { return _riskType; }
            set { SetProperty(ref _riskType, value); }
        }
        public string RiskName {
            get { return _riskName; }
            set { SetProperty(ref _riskName, value); }
        }
        public string RiskDescription {
            get { return _riskDescription; }
            set { SetProperty(ref _riskDescription, value); }
        }

        public DateTime Date {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }
        public string Description {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public bool GeoLocate {
            get { return _geoLocate; }
            set { SetProperty(ref _geoLocate, value); }
        }

        /// <summary>
        /// Read-only and computed, so it raises no change event when Latitude or Longitude change.
        /// It rounds to four decimals and always labels N and E whatever the sign: 40.41678 and
        /// -3.70379 give "40.4168 N -3.7038 E", with the decimal mark taken from
        /// AppResources.Culture.
        /// </summary>
        public string Coordinates {
            get { return string.Format(AppResources.Culture, "{0:0.0000} N {1:0.0000} E", Latitude, Longitude); }
        }

        public double Latitude {
            get { return _latitude; }
            set { SetProperty(ref _latitude, value); }
        }
        public double Longitude {
            get { return _longitude; }
            set { SetProperty(ref _longitude, value); }
        }

        public string Address {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }
        public string City {
            get { return _city; }
            set { SetProperty(ref _city, value); }
        }
        public string ZipCode {
            get { return _zipCode; }
            set { SetProperty(ref _zipCode, value); }
        }
        public string Country {
            get { return _country; }
            set { SetProperty(ref _country, value); }
        }

        public bool DriverIsPolicyHolder {
            get { return _driverIsPolicyHolder; }
            set { SetProperty(ref _driverIsPolicyHolder, value); }
        }
        public string DriverName {
            get { return _driverName; }
            set { SetProperty(ref _driverName, value); }
        }
        public string DriverID {
            get { return _driverID; }
            set { SetProperty(ref _driverID, value); }
        }
        public string DrivingLicense {
            get { return _drivingLicense; }
            set { SetProperty(ref _drivingLicense, value); }
        }

        public string OppositeName {
            get { return _oppositeName; }
            set { SetProperty(ref _oppositeName, value); }
        }
        public string OppositeCompany {
            get { return _oppositeCompany; }
            set { SetProperty(ref _oppositeCompany, value); }
        }
        public string OppositePolicy {
            get { return _oppositePolicy; }
            set { SetProperty(ref _oppositePolicy, value); }
        }
        public string OppositeLicensePlate {
            get { return _oppositeLicensePlate; }
            set { SetProperty(ref _oppositeLicensePlate, value); }
        }
        public string OppositeCar {
            get { return _oppositeCar; }
            set { SetProperty(ref _oppositeCar, value); }
        }
        #endregion Properties

    }


    /// <summary>
    /// One image of a claim, tied to it by NewClaimId and classified by NewClaimImageType; its
    /// auto-properties raise no change events despite the ObservableObject base.
    /// </summary>
    public class NewClaimImage: ObservableObject
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public int NewClaimId { get; set; }
        public NewClaimImageType Type { get; set; }
        public string Filename { get; set; }
        public string Guid { get; set; }
    }
}
