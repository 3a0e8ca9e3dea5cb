/*
 * Defines TestCase: one symbol, a purchase date and a look-back window, with case, generation and
 * output kinds. It also holds three growing lists for produced streams, file paths and server
 * replies. TestCases is a plain list of these cases. Callers append to the lists and read the
 * newest entry through the Last properties.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MarketData.CNNProcessing
{
    public class TestCases : List<TestCase>
    {
        public TestCases()
        { 
        }
    }

    public class TestCase
    {
        public enum CaseType { Training, Test, Validation }
        public enum GenerateType { Price, BollingerBand }
        public enum OutputType {  OutputFile, OutputStream}

        private readonly List<Stream> streams = new List<Stream>();
        private readonly List<string> pathFileNames = new List<string>();
        private readonly List<string> responses = new List<string>();

        /// <summary>
        /// PurchaseDate stores DateGenerator's next business day for the given date. HistDate comes
        /// from GenerateHistoricalDate using the date as passed, not the adjusted one. Generation
        /// defaults to Price and output to OutputFile.
        /// </summary>
        public TestCase(string symbol, DateTime purchaseDate, int dayCount, CaseType caseType, GenerateType generateType = GenerateType.Price, OutputType outputType = OutputType.OutputFile)
        {
            DateGenerator gen = new DateGenerator();
            this.Symbol = symbol;
            this.HistDate = gen.GenerateHistoricalDate(purchaseDate, dayCount);
            this.PurchaseDate = gen.GetNextBusinessDay(purchaseDate);
            this.TypeCase = caseType;
            this.TypeGenerate = generateType;
            this.TypeOutput = outputType;
            this.DayCount = dayCount;
        }

        public string Symbol { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime HistDate { get; set; }
        public CaseType TypeCase { get; set; }
        public int DayCount { get; private set; }
        public GenerateType TypeGenerate { get; set; }
        public OutputType TypeOutput { get; set; }

        public List<Stream> Streams
        {
            get { return streams; }
        }

        public List<string> PathFileNames
        {
            get { return pathFileNames; }
        }

        public List<string> Responses
        {
            get { return responses; }
        }

        /// <summary>
        /// Each Last property returns null rather than throwing when its list is empty.
        /// </summary>
        public Stream LastStream { get { return Streams.Count > 0 ? Streams[Streams.Count - 1] : null; } }
        public string LastPathFileName { get { return PathFileNames.Count > 0 ? PathFileNames[PathFileNames.Count - 1] : null; } }
        public string LastResponse { get { return Responses.Count > 0 ? Responses[Responses.Count - 1] : null; } }

        /// <summary>
        /// For OutputFile cases this returns the last path, which is null until one is recorded.
        /// Other cases give the symbol, purchase date and historical date in short-date form.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            if (TestCase.OutputType.OutputFile.Equals(this.TypeOutput)) return LastPathFileName;

            builder.Append(string.Format("{0}:P:{1}->H:{2}", Symbol, PurchaseDate.ToShortDateString(), HistDate.ToShortDateString()));

            return builder.ToString();
        }
    }
}
