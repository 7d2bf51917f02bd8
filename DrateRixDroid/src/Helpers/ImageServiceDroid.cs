/*
 * Scales an image file down to fit within a maximum width and height and creates the target folder
 * when needed. Images already near or under the limits are copied unchanged. Other images are
 * re-encoded as PNG or JPEG, chosen by the target name. Any failure is reported as false instead
 * of being thrown.
 */
using Android.Graphics;
using DrateRix.Helpers;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace DrateRix.Droid.Helpers
{
    class ImageServiceDroid : IImageService
    {
        public bool ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight)
        {
            try
            {
                if (File.Exists(sourceFile))
                {
                    // The whole bitmap is decoded, not just its bounds, because it is scaled
                    // afterwards.
                    var options = new BitmapFactory.Options
                    {
                        InJustDecodeBounds = false,
                        InPurgeable = true
                    };

                    using (Bitmap bitmap = BitmapFactory.DecodeFile(sourceFile, options))
                    {
                        // When the file cannot be decoded, nothing is written, yet the method
                        // still returns true.
                        if (bitmap != null)
                        {
                            Size size = new Size(bitmap.GetBitmapInfo().Width, bitmap.GetBitmapInfo().Height);
                            // The smaller scale factor keeps both sides within the limits and
                            // preserves the aspect ratio. For example, 4000x3000 with limits
                            // 1024x1024 gives min(0.256, 0.341) = 0.256, which produces 1024x768.
                            var ratio = Math.Min(maxWidth / size.Width, maxHeight / size.Height);

                            String newFolder = Path.GetDirectoryName(targetFile);
                            if (!Directory.Exists(newFolder))
                            {
                                Directory.CreateDirectory(newFolder);
                            }

                            // Ratios above 0.90 cover smaller images, which are never upscaled,
                            // and images up to about 11% over the limits (1/0.9), which are copied
                            // at full size. File.Copy throws if targetFile exists, and the catch
                            // turns that into false.
                            if (ratio > 0.90)
                            {
                                // File is smaller than the required size
                                // Only copy the file
                                File.Copy(sourceFile, targetFile);
                            }
                            else
                            {                                
                                // The cast to int truncates, so a side can come out one pixel
                                // below the exact product.
                                var newWidth = (int)(ratio * size.Width);
                                var newHeight = (int)(ratio * size.Height);

                                using (Bitmap scaled = Bitmap.CreateScaledBitmap(bitmap, newWidth, newHeight, true))
                                {
                                    using (Stream outFile = File.Create(targetFile))
                                    {
                                        // Only a name ending in png, in any case, gets lossless
                                        // PNG; every other name is written as JPEG at quality 95.
                                        if (targetFile.ToLower().EndsWith("png"))
                                        {
                                            scaled.Compress(Bitmap.CompressFormat.Png, 100, outFile);
                                        }
                                        else
                                        {
                                            scaled.Compress(Bitmap.CompressFormat.Jpeg, 95, outFile);
                                        }
                                    }
                                    scaled.Recycle();
                                }
                            }

                            bitmap.Recycle();
                        }
                    }

                    return true;
                }
                return false;                
            }
            catch
            {
                // The bare catch turns every exception, including I/O errors, into false.
                return false;
            }
            
        }

    }
}
