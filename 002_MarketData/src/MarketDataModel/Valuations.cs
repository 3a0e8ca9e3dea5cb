/*
 * A list of valuations stamped with a ValuationDate. Only the parameterless constructor sets it to
 * the current time; the copying constructor leaves it at DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class Valuations : List<Valuation>
    {
        public Valuations() { ValuationDate = DateTime.Now; }
        public Valuations(List<Valuation> valuations) {
            foreach (Valuation valuation in valuations)
                Add(valuation);
        }

        public DateTime ValuationDate { get; set; }
    }
}
