namespace DrateRix.Helpers
{
    /// <summary>
    /// Image library access
    /// </summary>
    public interface IImageService
    {
        /// <summary>
        /// Resize an image setting a maximum width and height
        /// </summary>
        bool ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight);
    }
}
