/*
 * Attaches a sentiment string to a headline and keeps such pairs in a list type whose copying
 * constructor adds each element in order.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class HeadlinesSentiment : List<HeadlineSentiment>
    {
        public HeadlinesSentiment() { }
        public HeadlinesSentiment(List<HeadlineSentiment> headlinesSentiment) { foreach (HeadlineSentiment x in headlinesSentiment) this.Add(x); }
    }
    public class HeadlineSentiment : Headline
    {
        /// <summary>
        /// Passes the given headline to the Headline base constructor and stores the sentiment.
        /// </summary>
        public HeadlineSentiment(Headline headline, string sentiment)
           : base(headline)
        {
            this.Sentiment = sentiment;
        }
        /// <summary>
        /// Starts from a new default Headline, then sets Entry to the given text, so only Entry and
        /// Sentiment come from the arguments.
        /// </summary>
        public HeadlineSentiment(string headline, string sentiment)
           : base(new Headline())
        {
            this.Sentiment = sentiment;
            this.Entry = headline;
        }
        public string Sentiment { get; set; }
    }
}
