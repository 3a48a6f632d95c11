/*
 * Scales an image file in place so it fits inside a width-by-height box with its aspect ratio
 * kept, then rewrites the file as JPEG at the given quality.
 */
using Android.Graphics;
using AlsaNix.Services;
using System.IO;

namespace AlsaNix.Droid.PlatformImplementations
{
    public class AndroidImageService : IImageService
    {
        public bool ResizeImage(string filepath, float width, float height, int quality)
        {
            var bmp = BitmapFactory.DecodeFile(filepath);
            // Null for a missing file or one that is not an image.
            if (bmp == null)
            {
                return false;
            }

            // The larger ratio decides the scale, so both sides fit. Example: 4000x3000 into an
            // 800x800 box gives ratios 5 and 3.75, and dividing both sides by 5 yields 800x600. A
            // picture smaller than the box gets ratios below 1 and is enlarged.
            float ratioX = bmp.Width / width;
            float ratioY = bmp.Height / height;
            int nWidth, nHeight;

            if (ratioX > ratioY)
            {
                nWidth = (int)(bmp.Width / ratioX);
                nHeight = (int)(bmp.Height / ratioX);
            }
            else
            {
                nWidth = (int)(bmp.Width / ratioY);
                nHeight = (int)(bmp.Height / ratioY);
            }

            var resizedBitmap = Bitmap.CreateScaledBitmap(bmp, nWidth, nHeight, true);
            bmp.Recycle();

            var success = false;

            using (var stream = new FileStream(filepath, FileMode.Create))
            {
                success = resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                resizedBitmap.Recycle();
            }

            return success;
        }
    }
}
