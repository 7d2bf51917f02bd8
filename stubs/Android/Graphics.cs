// Stand-in for Mono.Android's Bitmap and BitmapFactory, handing on to SkiaSharp (DESIGN.md §3).
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public sealed class CompressFormat : Java.Lang.Object
        {
            internal SKEncodedImageFormat Format;

            public static CompressFormat Jpeg { get; } = new CompressFormat { Format = SKEncodedImageFormat.Jpeg };
            public static CompressFormat Png { get; } = new CompressFormat { Format = SKEncodedImageFormat.Png };
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var data = Sk.Encode(format.Format, quality);
            if (data == null)
                return false;
            data.SaveTo(stream);
            return true;
        }

        public void Recycle() => Sk.Dispose();

        public override void Dispose() => Recycle();
    }

    public struct AndroidBitmapInfo
    {
        public uint Width, Height;
    }

    public static class AndroidBitmap
    {
        public static AndroidBitmapInfo GetBitmapInfo(this Bitmap bitmap) => new AndroidBitmapInfo { Width = (uint)bitmap.Sk.Width, Height = (uint)bitmap.Sk.Height };
    }

    public static class BitmapFactory
    {
        public sealed class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public bool InPurgeable { get; set; }
        }

        // Null when the file cannot be decoded, as on Android.
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            // opts is ignored: with InJustDecodeBounds set, Android decodes only the size and
            // returns null, but this stub decodes and returns the whole bitmap.
            var sk = SKBitmap.Decode(pathName);
            return sk == null ? null : new Bitmap(sk);
        }
    }
}
