using MarketData.DataAccess;
using MarketData.Generator;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace MarketData.CNNProcessing
{
    /// <summary>
    /// Draws each TestCase as a Width x Height chart of its closes from HistDate to PurchaseDate (with the
    /// Bollinger bands K and L for GenerateType.BollingerBand), one image per pen width, to a file or a stream.
    /// </summary>
    public class DataProcessor
    {
        private const int BOLLINGER_BAND_DAYS = 20;
        private string outputFolderPath;

        public DataProcessor(int width, int height)
        {
            Width = width;
            Height = height;
            PenWidth = 1.00f;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public float PenWidth { get; set; }

        /// <summary>
        /// When set, each case is drawn once per width in it; otherwise once at PenWidth.
        /// </summary>
        public float[] PenWidthArray { get; set; }

        public void SetOutputFolderPath(string outputFolderPath)
        {
            this.outputFolderPath = ImageHelper.NativePath(outputFolderPath);
        }

        public void ProcessData(TestCases testCases)
        {
            for (int index = 0; index < testCases.Count; index++)
            {
                ProcessData(testCases[index], index);
            }
        }

        /// <summary>
        /// The index is the case's number in its batch and goes into the output file names.
        /// </summary>
        public void ProcessData(TestCase testCase, int index)
        {
            List<double[]> lines = new List<double[]>();
            if (TestCase.GenerateType.BollingerBand.Equals(testCase.TypeGenerate))
            {
                // The bands need BOLLINGER_BAND_DAYS closes before each charted day.
                DateTime bandDate = new DateGenerator().GenerateHistoricalDate(testCase.HistDate, BOLLINGER_BAND_DAYS);
                BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(PricingDA.GetPrices(testCase.Symbol, testCase.PurchaseDate, bandDate), BOLLINGER_BAND_DAYS);
                List<BollingerBandElement> elements = bollingerBands.Where(x => x.Date >= testCase.HistDate).OrderBy(x => x.Date).ToList();
                lines.Add(elements.Select(x => x.Close).ToArray());
                lines.Add(elements.Select(x => x.K).ToArray());
                lines.Add(elements.Select(x => x.L).ToArray());
            }
            else
            {
                Prices prices = PricingDA.GetPrices(testCase.Symbol, testCase.PurchaseDate, testCase.HistDate);
                lines.Add(prices.OrderBy(x => x.Date).Select(x => x.Close).ToArray());
            }
            if (lines[0].Length < 2)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Not enough prices to draw {0} {1}", testCase.Symbol, testCase.PurchaseDate.ToShortDateString()));
                return;
            }

            float[] penWidths = null == PenWidthArray ? new float[] { PenWidth } : PenWidthArray;
            for (int penIndex = 0; penIndex < penWidths.Length; penIndex++)
            {
                using (Bitmap bitmap = Draw(lines, penWidths[penIndex]))
                {
                    if (TestCase.OutputType.OutputStream.Equals(testCase.TypeOutput))
                    {
                        MemoryStream stream = new MemoryStream();
                        bitmap.SaveJPG100(stream);
                        stream.Position = 0;
                        testCase.Streams.Add(stream);
                        continue;
                    }
                    string pathFileName = Path.Combine(outputFolderPath, string.Format("{0}_{1}_{2}_{3}.jpg", testCase.Symbol, Utility.DateTimeToStringYYYYHMMHDD(testCase.PurchaseDate), index, penIndex));
                    using (Stream stream = new FileStream(pathFileName, FileMode.Create))
                    {
                        bitmap.SaveJPG100(stream);
                    }
                    testCase.PathFileNames.Add(pathFileName);
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Wrote {0}", pathFileName));
                }
            }
        }

        /// <summary>
        /// Black price line and blue bands on white, scaled so the lowest and highest values touch the edges.
        /// </summary>
        private Bitmap Draw(List<double[]> lines, float penWidth)
        {
            double min = lines.Min(line => line.Min());
            double max = lines.Max(line => line.Max());
            Bitmap bitmap = new Bitmap(Width, Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                for (int index = 0; index < lines.Count; index++)
                {
                    double[] line = lines[index];
                    PointF[] points = line.Select((value, x) => new PointF(x * (Width - 1) / (float)(line.Length - 1), (float)((max - value) / (max - min) * (Height - 1)))).ToArray();
                    using (Pen pen = new Pen(0 == index ? Color.Black : Color.Blue, penWidth))
                    {
                        graphics.DrawLines(pen, points);
                    }
                }
            }
            return bitmap;
        }
    }
}
