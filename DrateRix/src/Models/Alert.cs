/*
 * Models one alert as an observable object whose stored properties raise change notifications
 * through SetProperty. Id is marked as the SQLite primary key. ActionTypeText and SafeActionData
 * have no fields of their own and are recomputed from the stored action type and data on every
 * read.
 */
using System;
using XLabs.Data;
using SQLite;
using DrateRix.Enums;
using DrateRix.Resources;

namespace DrateRix.Models
{
    public class Alert : ObservableObject
    {
        private int _id;
        /// <summary>
        /// Marks Id as the key of the SQLite table that stores the alert.
        /// </summary>
        [PrimaryKey]
        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        private ActionType _actionType;
        public ActionType ActionType
        {
            get { return _actionType; }
            set { SetProperty(ref _actionType, value); }
        }

        private AlertType _alertType;
        public AlertType AlertType
        {
            get { return _alertType; }
            set { SetProperty(ref _alertType, value); }
        }

        public string ActionTypeText
        {
            get
            {
                // None and any value not listed here share the same resource text.
                switch (_actionType)
                {
                    case ActionType.AppLink:
                        return AppResources.ActionTypeAppLinkNotification;
                    case ActionType.WebLink:
                        return AppResources.ActionTypeWebLinkNotification;
                    case ActionType.PhoneLink:
                        return AppResources.ActionTypePhoneLinkNotification;
                    case ActionType.None:
                    default:
                        return AppResources.ActionTypeNoneNotification;

                }
            }
        }

        private string _actionData;
        public string ActionData
        {
            get { return _actionData; }
            set { SetProperty(ref _actionData, value); }
        }

        public string SafeActionData
        {
            get { return ConvertToSafeActionData(_actionType, _actionData); }
        }

        public static string ConvertToSafeActionData(ActionType actionType, string actionData)
        {
            if (string.IsNullOrEmpty(actionData))
                return actionData;

            if (actionType == ActionType.WebLink)
                return (!actionData.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? "http://" : "") + actionData;
            else if (actionType == ActionType.PhoneLink)
                return (!actionData.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) ? "tel:" : "") + actionData;

            return actionData;
        }

        private DateTime _date;
        public DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }


        /// <summary>
        /// AlertCollection counts alerts whose Read flag is false when it builds its unread-count
        /// string.
        /// </summary>
        private bool _read;
        public bool Read
        {
            get { return _read; }
            set { SetProperty(ref _read, value); }
        }
    }
}
