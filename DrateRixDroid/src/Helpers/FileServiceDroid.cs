/*
 * Implements IFileService on Android by passing each call directly to System.IO file and path
 * methods.
 */
using DrateRix.Helpers;
using System.IO;

namespace DrateRix.Droid.Helpers
{
    public class FileServiceDroid : IFileService
    {
        public Stream OpenStream(string path)
        {
            return File.OpenRead(path);
        }
        public void CloseStream(Stream s)
        {
            s.Close();
        }
        public string GetTempFileName()
        {
            // Path.GetTempFileName creates an empty file on disk, so the caller must remove it,
            // for example through Delete.
            return Path.GetTempFileName();
        }
        public void Delete(string path)
        {
            File.Delete(path);
        }
    }
}
