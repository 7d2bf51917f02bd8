/*
 * Holds one request for a detail view, along with an OnlyPending flag. Its title is fixed on UWP
 * and is the request's own title elsewhere.
 */
#region Usings
using DrateRix.Models;
using DrateRix.Resources;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    public class RequestViewModel : ViewModel
    {
        #region Properties
        public Request Request { get; set; }
        public bool OnlyPending { get; set; }

        /// <summary>
        /// Request must be non-null on platforms other than UWP.
        /// </summary>
        public string Title
        { get { return Device.RuntimePlatform == "UWP" ? AppResources.Request : Request.Title; } }
        #endregion

        #region Constructors
        public RequestViewModel(Request request, bool onlyPending = false)
        {
            Request = request;
            OnlyPending = onlyPending;
        }
        #endregion
    }
}
