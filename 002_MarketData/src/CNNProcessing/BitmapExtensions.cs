/*
 * Saves a bitmap as a JPEG at quality 100, either to a file path or to a stream. Both overloads
 * build a one-entry encoder parameter set holding the quality value. They pass it with the codec
 * that GetEncoder picks, which is the first entry in the codec list whose format GUID matches
 * JPEG, or null if none matches.
 */
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using System.Text;
using System;

namespace MarketData.CNNProcessing
{
    public static class BitmapExtensions
    {
        public static void SaveJPG100(this Bitmap bmp, string filename)
        {
            EncoderParameters eps = new EncoderParameters(1);
            eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            bmp.Save(filename, GetEncoder(ImageFormat.Jpeg), eps);
        }

        public static void SaveJPG100(this Bitmap bmp, Stream stream)
        {
            EncoderParameters eps = new EncoderParameters(1);
            eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            bmp.Save(stream, GetEncoder(ImageFormat.Jpeg), eps);
        }

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
