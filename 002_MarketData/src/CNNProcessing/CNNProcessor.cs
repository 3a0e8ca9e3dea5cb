/*
 * Builds lists of symbol and purchase-date test cases and passes them to DataProcessor, and sends
 * generated streams to a model server. GenerateTraining and GenerateGeneralizedData fill TestCases
 * lists and run them through one DataProcessor. They call SetOutputFolderPath before each
 * ProcessData, so each batch lands in its own folder. TestPredictAPI builds stream-output cases
 * one at a time and passes each case's last stream to CNNClient.Predict. It parses each reply and
 * writes one CSV row per case. The static size and day-count fields are shared by these methods,
 * and divide is a standalone console helper.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;

namespace MarketData.CNNProcessing
{
    /// <summary>
    /// Every public method builds its own DataProcessor and TestCases, so nothing carries over
    /// between calls except the three static settings below.
    /// </summary>
    public class CNNProcessor
    {

        /// <summary>
        /// This is the window length given to each TestCase built in GenerateGeneralizedData and
        /// TestPredictAPI, where it feeds DateGenerator.GenerateHistoricalDate. GenerateTraining
        /// passes its own literal 270, so changing this field does not change the training cases.
        /// </summary>
        private static int dayCount = 270;
        /// <summary>
        /// Width and height are assigned to every DataProcessor after it is constructed with 640
        /// and 480. All three generators set the same 128 values.
        /// </summary>
        private static int width = 128;
        private static int height = 128;

        /// <summary>
        /// The constructor is private and every member is static, so the class is never
        /// instantiated.
        /// </summary>
        private CNNProcessor()
        {
        }

        /// <summary>
        /// Runs two batches in order through one processor. The first list is written to the folder
        /// ending in 0. The list is then cleared, refilled and written to the folder ending in 1.
        /// </summary>
        public static void GenerateTraining()
        {
            TestCases testCases = new TestCases();
            DataProcessor processor = new DataProcessor(640, 480);
            processor.Width = width;
            processor.Height = height;
            // Thirteen pen widths from 0.5 to 2.0 are set here, while the other two methods set a
            // single PenWidth of 1.00. How the widths are applied is decided inside DataProcessor.
            processor.PenWidthArray = new float[] { 0.5f, 0.75f, 1.00f, 1.12f, 1.25f, 1.31f, 1.37f, 1.50f, 1.56f, 1.62f, 1.75f, 1.87f, 2.00f };

            // Every case in both batches is Training, BollingerBand and OutputFile with a literal
            // 270-day count. DateTime.Parse reads the month-first strings with the current
            // culture, so a culture that expects day-first order would reject dates such as
            // 03/31/2022. Each entry becomes its own TestCase, even when a symbol recurs with
            // another date (NET and VRT appear in both batches).
            testCases.Add(new TestCase("CENX", DateTime.Parse("03/31/2022"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("ICPT", DateTime.Parse("12/31/2019"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("XMTR", DateTime.Parse("01/31/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CDXS", DateTime.Parse("11/30/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("EXTR", DateTime.Parse("08/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("DISCA", DateTime.Parse("02/26/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("DOCN", DateTime.Parse("10/29/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CCL", DateTime.Parse("07/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("NET", DateTime.Parse("11/30/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("F", DateTime.Parse("01/31/2022"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("RCKT", DateTime.Parse("01/31/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("ADT", DateTime.Parse("11/29/2019"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("MOS", DateTime.Parse("03/31/2022"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("FSM", DateTime.Parse("05/31/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("ITOS", DateTime.Parse("01/31/2022"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("ENPH", DateTime.Parse("01/29/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("GOSS", DateTime.Parse("10/29/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("KURA", DateTime.Parse("11/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("WIRE", DateTime.Parse("12/31/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CUBI", DateTime.Parse("12/31/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("SWAV", DateTime.Parse("05/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("SPSC", DateTime.Parse("10/29/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("EPC", DateTime.Parse("01/31/2022"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("FTCH", DateTime.Parse("12/31/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("VC", DateTime.Parse("10/31/2019"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("VRT", DateTime.Parse("04/30/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("LPG", DateTime.Parse("11/30/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("LI", DateTime.Parse("08/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("INBX", DateTime.Parse("01/31/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("WYNN", DateTime.Parse("02/28/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));

            // The same processor serves both batches. Only this call differs between them, so it
            // has to come before each ProcessData.
            processor.SetOutputFolderPath(@"C:\boneyard\DeepLearning\ModelInputData\0");
            processor.ProcessData(testCases);


            // Clearing the same list after the first ProcessData returns keeps the first batch's
            // cases out of the second run.
            testCases.Clear();

            testCases.Add(new TestCase("CPG", DateTime.Parse("03/31/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("VCEL", DateTime.Parse("02/26/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CLF", DateTime.Parse("01/29/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("XPO", DateTime.Parse("08/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("RH", DateTime.Parse("10/31/2019"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("NEM", DateTime.Parse("05/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("EXPI", DateTime.Parse("08/31/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("INTR", DateTime.Parse("07/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("TSLA", DateTime.Parse("08/31/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("WOW", DateTime.Parse("02/26/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CLDR", DateTime.Parse("10/31/2019"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("SPOT", DateTime.Parse("03/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("ACLS", DateTime.Parse("02/28/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("COCO", DateTime.Parse("04/28/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("DAC", DateTime.Parse("04/30/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CDE", DateTime.Parse("06/28/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("UEC", DateTime.Parse("09/29/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("ERJ", DateTime.Parse("05/28/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("SITM", DateTime.Parse("08/31/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CAVA", DateTime.Parse("06/28/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("APGE", DateTime.Parse("02/29/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("CPRI", DateTime.Parse("01/29/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("VST", DateTime.Parse("06/28/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("PDD", DateTime.Parse("05/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("NVCR", DateTime.Parse("10/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("VITL", DateTime.Parse("04/30/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("SIG", DateTime.Parse("03/31/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("YPF", DateTime.Parse("11/30/2022"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("BLBD", DateTime.Parse("03/28/2024"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("BAND", DateTime.Parse("06/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("COOP", DateTime.Parse("09/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("SPT", DateTime.Parse("07/30/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("NTLA", DateTime.Parse("12/31/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("PTON", DateTime.Parse("09/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("VRT", DateTime.Parse("07/31/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("NET", DateTime.Parse("08/31/2021"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("NVDA", DateTime.Parse("04/28/2023"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            testCases.Add(new TestCase("DOCU", DateTime.Parse("05/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));
            // SIG already appears earlier in this batch with a different purchase date, so both
            // cases are processed.
            testCases.Add(new TestCase("SIG", DateTime.Parse("10/30/2020"), 270, TestCase.CaseType.Training, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile));

            processor.SetOutputFolderPath(@"C:\boneyard\DeepLearning\ModelInputData\1");
            processor.ProcessData(testCases);
        }

        /// <summary>
        /// Builds one Test case per table row, using the shared dayCount and a single pen width of
        /// 1.00, and writes them all to one folder.
        /// </summary>
        public static void GenerateGeneralizedData()
        {
            TestCases testCases = new TestCases();
            DataProcessor processor = new DataProcessor(640, 480);
            processor.Width = width;
            processor.Height = height;
            processor.PenWidth = 1.00f;

            // Each row holds a symbol and a month-first date string. TestPredictAPI declares an
            // identical table of its own, so an edit here does not reach it.
            string[,] cases = new string[,]
            {
                { "CRTX","07/30/2021"},
                { "SBSW","12/31/2019"},
                { "CWH","01/31/2020"},
                { "DISCA","02/26/2021"},
                { "DNLI","12/31/2020"},
                { "SNAP","12/29/2023"},
                { "FSM","05/31/2024"},
                { "TSLA","11/30/2021"},
                { "SWAV","05/31/2023"},
                { "PCTY","09/30/2021"},
                { "DCBO","08/31/2021"},
                { "LPG","11/30/2023"},
                { "KOD","11/30/2020"},
                { "NUE","05/28/2021"},
                { "XPO","08/31/2023"},
                { "EDU","11/30/2023"},
                { "BAK","04/30/2021"},
                { "INSW","11/30/2022"},
                { "ACLS","02/28/2023"},
                { "VST","03/28/2024"},
                { "TRMD","11/30/2022"},
                { "APGE","02/29/2024"},
                { "ANF","02/29/2024"},
                { "BAND","06/30/2020"},
                { "COIN","12/29/2023"},
                { "MTDR","03/31/2021"},
            };

            // cases.Length counts every element of the 2-D array. With 26 rows of 2 columns it is
            // 52, and halving it gives 26 iterations. This holds only while every row has exactly
            // two columns.
            for (int i = 0; i < cases.Length / 2; i++)
            {
                string symbol = cases[i, 0];
                DateTime purchaseDate = DateTime.Parse(cases[i, 1]);
                // These cases are typed Test rather than Training, and they take the static
                // dayCount.
                TestCase testCase = new TestCase(symbol, purchaseDate, dayCount, TestCase.CaseType.Test, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputFile);

                testCases.Add(testCase);
            }

            processor.SetOutputFolderPath(@"C:\boneyard\DeepLearning\IndividualValidationCases");
            processor.ProcessData(testCases);
        }

        /// <summary>
        /// Returns an empty string and does nothing else. The prediction calls are made inside
        /// TestPredictAPI.
        /// </summary>
        public static string Predict()
        {
            return "";
        }

        /// <summary>
        /// Sends each table row to the model server. It writes one CSV row per case to the output
        /// file and logs the same row through MDTrace at DEBUG.
        /// </summary>
        public static void TestPredictAPI()
        {
            // The path goes through ImageHelper.NativePath before use. The server host is read
            // from the cnn_host app setting.
            string fileName = ImageHelper.NativePath(@"C:\boneyard\DeepLearning\TestPredictAPIOutput\outputcases_europa.csv");
            CNNClient client = new CNNClient(ConfigurationManager.AppSettings["cnn_host"]);

            // When Ping fails, the method prints a message and returns before the output file is
            // deleted or created.
            if (!client.Ping())
            {
                Console.WriteLine("Model server is not reachable.");
                return;
            }

            DataProcessor processor = new DataProcessor(640, 480);
            processor.Width = width;
            processor.Height = height;
            processor.PenWidth = 1.00f;

            // FileMode.CreateNew throws IOException if the file already exists, so any earlier
            // output is deleted first. A failed delete is printed to the console and rethrown,
            // which ends the run before the writer is opened.
            if (File.Exists(fileName))
            {
                try { File.Delete(fileName); } catch (Exception ex) { Console.WriteLine(string.Format("Exception:{0}", ex.ToString())); throw; }
            }
            StreamWriter writer = new StreamWriter(new FileStream(fileName, FileMode.CreateNew));

            string[,] cases = new string[,]
            {
                { "CRTX","07/30/2021"},
                { "SBSW","12/31/2019"},
                { "CWH","01/31/2020"},
                { "DISCA","02/26/2021"},
                { "DNLI","12/31/2020"},
                { "SNAP","12/29/2023"},
                { "FSM","05/31/2024"},
                { "TSLA","11/30/2021"},
                { "SWAV","05/31/2023"},
                { "PCTY","09/30/2021"},
                { "DCBO","08/31/2021"},
                { "LPG","11/30/2023"},
                { "KOD","11/30/2020"},
                { "NUE","05/28/2021"},
                { "XPO","08/31/2023"},
                { "EDU","11/30/2023"},
                { "BAK","04/30/2021"},
                { "INSW","11/30/2022"},
                { "ACLS","02/28/2023"},
                { "VST","03/28/2024"},
                { "TRMD","11/30/2022"},
                { "APGE","02/29/2024"},
                { "ANF","02/29/2024"},
                { "BAND","06/30/2020"},
                { "COIN","12/29/2023"},
                { "MTDR","03/31/2021"},
            };

            // The first Response column holds the number parsed before the arrow and the second
            // holds the integer class parsed after it. Raw Response holds the whole reply.
            writer.WriteLine("Symbol,Date,Response,Response,Raw Response");
            MDTrace.WriteLine(LogLevel.DEBUG, "Symbol,Date,Response,Response,Raw Response");
            for (int i = 0; i < cases.Length / 2; i++)
            {
                StringBuilder builder = new StringBuilder();
                string symbol = cases[i, 0];
                DateTime purchaseDate = DateTime.Parse(cases[i, 1]);
                // Cases here use OutputStream instead of OutputFile. Predict below receives
                // LastStream, the last entry in the case's Streams, or null if that list is empty.
                TestCase testCase = new TestCase(symbol, purchaseDate, dayCount, TestCase.CaseType.Test, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputStream);



                processor.ProcessData(testCase, 0);
                // Predict's string reply is appended to this case's Responses, so LastResponse on
                // the next step returns the reply just received.
                testCase.Responses.Add(client.Predict(CNNClient.Model.resnet50_20241024_270, testCase.LastStream));



                string response = testCase.LastResponse;

                // The reply must contain "-->"; only the first occurrence is used. The text after
                // it gives the int class between "[[" and "]", and the text before it gives the
                // double ratio. Without the arrow, IndexOf returns -1: the post-arrow Substring
                // then starts at index 2 and Substring(0, -1) throws ArgumentOutOfRangeException.
                // A null reply throws NullReferenceException at IndexOf, and non-numeric text
                // between the markers makes the Parse calls throw FormatException.
                string postArrowResponse = response.Substring(response.IndexOf("-->") + 3);
                int responseClassValue = int.Parse(Utility.BetweenString(postArrowResponse, "[[", "]"));
                string preArrowResponse = response.Substring(0, response.IndexOf("-->"));
                double responseRatio = double.Parse(Utility.BetweenString(preArrowResponse, "[[", "]"));

                builder.Append(symbol);
                builder.Append(",");
                builder.Append(Utility.AddQuotes(Utility.DateTimeToStringMMSDDSYYYY(purchaseDate)));
                builder.Append(",");
                // The ratio is formatted by Utility.FormatNumber with 8 and false. The date,
                // ratio, class and raw reply each pass through Utility.AddQuotes, while the symbol
                // is written bare.
                builder.Append(Utility.AddQuotes(Utility.FormatNumber(responseRatio, 8, false))).Append(",").Append(Utility.AddQuotes(responseClassValue.ToString()));

                builder.Append(",").Append(Utility.AddQuotes(response));

                MDTrace.WriteLine(LogLevel.DEBUG, builder.ToString());
                writer.WriteLine(builder.ToString());
            }

            writer.Flush();
            writer.Close();
            writer.Dispose();
        }

        /// <summary>
        /// Builds up to divisions values stepping down from seedMax by (seedMax - seedMin) /
        /// divisions. It prints them smallest first on one console line, each through FormatNumber
        /// with 6 and followed by "f,".
        /// </summary>
        public static void divide(double divisions, double seedMin, double seedMax)
        {
            double increment = (seedMax - seedMin) / divisions;
            List<double> values = new List<double>();

            // With divisions 4, seedMin 0 and seedMax 2, the step is 0.5. The loop adds 2, 1.5, 1
            // and 0.5, then breaks when Count reaches 4. seedMin is therefore left out, and the
            // output reads 0.5, 1, 1.5, 2.
            for (double i = seedMax; i >= seedMin; i -= increment)
            {
                // The count check runs before Add, so at most divisions values are kept. With
                // divisions 0 nothing is added. When seedMax equals seedMin the step is zero,
                // giving divisions copies of seedMax. When seedMax is below seedMin the loop never
                // runs. A fractional divisions never equals Count, so only the seedMin bound stops
                // the loop; for example, 2.5 over 0 to 2 gives 2, 1.2 and 0.4. Repeated
                // subtraction can drift below seedMin early and yield fewer values.
                if (values.Count == divisions) break;
                values.Add(i);
            }

            // The list was filled from the top down, so walking it backwards prints the smallest
            // value first.
            for (int i = values.Count - 1; i >= 0; i--)
            {
                Console.Write(string.Format("{0}f,", Utility.FormatNumber(values[i], 6, false)));
            }

            Console.WriteLine("");
        }
    }
}
