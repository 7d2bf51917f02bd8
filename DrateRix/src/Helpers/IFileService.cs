using System.IO;

namespace DrateRix.Helpers
{
    /// <summary>
    /// Access to file services provided by native apps
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Open a Stream from a resource path.
        /// </summary>
        Stream OpenStream(string path);

        /// <summary>
        /// Closes a stream created with OpenStream
        /// </summary>
        void CloseStream(Stream s);

        /// <summary>
        /// Gets a temporal file name
        /// </summary>
        string GetTempFileName();

        /// <summary>
        /// Deletes a file
        /// </summary>
        void Delete(string path);
    }
}
