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
        public string Directory { get; set; }
        public string Name { get; set; }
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

        // Copies the picture into $HOME/<Directory>/<Name> (IMG_<time> when unnamed); no picture means cancelled.
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = PhoneState.NextPhoto;
            PhoneState.NextPhoto = null;
            if (source == null)
                return Task.FromResult<MediaFile>(null);

            var folder = Path.Combine(PhoneState.Home, options.Directory ?? "");
            Directory.CreateDirectory(folder);
            var name = options.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(source);
            var path = Path.Combine(folder, name);
            for (int i = 1; options.Name == null && File.Exists(path); i++)
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            File.Copy(source, path, true);
            return Task.FromResult(new MediaFile(path));
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}
