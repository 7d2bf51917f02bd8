/*
 * Wraps one receipt for a detail view. It supplies a platform-dependent title and builds a pending
 * request that points back to the receipt. The receipt is set once in the constructor and cannot
 * be replaced from outside.
 */
#region Usings
using DrateRix.Enums;
using DrateRix.Models;
using DrateRix.Resources;
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    public class ReceiptViewModel : ViewModel
    {
        #region Attributes
        private Receipt _receipt;
        #endregion

        #region Properties
        public Receipt Receipt
        {
            get { return _receipt; }
            private set { SetProperty(ref _receipt, value); }
        }

        /// <summary>
        /// UWP shows a fixed title. Other platforms format the receipt number into ReceiptTitle, so
        /// Receipt must be non-null there.
        /// </summary>
        public string Title
        { get { return Device.RuntimePlatform == "UWP" ? AppResources.Receipt : string.Format(AppResources.Culture, AppResources.ReceiptTitle, Receipt.ReceiptNumber); } }
        #endregion

        #region Constructors
        public ReceiptViewModel(Receipt receipt)
        {
            Receipt = receipt;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a fresh pending request of type Receipt that links to the receipt by Id, shows
        /// its number as the reference and is stamped with the local current time.
        /// </summary>
        public Request GetNewRequestFromReceipt()
        {
            return new Request
            {
                Type = RequestType.Receipt,
                Status = RequestStatus.Pending,
                ObjectId = Receipt.Id,
                Reference = Receipt.ReceiptNumber,
                Date = DateTime.Now,
            };
        }
        #endregion
    }
}
