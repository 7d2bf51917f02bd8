/*
 * Loads the signed-in user's profile and picture, lets the user take a new photo with the device
 * camera, and saves the profile back through Services. TakePicture puts the photo path in
 * ImagePath and shows it through ImageSource. SaveProfile then uploads that image when uploads are
 * allowed, posts the profile, and makes it the app's current profile. Loading and saving share
 * IsBusy, so neither starts while the other runs. Errors are shown as alert dialogs on the main
 * page rather than through a Message property.
 */
#region Usings
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using DrateRix.Data;
using DrateRix.Helpers;
using DrateRix.Models;
using DrateRix.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    public class ProfileViewModel : ViewModel
    {
        #region Attributes
        #endregion

        #region Properties
        /// <summary>
        /// Only ExecuteLoadProfileCommand assigns a new instance; SaveProfile changes fields on the
        /// existing one.
        /// </summary>
        private Profile _profile;
        public Profile Profile
        {
            get { return _profile; }
            private set { SetProperty(ref _profile, value); }
        }

        private ImageSource _imageSource;
        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set { SetProperty(ref _imageSource, value); }
        }

        /// <summary>
        /// Path of a photo taken but not yet uploaded. SaveProfile clears it only after a
        /// successful upload, so a failed or skipped upload leaves it set for the next save.
        /// </summary>
        private string _imagePath;
        public string ImagePath
        {
            get { return _imagePath; }
            set { SetProperty(ref _imagePath, value); }
        }

        /// <summary>
        /// A new list is built from the current resources on each read, always in the order
        /// English, Spanish, Catalan, Portuguese.
        /// </summary>
        public IEnumerable<string> Languages
        {
            get
            {
                var languages = new List<string> { AppResources.English, AppResources.Spanish, AppResources.Catalan, AppResources.Portuguese };
                return languages;
            }
        }
        #endregion

        #region Constructors
        #endregion

        #region Commands
        private Command _loaProfileCommand;
        public Command LoadProfileCommand
        {
            get
            {
                return _loaProfileCommand ?? (_loaProfileCommand = new Command(
                async () => await ExecuteLoadProfileCommand(),
                () => !IsBusy));
            }
        }

        public async Task ExecuteLoadProfileCommand()
        {
            // Returns early once a picture is shown, whether from an earlier load or from a photo
            // just taken, so a new photo is not overwritten by the stored one.
            if (IsBusy || ImageSource != null) return;
            IsBusy = true;
            LoadProfileCommand.ChangeCanExecute();
            try
            {
                Profile = await new Services().GetProfile();

                // A profile with no local picture falls back to the embedded user image resource.
                if (string.IsNullOrEmpty(Profile.LocalPicture))
                {
                    ImageSource = ImageSource.FromResource("DrateRix.Images.user.png");
                }
                else
                {
                    ImageSource = ImageSource.FromFile(Profile.LocalPicture);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                // A JSON read failure means the server session expired; the app is flagged to log
                // in again.
                App.CurrentApp.MustRelogin = true;
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.ServerSessionTimeout, AppResources.OKButton);
            }
            catch (Exception ex)
            {
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, string.Format(
                    AppResources.Culture,
                    AppResources.UnableToLoadData,
                    AppResources.ProfileEntity, ex.Message), AppResources.OKButton);
            }

            IsBusy = false;
            LoadProfileCommand.ChangeCanExecute();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Unlike the load, this method never calls ChangeCanExecute, so controls bound to
        /// LoadProfileCommand are not refreshed by a save.
        /// </summary>
        public async Task SaveProfile()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // An image is sent only when a new photo is waiting in ImagePath.
                if (!string.IsNullOrEmpty(ImagePath))
                {
                    // The upload runs when there is no configuration or when visible requests are
                    // active. Otherwise the uri is empty and no network call is made.
                    var uri = App.CurrentApp.Configuration == null || App.CurrentApp.Configuration.IsVisibleRequestsActive ? await new Services().PostImageAsync(ImagePath) : string.Empty;
                    // An empty uri has two causes. If the upload was skipped because of the
                    // configuration, the photo is kept only as a local picture. If the upload
                    // returned nothing, an error is shown instead.
                    if (string.IsNullOrEmpty(uri))
                    {
						if (App.CurrentApp.Configuration != null && !App.CurrentApp.Configuration.IsVisibleRequestsActive)
						{
							Profile.LocalPicture = ImagePath;
						}
						else
						{
							await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, string.Format(
									AppResources.Culture,
									AppResources.UnableToSendData,
									AppResources.ProfileEntity, AppResources.CouldNotUploadPhoto), AppResources.OKButton);
						}
                    }
                    else
                    {
                        Profile.PictureGuid = uri;
                        Profile.LocalPicture = ImagePath;
                        // Cleared so the next save does not upload the same photo again.
                        ImagePath = null;
                    }
                }

                // Posted even when the photo upload failed, so other profile edits are still
                // saved.
                await new Services().PostProfileAsync(Profile);
				// The app-wide profile is replaced only after the post succeeds.
				App.CurrentApp.Profile = Profile;

				// Hack for UWP
				if (Device.RuntimePlatform == "UWP" && !string.IsNullOrEmpty(Profile.Language))
				{
					// On UWP the saved language is also applied through the platform resource
					// manager service.
					DependencyService.Get<IResourceManagerService>().SetLanguage(Profile.Language);
				}
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                App.CurrentApp.MustRelogin = true;
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.ServerSessionTimeout, AppResources.OKButton);
            }
            catch (Exception ex)
            {
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, string.Format(
                    AppResources.Culture,
                    AppResources.UnableToSendData,
                    AppResources.ProfileEntity, ex.Message), AppResources.OKButton);
            }

            IsBusy = false;
        }
        #endregion

        #region Commands
        private Command _takePictureCommand;
        public Command TakePictureCommand
        {
            get
            {
                return _takePictureCommand ?? (_takePictureCommand = new Command(
                async () => await TakePicture(),
                () => true));
            }
        }

        /// <summary>
        /// Checks IsBusy but never sets it to true, so it only refuses to run while a load or save
        /// is in progress.
        /// </summary>
        private async Task TakePicture()
        {
            if (IsBusy) return;

            try
            {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // Both permissions are requested together if either one is missing; whether to
                // continue is decided by the camera checks below.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                // A device with no camera, or with no photo support, ends with an alert and no
                // picture change.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.NoCameraAvailable, AppResources.OKButton);
                    IsBusy = false;
                    return;
                }

                var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                // A null media file, as when no photo is taken, ends with an alert and leaves the
                // current picture in place.
                if (mediaFile == null)
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.NoPhotoReturned, AppResources.OKButton);
                    IsBusy = false;
                    return;
                }

                // The photo is shown right away but is only uploaded when SaveProfile runs.
                ImagePath = mediaFile.Path;
                ImageSource = ImageSource.FromFile(ImagePath);
            }
            catch (Exception ex)
            {
                // Any failure here, including the permission calls, is reported with the same
                // unable-to-send message as a failed save.
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, string.Format(
                AppResources.Culture,
                AppResources.UnableToSendData,
                AppResources.ProfileEntity, ex.Message), AppResources.OKButton);
            }

            IsBusy = false;
        }
        #endregion
    }
}
