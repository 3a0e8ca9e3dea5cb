/*
 * Integration tests of the CNN image pipeline: generating and turning images, drawing charts from
 * stored prices, and calling a model service for predictions. A static field starts the CNNService
 * program on the port of the cnn_host setting and keeps that URL for the tests that build clients.
 * The jobs under test use fixed backslash folders, and each test recreates them empty through
 * NewFolder before running. Chart tests first store a synthetic series for ZZCNN in the market
 * database through TestDb and PricingDA, so they need that database. The TestPredictAPI test
 * stores prices for its own symbols and deletes them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using CNNImageProcessor;
using MarketData.CNNProcessing;
using MarketData.DataAccess;
using MarketData.Generator.CMMomentum;
using MarketData.MarketDataModel;
using MarketData.Utils;
using Xunit;

namespace MarketData.Tests
{
    public class CNNTests
    {
        // The prediction stand-in listens for the whole run on the port of the cnn_host setting.
        private static readonly string ServiceUrl = StartService();

        /// <summary>
        /// Only the port of cnn_host is used, and the service binds to localhost. Requests
        /// therefore reach it only when the setting names localhost. A missing setting makes new
        /// Uri throw, which fails the type initialization of the whole class.
        /// </summary>
        private static string StartService()
        {
            string url = ConfigurationManager.AppSettings["cnn_host"];
            CNNService.Program.Start(new Uri(url).Port);
            return url;
        }

        // Backslash folders are made as nested folders, where MONO_IOMAP resolves the jobs' fixed paths.
        private static string NewFolder(string path)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            // Deleting first makes every run start from an empty folder, so the file counts
            // asserted later see only this run's output.
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return path;
        }

        // Left half black, right half of the given color.
        private static Bitmap Draw(int width, int height, Color right)
        {
            // Clearing with the given color and then painting the left half black leaves exactly
            // two halves. The black half spans width / 2 pixels, so a width of 41 gives 20 black
            // and 21 colored columns.
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(right);
                graphics.FillRectangle(Brushes.Black, 0, 0, width / 2, height);
            }
            return bitmap;
        }

        private static void SaveJpg(string path, Color right)
        {
            // A 200 by 100 image: black for x below 100, the given color from x = 100 on.
            using (Bitmap bitmap = Draw(200, 100, right))
            using (Stream stream = File.Create(path)) bitmap.SaveJPG100(stream);
        }

        private static Bitmap Read(string path)
        {
            // Backslash paths, as the jobs write them, are mapped to the platform separator before
            // the file is opened.
            using (Stream stream = File.OpenRead(path.Replace('\\', Path.DirectorySeparatorChar))) return new Bitmap(stream);
        }

        /// <summary>
        /// Mean HSL brightness over all pixels: 0 for all black, 1 for all white, about 0.5 for a
        /// half black, half white image.
        /// </summary>
        private static double Brightness(Bitmap bitmap)
        {
            double sum = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++) sum += bitmap.GetPixel(x, y).GetBrightness();
            return sum / (bitmap.Width * bitmap.Height);
        }

        // 300 business days of a wavy rising close up to 2024-05-31, for the chart jobs.
        private static void StorePrices()
        {
            // Removing earlier rows of the test symbol first lets repeated runs insert the same
            // series.
            TestDb.Market("delete from prices where symbol=@p0", "ZZCNN");
            Prices prices = new Prices();
            DateTime date = new DateTime(2023, 3, 1);
            // i counts weekdays only and is advanced inside the close formula. The first weekday
            // closes at 100, and each later weekday adds 0.1 of trend plus a sine with amplitude
            // 10 and a period of about 94 weekdays (2π × 15). High and Low sit 1 above and below
            // the close.
            for (int i = 0; date <= new DateTime(2024, 5, 31); date = date.AddDays(1))
            {
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) continue;
                double close = 100 + 10 * Math.Sin(i / 15.0) + 0.1 * i++;
                prices.Add(new Price { Symbol = "ZZCNN", Date = date, Open = close, High = close + 1, Low = close - 1, Close = close, AdjClose = close, Volume = 1000 });
            }
            Assert.True(PricingDA.InsertPrices(prices));
        }

        [Fact]
        public void GenerateImageDataWritesEightImagesOf128PerJpg()
        {
            // Both inputs are white on the right, and each should yield eight 128 by 128 files.
            string input = NewFolder(Path.Combine(Path.GetTempPath(), "zzcnn_raw"));
            string output = NewFolder(Path.Combine(Path.GetTempPath(), "zzcnn_data"));
            SaveJpg(Path.Combine(input, "a.jpg"), Color.White);
            SaveJpg(Path.Combine(input, "b.jpg"), Color.White);

            Program.GenerateImageData(input, output);

            string[] files = Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(x => x).ToArray();
            // Sorted names group by source, so the first eight all come from a.jpg and the rest
            // from b.jpg: 16 files for two inputs.
            Assert.Equal(new[] { "a.jpg", "aB1.jpg", "aB2.jpg", "aB3.jpg", "aB4.jpg", "aL.jpg", "aR.jpg", "aU.jpg" }, files.Take(8));
            Assert.Equal(16, files.Length);
            Assert.All(Directory.GetFiles(output), file => Assert.Equal(new Size(128, 128), Read(file).Size));
        }

        [Fact]
        public void TestCNNPrintsThePredictionOfEachValidationImage()
        {
            // TestCNN reads this fixed folder, and the two images written next are its only
            // inputs, so exactly two Result lines are expected.
            string folder = NewFolder("C:\\DeepLearningImageTests\\DeepLearningImageData\\Validation");
            using (Bitmap white = new Bitmap(64, 64)) { using (Graphics g = Graphics.FromImage(white)) g.Clear(Color.White); using (Stream s = File.Create(Path.Combine(folder, "white.jpg"))) white.SaveJPG100(s); }
            // Draw with Color.Black paints both halves black, so this image is all black. The
            // service scores it 0 and the white one 1, on either side of its 0.5 threshold.
            using (Bitmap black = Draw(64, 64, Color.Black)) using (Stream s = File.Create(Path.Combine(folder, "black.jpg"))) black.SaveJPG100(s);
            TextWriter console = Console.Out;
            // Other threads (the stand-in, the caches' trace) write to the console meanwhile: the capture is synchronized.
            StringWriter writer = new StringWriter();
            TextWriter synchronizedWriter = TextWriter.Synchronized(writer);
            Console.SetOut(synchronizedWriter);
            try { Program.TestCNN(); } finally { Console.SetOut(console); }

            string output;
            // The synchronized writer locks on itself for every write, so taking that lock waits
            // for any write still in progress on another thread.
            lock (synchronizedWriter) output = writer.ToString();
            // Only lines that start with Result: count; other console output of the run is
            // ignored. Splitting on '\n' can leave a trailing '\r', which the Contains checks
            // below do not mind.
            string[] results = output.Split('\n').Where(x => x.StartsWith("Result:")).ToArray();
            Assert.Equal(2, results.Length);
            Assert.Contains("--> [[1]]", results.Single(x => x.Contains("white.jpg")));
            Assert.Contains("--> [[0]]", results.Single(x => x.Contains("black.jpg")));
        }

        [Fact]
        public void ProcessImageSavesTheImageTheServiceReturns()
        {
            // The job is expected to read an image from this folder and to write c:\2\image.jpg,
            // which the assertions read. Both folders are therefore recreated first.
            string folder = NewFolder("C:\\DeepLearningImageTests\\DeepLearningImageData\\RawData0");
            SaveJpg(Path.Combine(folder, "00de4729-6aa9-465e-906b-4c92bc24f7a9.jpg"), Color.White);
            NewFolder("c:\\2");

            Program.ProcessImage();

            // The stand-in answers with the negative: the black left half comes back white.
            Bitmap saved = Read("c:\\2\\image.jpg");
            Assert.Equal(new Size(200, 100), saved.Size);
            // At x = 10 the original was black and at x = 190 white. After negation they are white
            // and black, and the 0.9 and 0.1 margins absorb JPG noise.
            Assert.True(saved.GetPixel(10, 50).GetBrightness() > 0.9 && saved.GetPixel(190, 50).GetBrightness() < 0.1);
        }

        [Fact]
        public void ProcessImagesAndCreateValidationImagesSaveGrayscale128ReturnedImages()
        {
            string input = NewFolder(Path.Combine(Path.GetTempPath(), "zzcnn_source"));
            // A red right half: it is turned gray before sending and comes back as a mid gray.
            // That tells the returned image apart from the one that was sent.
            SaveJpg(Path.Combine(input, "a.jpg"), Color.Red);
            SaveJpg(Path.Combine(input, "b.jpg"), Color.Red);
            string processed = NewFolder(Path.Combine(Path.GetTempPath(), "zzcnn_processed"));
            string validation = NewFolder(Path.Combine(Path.GetTempPath(), "zzcnn_validation"));

            Program.ProcessImages(input, processed);
            Program.CreateValidationImages(input, validation);

            // Both jobs are checked alike: the same file names as the input, each resized to 128
            // by 128.
            foreach (string folder in new[] { processed, validation })
            {
                Assert.Equal(new[] { "a.jpg", "b.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
                Bitmap saved = Read(Path.Combine(folder, "a.jpg"));
                Assert.Equal(new Size(128, 128), saved.Size);
                // Red turns gray 76 before sending, and its negative 179 comes back; black comes back white.
                Color right = saved.GetPixel(110, 64);
                // The range allows for JPG noise around 179. R within 6 of B checks that the pixel
                // stayed gray rather than red.
                Assert.InRange(right.R, 170, 190);
                Assert.InRange(right.R - right.B, -6, 6);
                Assert.True(saved.GetPixel(10, 64).GetBrightness() > 0.9);
            }
        }

        [Fact]
        public void ImageHelperTurnsResizesAndCopiesIndependently()
        {
            ImageHelper helper = new ImageHelper();
            helper.LoadImage(new MemoryStream(ToJpg(Draw(40, 20, Color.White))));
            // Both copies are made before any turn, and each is then checked turned on its own
            // while the source is only resized. A copy must therefore not share the source's
            // image.
            ImageHelper left = new ImageHelper(helper);
            ImageHelper right = new ImageHelper(helper);
            left.RotateLeft();
            right.RotateRight();
            // Copied after right's turn, so one more right turn leaves it turned twice.
            ImageHelper upside = new ImageHelper(right);
            upside.RotateRight();
            // 40 by 20 to 128 by 64 keeps the 2:1 ratio, so the black half stays at x below 64.
            helper.Resize(128, 64);

            Bitmap original = new Bitmap(helper.ToStream());
            Bitmap leftTurn = new Bitmap(left.ToStream());
            Bitmap rightTurn = new Bitmap(right.ToStream());
            Bitmap upsideDown = new Bitmap(upside.ToStream());
            Assert.Equal(new Size(128, 64), original.Size);
            // A quarter turn swaps the sides: 40 by 20 becomes 20 by 40.
            Assert.Equal(new Size(20, 40), leftTurn.Size);
            Assert.Equal(new Size(20, 40), rightTurn.Size);
            Assert.Equal(new Size(40, 20), upsideDown.Size);
            // The black left half: still left in the resized original, bottom after a left turn, top after a right turn, right after two.
            Assert.True(original.GetPixel(10, 32).GetBrightness() < 0.1 && original.GetPixel(118, 32).GetBrightness() > 0.9);
            Assert.True(leftTurn.GetPixel(10, 35).GetBrightness() < 0.1 && leftTurn.GetPixel(10, 5).GetBrightness() > 0.9);
            Assert.True(rightTurn.GetPixel(10, 5).GetBrightness() < 0.1 && rightTurn.GetPixel(10, 35).GetBrightness() > 0.9);
            Assert.True(upsideDown.GetPixel(35, 10).GetBrightness() < 0.1 && upsideDown.GetPixel(5, 10).GetBrightness() > 0.9);
        }

        private static byte[] ToJpg(Bitmap bitmap)
        {
            // The stream is left at its end after saving; ToArray copies every written byte
            // whatever the position.
            MemoryStream stream = new MemoryStream();
            bitmap.SaveJPG100(stream);
            return stream.ToArray();
        }

        [Fact]
        public void ChartFilesAreOnePerPenWidthAndDarkerForWiderPens()
        {
            StorePrices();
            string folder = NewFolder(Path.Combine(Path.GetTempPath(), "zzcnn_charts"));
            // Three pen widths and one case, so three files are expected.
            DataProcessor processor = new DataProcessor(640, 480) { Width = 128, Height = 128, PenWidthArray = new float[] { 1.0f, 1.5f, 2.0f } };
            TestCases testCases = new TestCases();
            testCases.Add(new TestCase("ZZCNN", new DateTime(2024, 5, 31), 270, TestCase.CaseType.Test, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            processor.SetOutputFolderPath(folder);

            processor.ProcessData(testCases);

            Assert.Equal(3, testCases[0].PathFileNames.Count);
            Assert.Equal(3, Directory.GetFiles(folder).Length);
            double[] brightness = testCases[0].PathFileNames.Select(file => { Bitmap bitmap = Read(file); Assert.Equal(new Size(128, 128), bitmap.Size); return Brightness(bitmap); }).ToArray();
            // Wider pens should darken the chart, so mean brightness must fall strictly from the
            // first width to the last. A last value below 0.99 shows that something was drawn at
            // all.
            Assert.True(brightness[0] > brightness[1] && brightness[1] > brightness[2] && brightness[2] < 0.99);
        }

        [Fact]
        public void BollingerChartAddsBandsToThePriceOnlyChart()
        {
            StorePrices();
            DataProcessor processor = new DataProcessor(640, 480) { Width = 128, Height = 128, PenWidth = 1.0f };
            TestCase priceOnly = new TestCase("ZZCNN", new DateTime(2024, 5, 31), 270, TestCase.CaseType.Test, TestCase.GenerateType.Price, TestCase.OutputType.OutputStream);
            TestCase bands = new TestCase("ZZCNN", new DateTime(2024, 5, 31), 270, TestCase.CaseType.Test, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputStream);

            // Both cases ask for OutputStream, so their charts are read back from LastStream, not
            // from files.
            processor.ProcessData(priceOnly, 0);
            processor.ProcessData(bands, 0);

            // Counts pixels whose blue exceeds red by more than 80, taken as band pixels. The
            // price-only chart must have none, and the band chart more than 100.
            Func<Stream, int> bluePixels = stream =>
            {
                Bitmap bitmap = new Bitmap(stream);
                int count = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++) { Color c = bitmap.GetPixel(x, y); if (c.B - c.R > 80) count++; }
                return count;
            };
            Assert.Equal(0, bluePixels(priceOnly.LastStream));
            Assert.True(bluePixels(bands.LastStream) > 100);
        }

        [Fact]
        public void PredictOfAChartStreamAnswersScoreAndClass()
        {
            StorePrices();
            // Port 1 has no listener here, so Ping must answer false rather than throw.
            Assert.False(new CNNClient("http://localhost:1").Ping());
            CNNClient client = new CNNClient(ServiceUrl);
            Assert.True(client.Ping());
            DataProcessor processor = new DataProcessor(640, 480) { Width = 128, Height = 128, PenWidth = 1.0f };
            TestCase testCase = new TestCase("ZZCNN", new DateTime(2024, 5, 31), 270, TestCase.CaseType.Test, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputStream);

            processor.ProcessData(testCase, 0);
            testCase.Responses.Add(client.Predict(CNNClient.Model.resnet50_20241024_270, testCase.LastStream));

            // Parsed as TestPredictAPI does: a mostly white chart scores above one half and is class 1.
            string response = testCase.LastResponse;
            // The score sits between "[[" and "]" before "-->", and the class after it. For "m
            // [[0.73000000]] --> [[1]]" the ratio is 0.73 and the class is "1".
            double ratio = double.Parse(Utility.BetweenString(response.Substring(0, response.IndexOf("-->")), "[[", "]"));
            Assert.InRange(ratio, 0.5, 1.0);
            Assert.Equal("1", Utility.BetweenString(response.Substring(response.IndexOf("-->") + 3), "[[", "]"));
        }

        // The cases TestPredictAPI charts: symbol and purchase date.
        private static readonly string[] PredictCases = { "CRTX 07/30/2021", "SBSW 12/31/2019", "CWH 01/31/2020", "DISCA 02/26/2021", "DNLI 12/31/2020",
            "SNAP 12/29/2023", "FSM 05/31/2024", "TSLA 11/30/2021", "SWAV 05/31/2023", "PCTY 09/30/2021", "DCBO 08/31/2021", "LPG 11/30/2023", "KOD 11/30/2020",
            "NUE 05/28/2021", "XPO 08/31/2023", "EDU 11/30/2023", "BAK 04/30/2021", "INSW 11/30/2022", "ACLS 02/28/2023", "VST 03/28/2024", "TRMD 11/30/2022",
            "APGE 02/29/2024", "ANF 02/29/2024", "BAND 06/30/2020", "COIN 12/29/2023", "MTDR 03/31/2021" };

        [Fact]
        public void TestPredictAPIWritesItsCsvOnEveryRun()
        {
            // TestPredictAPI writes outputcases_europa.csv into this fixed folder. Recreating the
            // folder means the first run finds no earlier file.
            string folder = NewFolder("C:\\boneyard\\DeepLearning\\TestPredictAPIOutput");
            // 25 business days of rising closes up to each case's date: a few Bollinger bands to chart.
            foreach (string[] item in PredictCases.Select(x => x.Split(' ')))
            {
                // Each symbol is cleared first, so reruns insert the same 25 rows.
                TestDb.Market("delete from prices where symbol=@p0", item[0]);
                Prices prices = new Prices();
                List<DateTime> dates = new DateGenerator().GenerateHistoricalDates(DateTime.Parse(item[1]), 25);
                for (int i = 0; i < dates.Count; i++)
                    prices.Add(new Price { Symbol = item[0], Date = dates[i], Open = 100 - i, High = 100 - i, Low = 100 - i, Close = 100 - i, AdjClose = 100 - i, Volume = 1000 });
                Assert.True(PricingDA.InsertPrices(prices));
            }
            try
            {
                // The second run replaces the first run's file.
                for (int run = 0; run < 2; run++)
                {
                    CNNProcessor.TestPredictAPI();
                    string[] lines = File.ReadAllLines(Path.Combine(folder, "outputcases_europa.csv"));
                    // 27 lines: one heading plus one row for each of the 26 cases, starting with
                    // the first case of PredictCases.
                    Assert.Equal(27, lines.Length);
                    Assert.StartsWith("CRTX,", lines[1]);
                }
            }
            finally
            {
                // Deleting in finally removes the test prices even when an assertion fails.
                foreach (string item in PredictCases) TestDb.Market("delete from prices where symbol=@p0", item.Split(' ')[0]);
            }
        }

        [Fact]
        public void PredictCandidateRaisesTheScoreOfAClassOneChart()
        {
            StorePrices();
            // With a reward of 0.1, a class 1 prediction raises the score by 10%: 2.0 becomes 2.2,
            // checked to 6 decimals.
            CMCandidate candidate = new CMCandidate { Symbol = "ZZCNN", TradeDate = new DateTime(2024, 5, 31), Score = 2.0 };
            CMParams cmParams = new CMParams { UseCNNHost = ServiceUrl, UseCNNDayCount = 270, UseCNNRewardPercentDecimal = 0.1 };

            // The ZZCNN chart is mostly white, so the service answers class 1, and
            // PredictCandidate returns true and sets CNNPrediction.
            Assert.True(CMMomentumGenerator.PredictCandidate(candidate, cmParams));
            Assert.Equal(2.2, candidate.Score, 6);
            Assert.True(candidate.CNNPrediction);
        }
    }
}
