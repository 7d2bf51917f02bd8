/*
 * Backs the screen for building a new claim. It holds the claim being filled in, four separate
 * lists of photo file paths, and commands that either take a photo or open one photo full-screen.
 * Each take-picture command passes a fixed list number (1 damages, 2 environment, 3 report, 4
 * other) to one shared capture routine, which appends the captured file path to the matching list.
 * SaveClaim writes the claim and then all four lists to the local database and returns the new
 * local id. SendClaim passes that id to the remote service, so a successful SaveClaim must come
 * first. CurrentPage must be set before any show-image command runs, because those commands
 * navigate from it.
 */
namespace DrateRix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Data;
    using Helpers;
    using Models;
    using Newtonsoft.Json;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Resources;
    using Views;
    using XLabs.Forms.Mvvm;
    using Xamarin.Forms;

    public class NewClaimViewModel : ViewModel
    {
        private Command _damagesTakePictureCommand;
        private Command _environmentTakePictureCommand;
        private Command _reportTakePictureCommand;
        private Command _otherTakePictureCommand;

        /// <summary>
        /// Page the show-image commands push from; it is null until a caller assigns it, and those
        /// commands dereference it.
        /// </summary>
        public Xamarin.Forms.Page CurrentPage;

        private Command<string> _damagesShowImageCommand;
        private Command<string> _environmentShowImageCommand;
        private Command<string> _reportShowImageCommand;
        private Command<string> _otherShowImageCommand;

        public NewClaimViewModel(NewClaim newClaim)
        {
            NewClaim = newClaim;
            // Every list starts empty, so each NonEmptyImages flag reads false until a photo is
            // added to its list.
            ImageFilesDamages = new ObservableCollection<string>();
            ImageFilesEnvironment = new ObservableCollection<string>();
            ImageFilesReport = new ObservableCollection<string>();
            ImageFilesOther = new ObservableCollection<string>();
        }

        public NewClaim NewClaim { get; set; }
        public ObservableCollection<string> ImageFilesDamages { get; private set; }
        public ObservableCollection<string> ImageFilesEnvironment { get; private set; }
        public ObservableCollection<string> ImageFilesReport { get; private set; }
        public ObservableCollection<string> ImageFilesOther { get; private set; }

        /// <summary>
        /// Computed from the list count on each read; no code in this class raises a change notice
        /// for it when a photo is added, so bindings see a new value only when they read it again.
        /// </summary>
        public bool NonEmptyImagesDamages
        {
            get { return ImageFilesDamages.Count != 0; }
        }

        public bool NonEmptyImagesEnvironment
        {
            get { return ImageFilesEnvironment.Count != 0; }
        }

        public bool NonEmptyImagesReport
        {
            get { return ImageFilesReport.Count != 0; }
        }

        public bool NonEmptyImagesOther
        {
            get { return ImageFilesOther.Count != 0; }
        }

        public async Task<IEnumerable<PolicyRisk>> GetPolicyRisks()
        {
            // Looks up the risks of the policy attached to the claim; NewClaim and its Policy must
            // be non-null, or this throws before any service call.
            return await new Services().GetPolicyRisksAsync(NewClaim.Policy.Id);
        }

        public async Task<int> SaveClaim()
        {
            // -1 doubles as the failure value; the caller gets it if either database step throws.
            var id = -1;
            try
            {
                var db = new DrateRixDatabase();
                id = await db.SaveNewClaimAsync(NewClaim);
                // Images are saved against the id returned for the claim, so this step must follow
                // the claim save; if this step throws after the claim row was written, the catch
                // still turns the result into -1.
                await db.SaveNewClaimImagesAsync(id, ImageFilesDamages, ImageFilesEnvironment, ImageFilesReport, ImageFilesOther);
            }
            catch
            {
                // Any exception is swallowed here; callers learn of a failure only from the -1.
                id = -1;
            }
            return id;
        }

        public async Task<bool> SendClaim(int id)
        {
            // A call made while another is running returns false without sending, the same value a
            // failed send gives.
            if (IsBusy)
            {
                return false;
            }

            IsBusy = true;

            try
            {
                await new Services().SendNewClaimAsync(id);
            }
            catch (JsonReaderException)
            {
                // A reply that isn't valid JSON is taken as an expired server session, so the app
                // is flagged to log in again.
                App.CurrentApp.MustRelogin = true;
                IsBusy = false;
                return false;
            }
            catch
            {
                // Every other failure just returns false; IsBusy is reset on each path so later
                // sends are not blocked.
                IsBusy = false;
                return false;
            }

            IsBusy = false;

            return true;
        }

        public Command DamagesTakePictureCommand
        {
            // Created once on first read and cached; list number 1 routes the photo into
            // ImageFilesDamages, and the can-execute predicate always returns true.
            get { return _damagesTakePictureCommand ?? (_damagesTakePictureCommand = new Command(async () => await TakePicture(1), () => { return true; })); }
        }

        public Command EnvironmentTakePictureCommand
        {
            get { return _environmentTakePictureCommand ?? (_environmentTakePictureCommand = new Command(async () => await TakePicture(2), () => { return true; })); }
        }

        public Command ReportTakePictureCommand
        {
            get { return _reportTakePictureCommand ?? (_reportTakePictureCommand = new Command(async () => await TakePicture(3), () => { return true; })); }
        }

        public Command OtherTakePictureCommand
        {
            get { return _otherTakePictureCommand ?? (_otherTakePictureCommand = new Command(async () => await TakePicture(4), () => { return true; })); }
        }

        /// <summary>
        /// Captures one photo and appends its file path to the list chosen by whichList; a value
        /// outside 1 to 4 still takes the photo but stores its path in no list.
        /// </summary>
        private async Task TakePicture(int whichList)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IMemoryUsageService memoryUsage;

                // The free-memory check runs only on the WPF platform and only when a memory
                // service is registered; elsewhere capture goes straight to the camera check.
                if (Xamarin.Forms.Device.RuntimePlatform == "WPF")
                {
                    memoryUsage = Xamarin.Forms.DependencyService.Get<IMemoryUsageService>();

                    if (memoryUsage != null)
                    {
                        // Below the configured free-memory threshold the user is told no more
                        // photos are allowed and nothing is captured.
                        if (memoryUsage.MemoryAvailable() < Constants.TakePhotoRequiredAvailableMemory)
                        {
                            await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.NoMorePhotosAllowed, AppResources.OKButton);
                            IsBusy = false;
                            return;
                        }
                    }
                }

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.NoCameraAvailable, AppResources.OKButton);
                    IsBusy = false;
                    return;
                }

                // Default capture options are used; a null result means no photo came back, as
                // when the user cancels the camera.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                if (file == null)
                {
                    await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, AppResources.NoPhotoReturned, AppResources.OKButton);
                    IsBusy = false;
                    return;
                }

                if (whichList == 1)
                {
                    ImageFilesDamages.Add(file.Path);
                }
                else if (whichList == 2)
                {
                    ImageFilesEnvironment.Add(file.Path);
                }
                else if (whichList == 3)
                {
                    ImageFilesReport.Add(file.Path);
                }
                else if (whichList == 4)
                {
                    ImageFilesOther.Add(file.Path);
                }

                // Only the path string is kept, so the MediaFile object is released once the path
                // is stored.
                file.Dispose();
            }
            catch (Exception error)
            {
                // Any failure in the steps above, including the camera call itself, is shown to
                // the user with its message.
                await App.CurrentApp.MainPage.DisplayAlert(AppResources.ErrorTitle, string.Format(AppResources.GenericErrorMessage, error.Message), AppResources.OKButton);
                return;
            }

            IsBusy = false;
        }

        public Command<string> DamagesShowImageCommand
        {
            // Opens ImagePage on the tapped path, passing this view model and the damages list
            // itself rather than a copy; CurrentPage must already be set.
            get { return _damagesShowImageCommand ?? (_damagesShowImageCommand = new Command<string>((image) => CurrentPage.Navigation.PushAsync(new ImagePage(this, image, ImageFilesDamages)), (image) => true)); }
        }

        public Command<string> EnvironmentShowImageCommand
        {
            // Same as the damages command, but for the environment list.
            get { return _environmentShowImageCommand ?? (_environmentShowImageCommand = new Command<string>((image) => CurrentPage.Navigation.PushAsync(new ImagePage(this, image, ImageFilesEnvironment)), (image) => true)); }
        }

        public Command<string> ReportShowImageCommand
        {
            get { return _reportShowImageCommand ?? (_reportShowImageCommand = new Command<string>((image) => CurrentPage.Navigation.PushAsync(new ImagePage(this, image, ImageFilesReport)), (image) => true)); }
        }

        public Command<string> OtherShowImageCommand
        {
            get { return _otherShowImageCommand ?? (_otherShowImageCommand = new Command<string>((image) => CurrentPage.Navigation.PushAsync(new ImagePage(this, image, ImageFilesOther)), (image) => true)); }
        }
    }
}
