// Stand-in for Plugin.Media (Xam.Plugin.Media): the phone's camera hands over PhoneState.NextPhoto.
using System;
using System.IO;
using System.Threading.Tasks;
using DrateRix.Stubs;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public class MediaImplementation
    {
        public bool IsCameraAvailable
        {
            get { return true; }
        }

        public bool IsTakePhotoSupported
        {
            get { return true; }
        }

        // Copies the picture into $HOME as IMG_<time>[_n]; no picture means cancelled.
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            // No camera screen opens and the options are ignored here, while Plugin.Media lets the
            // user take the photo and uses the options to decide where and how it is saved.
            var source = PhoneState.NextPhoto;
            PhoneState.NextPhoto = null;
            if (source == null)
                return Task.FromResult<MediaFile>(null);

            var name = Path.Combine(PhoneState.Home, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            var path = name + Path.GetExtension(source);
            for (int i = 1; File.Exists(path); i++)
                path = name + "_" + i + Path.GetExtension(source);
            File.Copy(source, path);
            return Task.FromResult(new MediaFile(path));
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}
