/*
 * Shows one picked image and lets the user delete it. Delete removes its path from the collection
 * passed in by the caller, then pops the page.
 */
using DrateRix.ViewModels;
using DrateRix.Helpers;
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class ImagePage : ContentPage
    {
        string _image;
        ObservableCollection<string> _imagesList;

        public ImagePage(NewClaimViewModel viewModel, string image, IEnumerable itemsSource)
        {
            InitializeComponent();

            _image = image;
            // The cast throws unless itemsSource is an ObservableCollection of strings; the page
            // keeps that same collection instance.
            _imagesList = (ObservableCollection<string>)itemsSource;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The image is loaded from a file path each time the page appears.
            CachedImage.Source = new FileImageSource
            {
                File = _image
            };

            GAService.TrackPage(this.GetType().Name);
        }

        async void OnCancel(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnDelete(object sender, System.EventArgs e)
        {
            // Removing from the caller's own collection makes the deletion show up in that
            // caller's list.
            _imagesList.Remove(_image);

            await Navigation.PopAsync();
        }
    }
}
