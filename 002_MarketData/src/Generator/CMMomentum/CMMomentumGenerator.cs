/*
 * Builds the ranked list of momentum candidates for one trade date. GenerateCMCandidates first
 * checks an optional CNN server, then tests whether a benchmark trades at or above its moving
 * average. If the benchmark is below its average, it switches to GenerateFallbackCandidates.
 * Otherwise it screens every known symbol through CMCandidateGenerator, optionally boosts scores
 * with a CNN prediction, and keeps the top MaxPositions. Flags, messages and candidate lists
 * travel back in one CMGeneratorResult, and exceptions inside the run are caught into it.
 */
using MarketData.CNNProcessing;
using MarketData.DataAccess;
using MarketData.Generator.MovingAverage;
using MarketData.MarketDataModel;
using MarketData.Utils;

using System;
using System.Collections.Generic;
using System.Linq;


namespace MarketData.Generator.CMMomentum
{
    public class CMMomentumGenerator
    {
        private CMMomentumGenerator() { }

        /// <summary>
        /// Outcomes: Success false with a message when the CNN server or benchmark data is
        /// unavailable or an exception occurs. InFallback is true when the benchmark is below its
        /// average or no symbol passes screening. On the screening path, null is returned when even
        /// the fallback yields nothing.
        /// </summary>
        public static CMGeneratorResult GenerateCMCandidates(DateTime tradeDate, DateTime analysisDate, CMParams cmParams, List<string> symbolsHeld)
        {
            CMGeneratorResult cmGeneratorResult = new CMGeneratorResult() ;

            try
            {
                // The server is pinged once, so an unreachable host ends the run before any symbol
                // is screened; PredictCandidate itself only logs its failures.
                if(cmParams.UseCNN)
                {
                    var cnnClient = new MarketData.CNNProcessing.CNNClient(cmParams.UseCNNHost);
                    if(!cnnClient.Ping())
                    {
                        cmGeneratorResult.Success = false;
                        cmGeneratorResult.Messages.Add(string.Format("The CNN server at {0} is not responding", cmParams.UseCNNHost));
                        return cmGeneratorResult;
                    }
                }

                List<string> symbols = PricingDA.GetSymbols();
                
                // CheckBenchmarkSMA reports through both its return value and the result's Success
                // flag. False with Success false means missing benchmark data and aborts the run.
                // False with Success true means the benchmark is below its average and routes to
                // the fallback.
                bool benchmarkBullish = CheckBenchmarkSMA(tradeDate, cmParams, cmGeneratorResult);
                if(!benchmarkBullish && !cmGeneratorResult.Success)
                    return cmGeneratorResult ;

                if(!benchmarkBullish)
                {
                    MDTrace.WriteLine(string.Format("The benchmark simple moving average is less than the benchmark price.  Benchamrk:{0}, Days:{1}", cmParams.Benchmark, cmParams.BenchmarkMovingAverageDays));
                    // This branch returns the fallback list as it is, without the Score and Sharpe
                    // ordering or the MaxPositions trim applied below. Success stays true as set
                    // by CheckBenchmarkSMA.
                    cmGeneratorResult.CMCandidates = GenerateFallbackCandidates(tradeDate, analysisDate, cmParams, symbolsHeld);
                    cmGeneratorResult.InFallback = true;
                    return cmGeneratorResult;
                }

                for (int i=0; i<symbols.Count; i++)
                {
                    string symbol = symbols[i];

                    // Logs progress every 500 symbols, e.g. at items 1, 501 and 1001.
                    if (i %500 == 0)
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Processing item {0} of {1}", i + 1, symbols.Count));

                    CMCandidate cmCandidate = CMCandidateGenerator.GenerateCandidate(symbol, tradeDate, analysisDate, cmParams, symbolsHeld);
                    if(cmCandidate == null)
                    {
                        continue;
                    }    

                    if (cmCandidate.Violation)
                    {
                        cmGeneratorResult.CMCandidatesWithViolation.Add(cmCandidate);
                        continue;
                    }

                    // The CNN boost is applied before ranking, so it can change which candidates
                    // survive the MaxPositions cut. PredictCandidate's return value is ignored,
                    // and a failed prediction leaves the score unchanged.
                    if (cmParams.UseCNN)
                        PredictCandidate(cmCandidate, cmParams);

                    cmGeneratorResult.CMCandidates.Add(cmCandidate);                    
                }

                // Rejections are grouped by ReasonCategory, largest group first. The summary is
                // logged only when at least one symbol was rejected.
                if (cmGeneratorResult.CMCandidatesWithViolation != null && cmGeneratorResult.CMCandidatesWithViolation.Count > 0)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("**************** C A N D I D A T E   S U M M A R Y  ************************"));
                    var summary = cmGeneratorResult.CMCandidatesWithViolation.GroupBy(x => x.ReasonCategory).OrderByDescending(group => group.Count()).Select(group => Tuple.Create(group.Key, group.Count()));
                    foreach (var item in summary)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Group: {0} Count:{1}", item.Item1, item.Item2));
                    }

                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Total Considered : {0}", cmGeneratorResult.CMCandidates.Count + cmGeneratorResult.CMCandidatesWithViolation.Count)));
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Total Disqualified : {0}", cmGeneratorResult.CMCandidatesWithViolation.Count)));
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Total Eligible : {0}", cmGeneratorResult.CMCandidates.Count)));
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("******************************************************************************************************"));
                }

                // When nothing passes screening, the fallback list replaces the empty result and
                // then goes through the same ordering and trim below.
                if (cmGeneratorResult.CMCandidates.Count == 0)
                {
                    cmGeneratorResult.CMCandidates = GenerateFallbackCandidates(tradeDate, analysisDate, cmParams, symbolsHeld);
                    cmGeneratorResult.InFallback = true;
                }

                if(cmGeneratorResult.CMCandidates == null || cmGeneratorResult.CMCandidates.Count == 0)
                {
                    MDTrace.WriteLine(string.Format("Unable to produce any candidates for TradeDate {0}", tradeDate ));
                    return null;
                }

                // Ranks by Score, breaking ties by SharpeRatio, and keeps at most MaxPositions.
                // E.g. scores 1.2, 1.2 and 0.9 with Sharpe 0.5, 0.8 and 0.3 order as the 1.2/0.8
                // candidate, then 1.2/0.5, then 0.9.
                cmGeneratorResult.CMCandidates = new CMCandidates(cmGeneratorResult.CMCandidates.Select(cmCandidate => cmCandidate).OrderByDescending(x => x.Score).ThenByDescending(x => x.SharpeRatio).ToList().Take(cmParams.MaxPositions).ToList());
                cmGeneratorResult.Success = true;
                return cmGeneratorResult ;
            }
            catch(Exception ex)
            {
                cmGeneratorResult.Success = false;
                cmGeneratorResult.Messages.Add(ex.ToString());
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return cmGeneratorResult;
            }
        }

        /// <summary>
        /// Evaluates the comma-separated FallbackCandidateBestOf symbols with the looser fallback
        /// screen and keeps the single best Score. If none passes, it uses
        /// GetFallbackCandidateOfLastResort over the full list. It returns null when the parameters
        /// or the setting are missing, and otherwise a collection holding one entry.
        /// </summary>
        public static CMCandidates GenerateFallbackCandidates(DateTime tradeDate, DateTime analysisDate, CMParams cmParams, List<string> symbolsHeld)
        {
            CMCandidates cmCandidates = new CMCandidates();

            if(cmParams == null || cmParams.FallbackCandidateBestOf == null)
            {
                return null ;
            }

            List<string> candidates = Utility.ToList(cmParams.FallbackCandidateBestOf, ',');

            // Held symbols are removed here by set difference, which also drops duplicate names;
            // symbolsHeld is not passed on to GenerateCandidateForFallback.
            if (symbolsHeld != null && symbolsHeld.Count > 0)
                candidates = candidates.Except(symbolsHeld).ToList();

            foreach (string candidate in candidates)
            {
                CMCandidate cmCandidate = CMCandidateGenerator.GenerateCandidateForFallback(candidate, tradeDate, analysisDate, cmParams);
                if (cmCandidate == null || cmCandidate.Violation)
                    continue;

                cmCandidates.Add(cmCandidate);
            }

            // Sorting by Score and then taking the first element leaves at most one candidate.
            cmCandidates = new CMCandidates(cmCandidates.Select(cmCandidate => cmCandidate).OrderByDescending(x => x.Score).ToList());
            cmCandidates = new CMCandidates(cmCandidates.Take(1).ToList());

            if(cmCandidates == null || cmCandidates.Count == 0)
            {
                // The last-resort search re-parses the full setting, so held symbols are eligible
                // again at this stage, and it ranks by slope rather than score.
                CMCandidate retVal = CMCandidateGenerator.GetFallbackCandidateOfLastResort(Utility.ToList(cmParams.FallbackCandidateBestOf, ','), tradeDate, analysisDate, cmParams);
                cmCandidates.Add(retVal);
            }

            return cmCandidates;
        }

        /// <summary>
        /// Fetches BenchmarkMovingAverageDays plus 15 benchmark prices and needs exactly that many;
        /// e.g. a 100-day average needs 115. Element 0 of the moving-average series is compared:
        /// strictly below its average is bearish, while equal or above returns true and leaves the
        /// result untouched.
        /// </summary>
        private static bool CheckBenchmarkSMA(DateTime tradeDate, CMParams cmParams, CMGeneratorResult cmGeneratorResult)
        {
            Prices prices = PricingDA.GetPrices(cmParams.Benchmark, tradeDate, cmParams.BenchmarkMovingAverageDays + 15);
            if (prices == null || cmParams.BenchmarkMovingAverageDays + 15 != prices.Count)
            {
                cmGeneratorResult.Success = false;
                cmGeneratorResult.Messages.Add(string.Format("Insufficient pricing to generate {1} day moving average for {0}.  Required {2} days.", cmParams.Benchmark, cmParams.BenchmarkMovingAverageDays, cmParams.BenchmarkMovingAverageDays + 15));
                return false;
            }

            DMAPrices dMAPrices = MarketData.Generator.MovingAverage.MovingAverageGenerator.GenerateMovingAverage(prices, cmParams.BenchmarkMovingAverageDays);

            if (dMAPrices[0].CurrentPrice < dMAPrices[0].AVGPrice)
            {
                cmGeneratorResult.Success = true;
                cmGeneratorResult.Messages.Add(string.Format("Current price for {0} is less than moving average.  {1}<{2} on {3}", cmParams.Benchmark, dMAPrices[0].CurrentPrice, dMAPrices[0].AVGPrice, dMAPrices[0].Date.ToShortDateString()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Renders the candidate's recent prices as a 128 by 128 Bollinger band image into a
        /// stream, sends it to the CNN model and reads an integer class from the reply. Class 1
        /// multiplies Score by 1 plus UseCNNRewardPercentDecimal, e.g. 1.03 with 0.10 becomes
        /// 1.133, and sets CNNPrediction. Any other class leaves the candidate as it was.
        /// </summary>
        public static bool PredictCandidate(CMCandidate cmCandidate, CMParams cmParams)
        {
            try
            {
                var cnnClient = new CNNClient(cmParams.UseCNNHost);

                var dataProcessor = new DataProcessor(640,480);
                dataProcessor.Width = 128;
                dataProcessor.Height = 128;
                dataProcessor.PenWidth = 1.0f;

                var testCase = new MarketData.CNNProcessing.TestCase(cmCandidate.Symbol, cmCandidate.TradeDate, cmParams.UseCNNDayCount, TestCase.CaseType.Test, TestCase.GenerateType.BollingerBand, TestCase.OutputType.OutputStream);
                dataProcessor.ProcessData(testCase, 0);

                var msg = cnnClient.Predict(MarketData.CNNProcessing.CNNClient.Model.resnet50_20241024_270, testCase.LastStream);
                // The reply is cut from the first "-->" marker, and the class is read between "[["
                // and the next "]". Without the marker, IndexOf returns -1 and Substring throws,
                // so the catch logs it and returns false.
                msg = msg.Substring(msg.IndexOf("-->"));
                int result = int.Parse(Utility.BetweenString(msg, "[[", "]"));

                if (1 == result)
                {
                    cmCandidate.Score *= (1.0 + cmParams.UseCNNRewardPercentDecimal);
                    cmCandidate.CNNPrediction = true;
                }

                return true;
            }
            catch(Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Error encountered calling convolutional model at {0}.  Exception was {1}", cmParams.UseCNNHost, ex.ToString()));
                return false;
            }
        }

    }
}
