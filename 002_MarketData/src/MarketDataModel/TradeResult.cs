/*
 * Holds the settings and results of trading one symbol with a MACD setup. The settings are initial
 * cash, MACD setup, stop-loss threshold and stop-loss days. The results are cash, portfolio value,
 * gain/loss, ROI, holding-day statistics and the model trades. CompareTo orders results by
 * TotalGainLoss from highest to lowest, so sorting a list puts the largest gain first. ToString
 * renders a multi-line report with one line per trade, while GetShortHeader and ToShortString give
 * a single CSV line with ten matching columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
	public class TradeResult: IComparable 
	{
		public TradeResult(){}

		#region IComparable Members

		/// <summary>
		/// Throws unless obj is non-null and this instance is of obj's runtime type. Comparing
		/// other to this reverses the usual order, so results with gains of 100 and 250 sort as
		/// 250, then 100.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null || obj.GetType().IsInstanceOfType(this) == false)
				throw new Exception("Expected TradeResult");

			TradeResult other = (TradeResult) obj;
			return other.TotalGainLoss.CompareTo(this.TotalGainLoss);
		}

		#endregion

		#region Properties

		private double initialCash;
		public double InitialCash
		{
			get { return initialCash; }
			set { initialCash = value;  }
		}
		
        private MACDSetup macdSetup;
        public MACDSetup MACDSetup
        {
            get { return macdSetup; }
            set { macdSetup = value; }
        }

        private double stopLossThreshold;
        public double StopLossThreshold
		{
			get { return stopLossThreshold; }
			set { stopLossThreshold = value; }
		}

		/// <summary>
		/// This field and the three holding-day fields are stored as double but read as int, which
		/// truncates toward zero: 4.9 reads as 4.
		/// </summary>
		private double stopLossDays;
		public int StopLossDays
		{
			get { return (int)stopLossDays; }
			set { stopLossDays = value; }
		}

		private String symbol;
		public String Symbol
		{
			get { return symbol;}
			set { symbol = value; }
		}

		private String company;
		public String Company
		{
			get { return company; }
			set { company = value; }
		}

		private DateTime startDate;
		public DateTime StartDate
		{
			get { return startDate; }
			set { startDate = value;  }
		}

		private DateTime historicalDate;
		public DateTime HistoricalDate
		{
			get { return historicalDate; }
			set { historicalDate = value; }
		}

		private double availableCash;
		public double AvailableCash
		{
			get { return availableCash; }
			set { availableCash = value; }
		}
		
		private double totalPortfolioValue;
		public double TotalPortfolioValue
		{
			set { totalPortfolioValue = value; }
			get { return totalPortfolioValue; }
		}

		private double totalGainLoss;
		public double TotalGainLoss
		{
			get { return totalGainLoss; }
			set { totalGainLoss = value; }
		}

		private double roi;
		public double ROI
		{
			get { return roi; }
			set { roi = value; }
		}

		private double averageGainLoss;
		public double AverageGainLoss
		{
			set { averageGainLoss = value; }
			get { return averageGainLoss; }
		}

		private double averageHoldingDays;
		public int AverageHoldingDays
		{
			get { return (int)averageHoldingDays; }
			set { averageHoldingDays = value; }
		}

		private double minimumHoldingDays;
		public int MinimumHoldingDays
		{
			get { return (int)minimumHoldingDays; }
			set { minimumHoldingDays = value; }			
		}
	
		private double maximumHoldingDays;
		public int MaximumHoldingDays
		{
			get { return (int)maximumHoldingDays; }
			set { maximumHoldingDays = value; }
		}

		private List<ModelTrade> trades;
		public List<ModelTrade> Trades
		{
			set { trades = value; }
			get { return trades; }			
		}

		#endregion

		/// <summary>
		/// Dereferences MACDSetup and Trades, so both must be set first or a NullReferenceException
		/// follows. StopLossThreshold is scaled by 100 by hand, so 0.05 prints as 5%, while ROI
		/// uses the P format, which does its own scaling.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append("Company:'" + Company + "'").Append("\n");
			buffer.Append("Using "+ MACDSetup.ToString().AddQuotes()).Append("\n");
			buffer.Append("Using StopLoss:" + (StopLossThreshold * 100).ToString() + "%").Append("\n");
			buffer.Append("Using StopLossDays:" + StopLossDays.ToString()).Append("\n");
			buffer.Append("Using initial cash " + String.Format("{0:C}",InitialCash)).Append("\n");
			buffer.Append("Latest date for '" + Symbol + "' is " + StartDate.DateTimeToStringMMSDDSYYYY()).Append("\n");
			buffer.Append("Historical date is " + HistoricalDate.DateTimeToStringMMSDDSYYYY()).Append("\n");
			buffer.Append("Available Cash (Cash Available For Trading)=" + String.Format("{0:C}",AvailableCash).AddQuotes()).Append("\n");
			buffer.Append("Total Portfolio Value (Cash+Stock)=" + String.Format("{0:C}",TotalPortfolioValue).AddQuotes()).Append("\n");
			buffer.Append("Total Gain/Loss=" + String.Format("{0:C}",TotalGainLoss).AddQuotes()).Append("\n");
			buffer.Append("Return On Investment:" + String.Format("{0:P}",ROI)).Append("\n");
			buffer.Append("").Append("\n");
			buffer.Append("********* T R A D I N G   D E T A I L  *********").Append("\n");
			buffer.Append(ModelTrade.Header).Append("\n");
			for(int i=0; i< Trades.Count; i++) 
			{
				buffer.Append(Trades[i].ToString()).Append("\n"); 
			}
			return buffer.ToString();
		}

		public static string GetShortHeader()
		{
			return "Symbol,Company,MACD,Initial Cash,Start Date,Historical Date,Total Gain/Loss,Trade Count,Min Holding Days,Max Holding Days";
		}

		/// <summary>
		/// Writes ten fields in GetShortHeader's order; MACDSetup and Trades must be non-null.
		/// </summary>
		public string ToShortString() 
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(Symbol).Append(",");
			buffer.Append(Company.AddQuotes()).Append(",");
            buffer.Append(this.MACDSetup.ToString().AddQuotes()).Append(",");
            buffer.Append(String.Format("{0:C}",InitialCash).AddQuotes()).Append(",");
			buffer.Append(StartDate.DateTimeToStringMMHDDHYYYY()).Append(",");
			buffer.Append(HistoricalDate.DateTimeToStringMMHDDHYYYY()).Append(",");
			buffer.Append(String.Format("{0:C}",TotalGainLoss).AddQuotes()).Append(",");
			buffer.Append(Trades.Count).Append(",");
			buffer.Append(MinimumHoldingDays).Append(",");
			buffer.Append(MaximumHoldingDays);
			return buffer.ToString();
		}
	}	
}
