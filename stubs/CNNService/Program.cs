// Stand-in for the CNN prediction service (the model server CNNClient calls at http://<host>:5000).
// GET /ping answers 200; POST /predict/{model} takes a JPG and answers "{model} [[score]] --> [[class]]",
// where score is the image's mean brightness (0..1) and class is 1 when score >= 0.5;
// POST /processimage takes a JPG and answers with its negative as a JPG. Start: CNNService.exe [port] (default 5000).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CNNService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5000;
            Start(port);
            Console.WriteLine("CNN service stand-in listening on http://localhost:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Answer(listener.GetContext()); }
                    catch (Exception ex) { Console.WriteLine(ex.Message); }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            byte[] reply = null;
            try
            {
                if ("ping" == path[0])
                {
                    reply = Encoding.UTF8.GetBytes("pong");
                }
                else if ("predict" == path[0] && 2 == path.Length)
                {
                    double score = Brightness(ReadImage(context.Request));
                    reply = Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0} [[{1:0.00000000}]] --> [[{2}]]", path[1], score, score >= 0.5 ? 1 : 0));
                }
                else if ("processimage" == path[0])
                {
                    Bitmap bitmap = ReadImage(context.Request);
                    for (int x = 0; x < bitmap.Width; x++)
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            Color color = bitmap.GetPixel(x, y);
                            bitmap.SetPixel(x, y, Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B));
                        }
                    MemoryStream stream = new MemoryStream();
                    bitmap.Save(stream, ImageFormat.Jpeg);
                    reply = stream.ToArray();
                    context.Response.ContentType = "image/jpeg";
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 400;
                reply = Encoding.UTF8.GetBytes(ex.Message);
            }
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode);
            if (null != reply)
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        private static Bitmap ReadImage(HttpListenerRequest request)
        {
            MemoryStream stream = new MemoryStream();
            request.InputStream.CopyTo(stream);
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }

        private static double Brightness(Bitmap bitmap)
        {
            double sum = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color color = bitmap.GetPixel(x, y);
                    sum += (color.R + color.G + color.B) / 765.0;
                }
            return sum / (bitmap.Width * bitmap.Height);
        }
    }
}
