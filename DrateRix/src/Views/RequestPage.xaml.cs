/*
 * Shows one request by binding a new RequestViewModel over it, and reports each appearance to
 * GAService under the page's type name.
 */
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.ViewModels;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class RequestPage : ContentPage
    {
        public RequestPage(Request request)
        {
            InitializeComponent();
            BindingContext = new RequestViewModel(request);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(GetType().Name);
        }
    }
}
