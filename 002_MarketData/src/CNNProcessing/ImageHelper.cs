/*
 * Keeps one bitmap per instance and edits it in place, so LoadImage or the copy constructor must
 * set it before any other instance method runs, since the default constructor leaves it null.
 * Resize and Blur build a new bitmap and replace the field, while the rotations and ToGrayScale
 * change the existing one. Save and ToStream write the current bitmap through SaveJPG100, and the
 * static NativePath is also used by DataProcessor for its output folder.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace MarketData.CNNProcessing
{
    /// <summary>
    /// Holds one bitmap and changes it in place: load, resize, quarter turns, blur, grayscale, save as JPG.
    /// </summary>
    public class ImageHelper
    {
        private Bitmap bitmap;

        public ImageHelper()
        {
        }

        public ImageHelper(ImageHelper imageHelper)
        {
            // Copies the pixels, so edits on the new helper leave the source helper's bitmap
            // untouched.
            this.bitmap = new Bitmap(imageHelper.bitmap);
        }

        public void LoadImage(string pathFileName)
        {
            using (Stream stream = File.OpenRead(NativePath(pathFileName)))
            {
                LoadImage(stream);
            }
        }

        public void LoadImage(Stream stream)
        {
            using (Image image = Image.FromStream(stream))
            {
                // Copying into a new Bitmap lets the Image be disposed, so the bitmap no longer
                // needs the source stream, which the file overload closes right after this call.
                bitmap = new Bitmap(image);
            }
        }

        public void Resize(int width, int height)
        {
            Bitmap resized = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, 0, 0, width, height);
            }
            bitmap = resized;
        }

        public void RotateLeft()
        {
            bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
        }

        public void RotateRight()
        {
            bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
        }

        /// <summary>
        /// Box blur: each pixel becomes the mean of the square of the given radius around it.
        /// </summary>
        public void Blur(int radius)
        {
            // Reads only from the old bitmap and writes into a new one, so already blurred pixels
            // never feed their neighbours. The window is clipped at the edges: with radius 1 a
            // corner averages 4 pixels and an inner pixel 9, and radius 0 copies the image. Alpha
            // is not summed, so the result is opaque.
            Bitmap blurred = new Bitmap(bitmap.Width, bitmap.Height);
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    int red = 0, green = 0, blue = 0, count = 0;
                    for (int dx = Math.Max(0, x - radius); dx <= Math.Min(bitmap.Width - 1, x + radius); dx++)
                    {
                        for (int dy = Math.Max(0, y - radius); dy <= Math.Min(bitmap.Height - 1, y + radius); dy++)
                        {
                            Color color = bitmap.GetPixel(dx, dy);
                            red += color.R;
                            green += color.G;
                            blue += color.B;
                            count++;
                        }
                    }
                    blurred.SetPixel(x, y, Color.FromArgb(red / count, green / count, blue / count));
                }
            }
            bitmap = blurred;
        }

        public void ToGrayScale()
        {
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color color = bitmap.GetPixel(x, y);
                    // The weights sum to 1, so gray stays within 0 to 255; pure red (255,0,0)
                    // gives 76.
                    int gray = (int)(color.R * .299 + color.G * .587 + color.B * .114);
                    bitmap.SetPixel(x, y, Color.FromArgb(gray, gray, gray));
                }
            }
        }

        public void Save(string pathFileName)
        {
            using (Stream stream = new FileStream(NativePath(pathFileName), FileMode.Create))
            {
                bitmap.SaveJPG100(stream);
            }
        }

        /// <summary>
        /// Windows folder paths (C:\X\Y) become C:/X/Y below the working folder under Mono, where
        /// MONO_IOMAP does not map backslashes for every file call.
        /// </summary>
        public static string NativePath(string pathFileName)
        {
            // Where the separator is already '\\', the path comes back unchanged.
            return pathFileName.Replace('\\', Path.DirectorySeparatorChar);
        }

        public Stream ToStream()
        {
            MemoryStream stream = new MemoryStream();
            bitmap.SaveJPG100(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
