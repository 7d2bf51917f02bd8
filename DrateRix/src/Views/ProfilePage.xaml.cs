/*
 * Shows and edits the user's profile through ProfileViewModel. OnAppearing fills the language
 * picker and loads the profile unless the view model is busy; OnSave saves the profile, refreshes
 * the app-wide profile and then leaves the page. Tapping the change-password label opens a web
 * view on the services site with the current culture and cookies. ResetPage clears the busy flag
 * and the image, so the next appearance reloads.
 */
using Plugin.Toasts;
using DrateRix.Helpers;
using DrateRix.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateRix.Views
{
	public partial class ProfilePage : ContentPage
	{
		public ProfilePage()
		{
			InitializeComponent();
			BindingContext = new ProfileViewModel();

			UserImage.Transformations = new List<FFImageLoading.Work.ITransformation> { new FFImageLoading.Transformations.CircleTransformation() { } };

			ChangePasswordLabel.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					// The placeholders are used out of order: the base services URL, then the
					// subdomain (ConstantsBroker.eClientSubFolderUrl when it is null), with the
					// culture name in the query string.
					var url =
						String.Format("{0}{2}/ChangePassword.mvc/ChangePassword/?ec_Culture={1}&IsApp=True",
							App.CurrentApp.Configuration.ServicesUrl,
							DrateRix.Resources.AppResources.Culture.Name,
							App.CurrentApp.Configuration.ServicesSubdomainEClient ?? ConstantsBroker.eClientSubFolderUrl);

					var cookies = new Data.Services().GetCookies();
					Navigation.PushAsync(new WebsiteView(url, DrateRix.Resources.AppResources.ChangePassword, cookies));

					// On Android the first web view is popped and a second one is pushed with
					// cookies read again; none of the pushes or the pop is awaited.
					if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
					{
						Navigation.PopAsync();

						cookies = new Data.Services().GetCookies();
						Navigation.PushAsync(new WebsiteView(url, DrateRix.Resources.AppResources.ChangePassword, cookies));
					}
				})
			});

			Version.Text = DependencyService.Get<IPlatformVersionInfo>().GetOSVersion();
		}

		ProfileViewModel ViewModel
		{
			get { return BindingContext as ProfileViewModel; }
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Google Analytics support
			GAService.TrackPage(GetType().Name);

			// The picker is cleared before it is filled, so repeated appearances do not add the
			// languages twice.
			if (!ViewModel.IsBusy)
			{
				LanguagePicker.Items.Clear();
				foreach (var language in ViewModel.Languages)
				{
					LanguagePicker.Items.Add(language);
				}

				ViewModel.LoadProfileCommand.Execute(null);
			}
		}

		async void OnSave(object sender, EventArgs e)
		{
			indicatorContainer.IsVisible = true;
			activityIndicator.IsVisible = true;
			activityIndicator.IsRunning = true;

			// The comparison is made before the save and the app profile update, so it reflects
			// the language the user picked against the one in use when Save was pressed.
			var languageWarning = ViewModel.Profile.Language != App.CurrentApp.Profile.Language;

			await ViewModel.SaveProfile();

			await App.CurrentApp.UpdateProfile(false);

			if (languageWarning)
			{
				await DisplayAlert(DrateRix.Resources.AppResources.LanguageChangeTitle, DrateRix.Resources.AppResources.LanguageChangeText,
					DrateRix.Resources.AppResources.OKButton);
			}

			indicatorContainer.IsVisible = false;
			activityIndicator.IsVisible = false;
			activityIndicator.IsRunning = false;

			// The page is popped before the notice, so the toast (Android and iOS) or the alert on
			// MainPage (other platforms) appears over the previous page.
			Navigation.PopAsync();

			var toastNotificator = Xamarin.Forms.DependencyService.Get<IToastNotificator>();
			if (Xamarin.Forms.Device.RuntimePlatform == "Android" || Xamarin.Forms.Device.RuntimePlatform == "iOS")
			{
				await toastNotificator.Notify(ToastNotificationType.Success,
				DrateRix.Resources.AppResources.SaveProfileTitle, DrateRix.Resources.AppResources.SaveProfileText, TimeSpan.FromSeconds(5));
			}
			else
			{
				await App.CurrentApp.MainPage.DisplayAlert(DrateRix.Resources.AppResources.SaveProfileTitle,
					DrateRix.Resources.AppResources.SaveProfileText, DrateRix.Resources.AppResources.OKButton);
			}
		}

		public void ResetPage()
		{
			ViewModel.IsBusy = false; 
			ViewModel.ImageSource = null;
		}
	}
}
