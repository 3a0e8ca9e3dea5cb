/*
 * Finds the close at which the summed gain or loss of the positions is zero, which is their
 * break-even price. The search first moves the price by 50% steps in one direction until the
 * gain/loss changes sign, then bisects between the last two prices. GetGainLoss sums Shares ×
 * (close − PurchasePrice) and yields null for mixed symbols or for a price dated before any trade.
 * IsZero treats null as zero, which ends the search at once. Only Close and Date of the returned
 * price are meaningful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.MarketDataModel;

namespace MarketData.DividendRiskParity
{
  public class EquilibriumGenerator
  {

    private EquilibriumGenerator() { }

    public static Price GenerateEquilibriumPrice(DividendRiskParityPositionCollection dividendRiskParityCollection, Price givenPrice)
    {
      double? lastLow = null;
      double? lastHigh = null;
      double? lastClose = null;
      double? lastValue = null;
      int sign = 0;
      int cnt = 0;



      if (dividendRiskParityCollection == null || dividendRiskParityCollection.Count == 0)
        return null;

      // The search adjusts Close on this clone, which becomes the returned price.
      Price tmpPrice = givenPrice.Clone();

      lastValue = GetGainLoss(tmpPrice, dividendRiskParityCollection);

      // Records the starting side: a loss means break-even lies above the given close.
      if (lastValue < 0)
        sign = -1;
      else
        sign = 1;

      // The loop exits only through IsZero and has no iteration cap.
      while (true)
      {
        if (IsZero(lastValue))
          break;
        else if (null == lastLow && null == lastHigh && lastValue < 0 && sign.Equals(-1))
        {
          lastClose = tmpPrice.Close;
          tmpPrice.Close = tmpPrice.Close + tmpPrice.Close / 2.0;
          ++cnt;
        }
        else if (null == lastLow && null == lastHigh && lastValue >= 0 && sign.Equals(1))
        {
          lastClose = tmpPrice.Close;
          tmpPrice.Close = tmpPrice.Close - tmpPrice.Close / 2.0;
          ++cnt;
        }
        else if (lastValue < 0)
        {
          lastLow = tmpPrice.Close;
          if (null == lastHigh)
            lastHigh = lastClose;
          tmpPrice.Close = (lastLow.Value + lastHigh.Value) / 2;
          lastClose = tmpPrice.Close;
          ++cnt;
        }
        else
        {
          lastHigh = tmpPrice.Close;
          if (null == lastLow)
            lastLow = lastClose;
          tmpPrice.Close = (lastHigh.Value + lastLow.Value) / 2;
          lastClose = tmpPrice.Close;
          ++cnt;
        }

        lastValue = GetGainLoss(tmpPrice, dividendRiskParityCollection);
      }

      // Every price field other than Close and Date is zeroed.
      tmpPrice.Open = 0;
      tmpPrice.High = 0;
      tmpPrice.Low = 0;
      tmpPrice.AdjClose = 0;
      tmpPrice.Volume = 0;
      return tmpPrice;
    }

    /// <summary>
    /// Null is returned when the positions span more than one distinct symbol. Null is also
    /// returned when any position traded after the price date, because its null terms make the
    /// total null through lifted arithmetic.
    /// </summary>
    private static double? GetGainLoss(Price price, DividendRiskParityPositionCollection dividendRiskParityCollection)
    {
      double? gainloss = null;

      List<string> Symbol = (from dividendRiskParityPosition in dividendRiskParityCollection.Cast<DividendRiskParityPosition>() select dividendRiskParityPosition.Symbol).Distinct().ToList();
      if (1 != Symbol.Count)
        return null;

      foreach (DividendRiskParityPosition dividendRiskParityPosition in dividendRiskParityCollection)
      {
        if (null == gainloss)
        {
          double? marketValue = GetMarketValue(price, dividendRiskParityPosition);
          double? cost = GetExposure(price, dividendRiskParityPosition);

          gainloss = marketValue - cost;
        }
        else
        {
          double? lastgainloss = gainloss;
          double? marketValue = GetMarketValue(price, dividendRiskParityPosition);
          double? cost = GetExposure(price, dividendRiskParityPosition);
          double? curgainloss = marketValue - cost;

          gainloss = lastgainloss + curgainloss;
        }
        if (null == gainloss)
          return null;
      }

      return gainloss;
    }

    private static double? GetMarketValue(Price price, DividendRiskParityPosition dividendRiskParityPosition)
    {
      if (null == price)
        return null;
      // A position bought after the price date has no value at that date.
      if (price.Date < dividendRiskParityPosition.TradeDate)
        return null;

      return dividendRiskParityPosition.Shares * price.Close;
    }

    private static double? GetExposure(Price price, DividendRiskParityPosition dividendRiskParityPosition)
    {
      if (null == price)
        return null;
      if (price.Date < dividendRiskParityPosition.TradeDate)
        return null;

      return dividendRiskParityPosition.Shares * dividendRiskParityPosition.PurchasePrice; 
    }

    /// <summary>
    /// A null gain/loss counts as zero, so the search stops instead of looping.
    /// </summary>
    private static bool IsZero(double? value)
    {
      if (null == value) return true;

      // Truncation makes any magnitude below 0.0001 zero: 0.00009 × 10000 = 0.9 → 0.
      int v = (int)(value * 10000); // No penny stock will have more decimals. This is to avoid infinite loop.

      if (0 == v) return true;

      return false;
    }
  }
}
