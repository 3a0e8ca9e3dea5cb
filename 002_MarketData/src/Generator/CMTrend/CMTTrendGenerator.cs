/*
 * Scans every symbol from the pricing data layer and builds a CMT candidate for each on a trade
 * date. Results are split into clean candidates and candidates with a violation, and symbols with
 * no candidate are dropped. Clean candidates are sorted and written to the debug trace. An
 * exception stops the scan and is logged, and the result is returned unsuccessful with the
 * exception text in Messages.
 */
using MarketData.DataAccess;
using MarketData.Generator.Indicators;
using MarketData.MarketDataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.Generator.CMTrend
{
    public class CMTTrendGenerator : object
    {
        private CMTTrendGenerator()
        {
        }

        public static CMTGeneratorResult GenerateCMTCandidates(DateTime tradeDate, CMTParams cmtParams, List<string> symbolsHeld)
        {
            CMTGeneratorResult CMTGeneratorResult = new CMTGeneratorResult();
            try
            {
                List<string> symbols = PricingDA.GetSymbols();

                for (int i = 0; i < symbols.Count; i++)
                {
                    string symbol = symbols[i];

                    // Because i starts at zero, this prints progress for items 1, 1001, 2001 and
                    // so on.
                    if (i % 1000 == 0)
                        System.Console.WriteLine("Processing item {0} of {1}", i + 1, symbols.Count);

                    CMTCandidate cmtCandidate = CMTCandidateGenerator.GenerateCandidate(symbol, tradeDate, cmtParams, symbolsHeld);
                    // A null candidate means the symbol produced nothing, and the empty statement
                    // skips it.
                    if (cmtCandidate == null)
                        ;
                    else if (cmtCandidate.Violation)
                        CMTGeneratorResult.CMTCandidatesWithViolation.Add(cmtCandidate);
                    else
                        CMTGeneratorResult.CMTCandidates.Add(cmtCandidate);

                }

                // Having no clean candidates still counts as success, and violation candidates are
                // returned without being sorted or logged.
                if (CMTGeneratorResult.CMTCandidates == null || CMTGeneratorResult.CMTCandidates.Count == 0)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GenerateCMTCandidates.  No candidates generated for trade date: {0}", tradeDate));
                    CMTGeneratorResult.Success = true;
                    return CMTGeneratorResult;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Generated {0} candidates.", CMTGeneratorResult.CMTCandidates.Count));

                // Uses CMTCandidate's own ordering, which sets the order of both the logged and
                // the returned list.
                CMTGeneratorResult.CMTCandidates.Sort();
                MDTrace.WriteLine(LogLevel.DEBUG, CMTCandidate.Header());
                foreach (CMTCandidate cmtCandidate in CMTGeneratorResult.CMTCandidates)
                    MDTrace.WriteLine(LogLevel.DEBUG, cmtCandidate.ToString());

                CMTGeneratorResult.Success = true;

                return CMTGeneratorResult;

            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                CMTGeneratorResult.Success = false;
                CMTGeneratorResult.Messages.Add(ex.ToString());
                return CMTGeneratorResult;
            }
        }
    }
}
