/*
 * Pulls company financial statements, currency rates and a latest quote from web sources and maps
 * them onto the model classes. Income statements and balance sheets come from one of two JSON
 * APIs. In the FinViz statement API, each line item is an array of strings aligned by index with a
 * Period End Date array. In the NASDAQ financials API, each row carries one value per numbered
 * header column. FinViz figures are multiplied by 1,000,000 and, for non-USD responses, by a rate
 * from CurrencyConversionDA; a missing rate is first fetched with GetCurrencyConversion and
 * stored. GetBalanceSheet tries NASDAQ first and falls back to FinViz. Failures are logged and end
 * in null or an empty list, not an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Newtonsoft.Json.Linq;
using System.IO.Compression;
using HtmlAgilityPack;


using MarketData.MarketDataModel;
using MarketData.Integration;
using MarketData.DataAccess;
using MarketData.Utils;

namespace MarketData.Helper
{
    public partial class MarketDataHelper
    {
        /// <summary>
        /// Get the income statements from Finviz
        /// </summary>
        public static List<IncomeStatement> GetIncomeStatementFinViz(string symbol, IncomeStatement.PeriodType periodType)
        {
            HttpNetResponse resp = null;
            // Currency every stored figure ends up in; statements reported in any other currency
            // are converted to it.
            string baseCurrency = "USD";
            try
            {
                List<IncomeStatement> incomeStatements = new List<IncomeStatement>();
                // Rates looked up during this call, keyed by period date. It stays empty for USD
                // responses, so their conversion stays 1.0.
                Dictionary<DateTime, CurrencyConversionElement> currencyConversionCache = new Dictionary<DateTime, CurrencyConversionElement>();
                StringBuilder req = new StringBuilder();
                // The symbol is lower-cased only in the URL and stored on each statement as passed
                // in. Annual maps to s=IA and every other period type to s=IQ.
                req.Append("https://finviz.com/api/statement.ashx?t=").Append(symbol.ToLower());
                if (IncomeStatement.PeriodType.Annual.Equals(periodType))
                    req.Append("&s=IA");
                else
                    req.Append("&s=IQ");
                string request = req.ToString();
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetIncomeStatementsFinViz {0}", request));
                resp = HttpNetRequest.GetRequestNoEncoding(request);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}:{1}", (int)resp.StatusCode, resp.StatusCode));
                // A failed request logs its ErrorMessage and returns null, so for this reader null
                // covers both transport and parse failures.
                if (!resp.Success)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetIncomeStatementsFinViz for {0} failed with {1}", request, resp.ErrorMessage));
                    return null;
                }
                // Stays USD when the JSON has no currency field, and then no conversion is done.
                string respCurrencyCode = "USD";
                JObject financeObj = JObject.Parse(resp.ResponseString);
                JToken jsonPath = null;
                if ((jsonPath = financeObj.SelectToken("currency")) != null)
                {
                    respCurrencyCode = jsonPath.ToObject<string>();
                }
                // Without a data object there is nothing to map, and the call returns null.
                if ((jsonPath = financeObj.SelectToken("data")) == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("", new object[] { }));
                    return null;
                }
                List<string> asOf = null;
                List<string> revenue = null;
                List<string> costOfRev = null;
                List<string> sga = null;
                List<string> grossProfit = null;
                List<string> operatingExpenses = null;
                List<string> randD = null;
                List<string> netinc = null;
                // Period End Date is the only required array. Its length sets how many statements
                // are built, and every other line item is read at the same index. A missing line
                // item leaves its list null and its property at the default.
                JToken jtoken = jsonPath["Period End Date"];
                if (jtoken == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("No IncomeStatemnt dates returned for {0}", symbol));
                    return null;
                }
                // ToObject converts the JSON array to strings; a value that is not an array
                // throws, and the catch returns null.
                asOf = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Revenue"];
                if (jtoken != null)
                    revenue = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Cost of Revenue"];
                if (jtoken != null)
                    costOfRev = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Selling, General and Administrative"];
                if (jtoken != null)
                    sga = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Gross Profit"];
                if (jtoken != null)
                    grossProfit = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Operating Expense"];
                if (jtoken != null)
                    operatingExpenses = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Research and Development"];
                if (jtoken != null)
                    randD = jtoken.ToObject<List<string>>();

                // This line item fills NetIncomeApplicableToCommonShares; no other FinViz line
                // item sets NetIncome here.
                jtoken = jsonPath["Income Avail. to Common Incl. Extraord."];
                if (jtoken != null)
                    netinc = jtoken.ToObject<List<string>>();
                // Example: dates [TTM, d1, d2] skip index 0 and build two statements from indexes
                // 1 and 2, reading revenue[1] and revenue[2].
                for (int i = 0; i < asOf.Count; i++)
                {
                    string label = asOf[i];
                    // The trailing-twelve-month column has no period-end date, so it is skipped
                    // before ParseDate sees it. The match ignores case.
                    if ("TTM".Equals(label, StringComparison.CurrentCultureIgnoreCase))
                        continue;

                    IncomeStatement istmt = new IncomeStatement();
                    istmt.Symbol = symbol;
                    istmt.Period = periodType;
                    istmt.AsOf = Utility.ParseDate(asOf[i]);
                    istmt.Modified = DateTime.Now;

                    double conversion = 1.0;
                    // Only for non-USD responses. If CurrencyConversionDA reports no max date for
                    // the pair at AsOf, that day's rates are fetched and inserted first. If the
                    // insert fails, the period is skipped, so the result can be shorter than the
                    // date array.
                    if (!baseCurrency.Equals(respCurrencyCode))
                    {
                        if (!CurrencyConversionDA.GetMaxDateForCurrency(respCurrencyCode, baseCurrency, istmt.AsOf).HasValue)
                        {
                            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("*********** Retrieving currency rates for {0} {1}",respCurrencyCode, istmt.AsOf.ToShortDateString()));
                            CurrencyConversionCollection entries = GetCurrencyConversion(respCurrencyCode, istmt.AsOf);
                            if (!CurrencyConversionDA.InsertCurrencyConversionRates(entries))
                            {
                                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("*********** No currency conversion from {0} to {1} for date {2}", 
                                    respCurrencyCode, baseCurrency, istmt.AsOf.ToShortDateString()));
                                continue;
                            }
                        }
                        // The rate read back is cached under AsOf. Dictionary.Add throws when two
                        // periods share a date, and the catch then makes the whole call return
                        // null.
                        CurrencyConversionElement conv = CurrencyConversionDA.GetCurrencyConversionMaxDate(respCurrencyCode, baseCurrency, istmt.AsOf);
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("************ Currency conversion for IncomeStatement : {0} to {1} for date {2} multiplier {3}",
                            respCurrencyCode, baseCurrency, istmt.AsOf.ToShortDateString(), Utility.FormatNumber(conv.UnitsPerSource, 6))) ;
                        currencyConversionCache.Add(istmt.AsOf, conv);
                    }

                    // Example: a EUR response with a cached UnitsPerSource of 1.1 turns a parsed
                    // 12.5 into 12.5 × 1,000,000 × 1.1 = 13,750,000. A USD response finds no cache
                    // entry and keeps 1.0.
                    conversion = (currencyConversionCache.ContainsKey(istmt.AsOf) ? currencyConversionCache[istmt.AsOf].UnitsPerSource : conversion);

                    // Each Count > i check guards against line items shorter than the date array;
                    // later periods then keep the field at its default.
                    if (revenue != null && revenue.Count > i)
                        istmt.TotalRevenue = FeedParser.ParseValue(revenue[i]) * 1000000 * conversion;
                    if (costOfRev != null && costOfRev.Count > i)
                        istmt.CostOfRevenue = FeedParser.ParseValue(costOfRev[i]) * 1000000 * conversion;
                    if (sga != null && sga.Count > i)
                        istmt.SGA = FeedParser.ParseValue(sga[i]) * 1000000 * conversion;
                    if (grossProfit != null && grossProfit.Count > i)
                        istmt.GrossProfit = FeedParser.ParseValue(grossProfit[i]) * 1000000 * conversion;
                    if (operatingExpenses != null && operatingExpenses.Count > i)
                        istmt.OperatingExpenses = FeedParser.ParseValue(operatingExpenses[i]) * 1000000 * conversion;
                    if (randD != null && randD.Count > i)
                        istmt.ResearchAndDevelopment = FeedParser.ParseValue(randD[i]) * 1000000 * conversion;
                    if (netinc != null && netinc.Count > i)
                        istmt.NetIncomeApplicableToCommonShares = FeedParser.ParseValue(netinc[i]) * 1000000 * conversion;

                    incomeStatements.Add(istmt);
                }
                return incomeStatements;
            }
            catch (Exception ex)
            {
                // Any parse, lookup or conversion exception drops the statements built so far and
                // returns null.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetIncomeStatementFinViz Symbol:{0} Exception:{1}", symbol, ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Get Income Statement from NASDAQ WEBSITE
        /// </summary>
        public static List<IncomeStatement> GetIncomeStatementNASDAQ(string symbol, IncomeStatement.PeriodType periodType)
        {
            // HTTP failures and missing or unexpected tables return this empty list, and only an
            // exception returns null. GetBalanceSheet treats both the same way, but other callers
            // must check for both.
            List<IncomeStatement> incomeStatements = new List<IncomeStatement>();
            HttpNetResponse resp = null;
            MemoryStream ms = null;
            // Every NASDAQ figure is multiplied by this, and no currency conversion is applied.
            double conversion = 1000.0;
            try
            {
                StringBuilder req = new StringBuilder();
                // The symbol goes into the path unchanged. Annual requests add no query string,
                // and every other period type adds frequency=2.
                req.Append("https://api.nasdaq.com/api/company/").Append(symbol).Append("/financials");
                if (periodType.Equals(IncomeStatement.PeriodType.Annual))
                    req.Append("");
                else
                    req.Append("?frequency=2");
                string request = req.ToString();
                resp = HttpNetRequest.GetRequestNoEncodingV4(request);
                if (!resp.Success)
                    return incomeStatements;
                byte[] gzipString = Encoding.ASCII.GetBytes(resp.ResponseString);
                JObject financeObj = JObject.Parse(resp.ResponseString);
                JToken jsonPath = null;
                // The headers object must exist; without it, the API's message field, if present,
                // is logged as the reason.
                if ((jsonPath = financeObj.SelectToken("data.incomeStatementTable.headers")) == null)
                {
                    string emessage = "unknown";
                    jsonPath = financeObj.SelectToken("message");
                    if (jsonPath != null)
                        emessage = jsonPath.ToString();
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("***** Response contains no headers for symbol:{0} for request:{1}, Reason:{2}", 
                        symbol, request, emessage));
                    return incomeStatements;
                }
                JObject headers = (JObject)jsonPath;
                // headers holds value1 as the row-label column plus one entry per period, so there
                // are Count - 1 periods. Example: value1 to value5 give 4 periods, read from
                // value2 to value5.
                int nstatements = headers.Count - 1;
                string fieldVal = headers["value1"].ToString();
                // value1 names the column kind. A quarterly table returned for an annual request,
                // or the reverse, is rejected with an empty list. A missing value1 throws and
                // gives null.
                if ((periodType.Equals(IncomeStatement.PeriodType.Annual) && !fieldVal.Equals("Period Ending:")) ||
                    (periodType.Equals(IncomeStatement.PeriodType.Quarterly) && !fieldVal.Equals("Quarterly Ending:")))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("***** Response contains unexpected header for symbol:{0} for request:{1}",
                        symbol, request));
                    return incomeStatements;
                }
                // Period columns are value2 through value(n+1). The column of each kept statement
                // is recorded so statement j in the list pairs with column value(columns[j]) below.
                List<int> columns = new List<int>();
                for (int i = 2; i < (nstatements + 2); i++)
                {
                    IncomeStatement istmt = new IncomeStatement();
                    string valueindex = "value" + i.ToString();
                    jsonPath = financeObj.SelectToken("data.incomeStatementTable.headers." + valueindex);
                    // Missing or blank header cells are skipped, and their column is not recorded,
                    // so row values in that column are never read.
                    if (jsonPath == null)
                        continue;
                    string asOf = jsonPath.ToString();
                    if (string.IsNullOrEmpty(asOf))
                        continue;
                    istmt.AsOf = Utility.ParseDate(asOf);
                    // The NASDAQ readers store the symbol upper-cased, while the FinViz readers
                    // keep it as passed in.
                    istmt.Symbol = symbol.ToUpper();
                    istmt.Period = periodType;
                    incomeStatements.Add(istmt);
                    columns.Add(i);
                }

                // Without rows, the statements are returned with only Symbol, Period and AsOf set.
                jsonPath = financeObj.SelectToken("data.incomeStatementTable.rows");
                if (jsonPath == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("***** Data comtains no rows symbol:{0} for request:{1}",
                        symbol, request));
                    return incomeStatements;
                }

                JArray rows = (JArray)jsonPath;
                for (int i = 0; i < rows.Count; i++)
                {
                    JObject row = (JObject)rows[i];
                    // A row without value1 makes ToString throw here, and the catch then returns
                    // null for the whole call.
                    string fieldname = row.SelectToken("value1").ToString();
                    if (fieldname == null)
                        continue;
                    // Labels are matched exactly and case-sensitively. Unlisted labels are
                    // ignored, and several listed ones set nothing.
                    if ("Total Revenue".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            // The cell is read from the recorded column of statement j. A row
                            // missing that cell yields a null token, and the call ends with null.
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].TotalRevenue = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Cost of Revenue".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].CostOfRevenue = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Gross Profit".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].GrossProfit = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Operating Expenses".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].OperatingExpenses = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Research and Development".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].ResearchAndDevelopment = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Sales, General and Admin.".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].SGA = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Non-Recurring Items".Equals(fieldname))
                    {
                        // We are dealing with operating income breakdowns
                    }
                    else if ("Other Operating Items".Equals(fieldname))
                    {
                        // Also writes OperatingExpenses, so whichever of this row and the
                        // Operating Expenses row comes later in the array decides the value.
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].OperatingExpenses = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Operating Income".Equals(fieldname))
                    {
                        // We are dealing with operating income breakdowns
                    }
                    else if ("Add'l income/expense items".Equals(fieldname))
                    {
                        // dealing with income breakdown after taxes
                    }
                    else if ("Earnings Before Interest and Tax".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].EBIT = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Interest Expense".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].InterestExpense = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Earnings Before Tax".Equals(fieldname))
                    {
                    }
                    else if ("Income Tax".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].IncomeTaxExpense = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Minority Interest".Equals(fieldname))
                    {
                    }
                    else if ("Equity Earnings/Loss Unconsolidated Subsidiary".Equals(fieldname))
                    {
                    }
                    else if ("Net Income-Cont. Operations".Equals(fieldname))
                    {
                    }
                    else if ("Net Income".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].NetIncome = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                    else if ("Net Income Applicable to Common Shareholders".Equals(fieldname))
                    {
                        for (int j = 0; j < incomeStatements.Count; j++)
                        {
                            JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                            incomeStatements[j].NetIncomeApplicableToCommonShares = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        }
                    }
                }
                return incomeStatements;
            }
            catch (Exception exp)
            {
                // The partly filled list is dropped and null returned; the finally block still
                // disposes the response.
                MDTrace.WriteLine(LogLevel.DEBUG, exp.ToString());
                return null;
            }
            finally
            {
                if (resp != null)
                    resp.Dispose();
                if (ms != null)
                {
                    ms.Close();
                    ms.Dispose();
                }
            }
        }

        /// <summary>
        /// Get Balance Sheet from NASDAQ WEBSITE
        /// </summary>
        public static List<BalanceSheet> GetBalanceSheetNASDAQ(string symbol, BalanceSheet.PeriodType periodType)
        {
            List<BalanceSheet> balanceSheets = new List<BalanceSheet>();
            HttpNetResponse resp = null;
            // NASDAQ reports figures in thousands, as on the income statement.
            double conversion = 1000.0;
            try
            {
                StringBuilder req = new StringBuilder();
                req.Append("https://api.nasdaq.com/api/company/").Append(symbol).Append("/financials");
                // Same URL and period mapping as the NASDAQ income reader; only the table read
                // below differs.
                if (periodType.Equals(BalanceSheet.PeriodType.Annual))
                    req.Append("");
                else
                    req.Append("?frequency=2");
                string request = req.ToString();
                resp = HttpNetRequest.GetRequestNoEncodingV4(request);
                if (!resp.Success)
                    return balanceSheets;
                JObject financeObj = JObject.Parse(resp.ResponseString);
                JToken jsonPath = null;
                // Same header checks as the income statement reader, applied to
                // data.balanceSheetTable.
                if ((jsonPath = financeObj.SelectToken("data.balanceSheetTable.headers")) == null)
                {
                    string emessage = "unknown";
                    jsonPath = financeObj.SelectToken("message");
                    if (jsonPath != null)
                        emessage = jsonPath.ToString();
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("***** Response contains no headers for symbol:{0} for request:{1}, Reason:{2}",
                        symbol, request, emessage));
                    return balanceSheets;
                }
                JObject headers = (JObject)jsonPath;
                // As with the income table, value1 is the label column and the remaining header
                // entries are period columns.
                int nstatements = headers.Count - 1;
                string fieldVal = headers["value1"].ToString();
                if ((periodType.Equals(BalanceSheet.PeriodType.Annual) && !fieldVal.Equals("Period Ending:")) ||
                    (periodType.Equals(BalanceSheet.PeriodType.Quarterly) && !fieldVal.Equals("Quarterly Ending:")))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("***** Response contains unexpected header for symbol:{0} for request:{1}",
                        symbol, request));
                    return balanceSheets;
                }
                List<int> columns = new List<int>();
                for (int i = 2; i < (nstatements + 2); i++)
                {
                    BalanceSheet bsheet = new BalanceSheet();
                    jsonPath = financeObj.SelectToken("data.balanceSheetTable.headers.value" + i.ToString());
                    // A missing or blank header cell skips that column, keeping sheets and columns
                    // aligned by index.
                    if (jsonPath == null || string.IsNullOrEmpty(jsonPath.ToString()))
                        continue;
                    bsheet.AsOf = Utility.ParseDate(jsonPath.ToString());
                    bsheet.Symbol = symbol.ToUpper();
                    bsheet.Period = periodType;
                    balanceSheets.Add(bsheet);
                    columns.Add(i);
                }
                jsonPath = financeObj.SelectToken("data.balanceSheetTable.rows");
                // Without rows, the sheets keep only Symbol, Period and AsOf.
                if (jsonPath == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("***** Data comtains no rows symbol:{0} for request:{1}",
                        symbol, request));
                    return balanceSheets;
                }
                JArray rows = (JArray)jsonPath;
                for (int i = 0; i < rows.Count; i++)
                {
                    JObject row = (JObject)rows[i];
                    // Every row must carry value1; a row without it throws, and the call returns
                    // null.
                    string fieldname = row.SelectToken("value1").ToString();
                    for (int j = 0; j < balanceSheets.Count; j++)
                    {
                        JToken jtoken = row.SelectToken("value" + columns[j].ToString());
                        // Every cell is parsed before its label is matched. A missing cell in any
                        // row, mapped or not, therefore ends the call with null.
                        double value = Utility.ParseCurrency(jtoken.ToString()) * conversion;
                        // Labels map to fields by exact match. For example, Fixed Assets fills
                        // PropertyPlantAndEquipment and Total Equity fills TotalStockHolderEquity.
                        // Unmatched labels change nothing, and a repeated label overwrites the
                        // earlier value.
                        switch (fieldname)
                        {
                            case "Cash and Cash Equivalents": balanceSheets[j].CashAndCashEquivalents = value; break;
                            case "Inventory": balanceSheets[j].Inventory = value; break;
                            case "Total Current Assets": balanceSheets[j].TotalCurrentAssets = value; break;
                            case "Fixed Assets": balanceSheets[j].PropertyPlantAndEquipment = value; break;
                            case "Goodwill": balanceSheets[j].Goodwill = value; break;
                            case "Intangible Assets": balanceSheets[j].IntangibleAssets = value; break;
                            case "Total Assets": balanceSheets[j].TotalAssets = value; break;
                            case "Total Current Liabilities": balanceSheets[j].TotalCurrentLiabilities = value; break;
                            case "Long-Term Debt": balanceSheets[j].LongTermDebt = value; break;
                            case "Other Liabilities": balanceSheets[j].OtherLiabilities = value; break;
                            case "Deferred Liability Charges": balanceSheets[j].DeferredLongTermLiabilities = value; break;
                            case "Minority Interest": balanceSheets[j].MinorityInterest = value; break;
                            case "Total Liabilities": balanceSheets[j].TotalLiabilities = value; break;
                            case "Total Equity": balanceSheets[j].TotalStockHolderEquity = value; break;
                        }
                    }
                }
                return balanceSheets;
            }
            catch (Exception exp)
            {
                // Sheets built before the exception are dropped, and null is returned.
                MDTrace.WriteLine(LogLevel.DEBUG, exp.ToString());
                return null;
            }
            finally
            {
                if (resp != null)
                    resp.Dispose();
            }
        }

        /// <summary>        
        /// Use NASDAQ preferentially followed by finviz;
        /// </summary>
        public static List<BalanceSheet> GetBalanceSheet(string symbol, BalanceSheet.PeriodType periodType)
        {
            List<BalanceSheet> balanceSheets = null;
            // NASDAQ gives null on an exception and an empty list on a failed request or a missing
            // or unexpected table; both lead to FinViz.
            balanceSheets = GetBalanceSheetNASDAQ(symbol, periodType);
            if (balanceSheets != null && balanceSheets.Count > 0)
                return balanceSheets;
            // The FinViz result is returned as it is, so the caller can still get null or an empty
            // list.
            balanceSheets = GetBalanceSheetFinViz(symbol, periodType);
            return balanceSheets;
        }

        /// <summary>
        /// Get the balance sheet from FinViz
        /// </summary>
        public static List<BalanceSheet> GetBalanceSheetFinViz(string symbol, BalanceSheet.PeriodType periodType)
        {
            HttpNetResponse resp = null;
            string baseCurrency = "USD";
            try
            {
                List<BalanceSheet> balanceSheets = new List<BalanceSheet>();
                Dictionary<DateTime, CurrencyConversionElement> currencyConversionCache = new Dictionary<DateTime, CurrencyConversionElement>();
                StringBuilder req = new StringBuilder();
                // Annual maps to s=BA and every other period type to s=BQ; the symbol is
                // lower-cased only in the URL.
                req.Append("https://finviz.com/api/statement.ashx?t=").Append(symbol.ToLower());
                if (BalanceSheet.PeriodType.Annual.Equals(periodType))
                    req.Append("&s=BA");
                else
                    req.Append("&s=BQ");
                string request = req.ToString();
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetBalanceSheetFinViz {0}", request));
                resp = HttpNetRequest.GetRequestNoEncoding(request);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}:{1}", (int)resp.StatusCode, resp.StatusCode));                
                // A failed request returns null, as does any exception below.
                if (!resp.Success)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetBalanceSheetFinViz for {0} failed with {1}", request, resp.ErrorMessage));
                    return null;
                }
                // Defaults to USD when no currency field is present, and then figures are only
                // scaled.
                string respCurrencyCode = "USD";
                JObject financeObj = JObject.Parse(resp.ResponseString);
                JToken jsonPath = null;
                if ((jsonPath = financeObj.SelectToken("currency")) != null)
                {
                    respCurrencyCode = jsonPath.ToObject<string>();
                }
                if ((jsonPath = financeObj.SelectToken("data")) == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("", new object[] { }));
                    return null;
                }
                List<string> asOf = null;
                List<string> longtermdebt = null;
                List<string> totalcurrentassets = null;
                List<string> totalliabilities = null;
                List<string> totalassets = null;
                List<string> goodwill = null;
                List<string> propertyplantequip = null;
                List<string> cashandequiv = null;
                List<string> totalinventory = null;
                List<string> intangibles = null;
                List<string> totalcurliabilities = null;
                List<string> otherliabilities = null;
                List<string> stockHolderEquity = null;
                // Period End Date drives the loop, as in the income reader, and each other line
                // item is read at the same index. Here no TTM label is skipped, so every date
                // label goes through ParseDate.
                JToken jtoken = jsonPath["Period End Date"];
                if (jtoken == null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("No BalanceSheet dates returned for {0}", symbol));
                    return null;
                }
                asOf = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Long Term Debt"];
                if (jtoken != null)
                    longtermdebt = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Current Assets"];
                if (jtoken != null)
                    totalcurrentassets = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Liabilities"];
                if (jtoken != null)
                    totalliabilities = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Assets"];
                if (jtoken != null)
                    totalassets = jtoken.ToObject<List<string>>();
                // Source labels differ from model names: Goodwill, Net fills Goodwill and
                // Property, Plant And Equipment - Net fills PropertyPlantAndEquipment below.
                jtoken = jsonPath["Goodwill, Net"];
                if (jtoken != null)
                    goodwill = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Property, Plant And Equipment - Net"];
                if (jtoken != null)
                    propertyplantequip = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Cash and Equivalents"];
                if (jtoken != null)
                    cashandequiv = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Inventory"];
                if (jtoken != null)
                    totalinventory = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Intangibles, Net"];
                if (jtoken != null)
                    intangibles = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Current Liabilities"];
                if (jtoken != null)
                    totalcurliabilities = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Other Liabilities"];
                if (jtoken != null)
                    otherliabilities = jtoken.ToObject<List<string>>();
                jtoken = jsonPath["Total Equity"];
                if (jtoken != null)
                    stockHolderEquity = jtoken.ToObject<List<string>>();

                for (int i = 0; i < asOf.Count; i++)
                {
                    BalanceSheet bsheet = new BalanceSheet();
                    bsheet.Symbol = symbol;
                    bsheet.Period = periodType;
                    bsheet.AsOf = Utility.ParseDate(asOf[i]);
                    // FinViz sheets get a Modified time, and the NASDAQ reader leaves Modified
                    // unset.
                    bsheet.Modified = DateTime.Now;

                    double conversion = 1.0;
                    // Same conversion steps as the FinViz income reader. A period whose rates
                    // cannot be stored is skipped, and a repeated AsOf makes Add throw and the
                    // call return null.
                    if (!baseCurrency.Equals(respCurrencyCode))
                    {
                        if (!CurrencyConversionDA.GetMaxDateForCurrency(respCurrencyCode, baseCurrency, bsheet.AsOf).HasValue)
                        {
                            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("*********** Retrieving currency rates for {0} {1}", respCurrencyCode, bsheet.AsOf.ToShortDateString()));                            
                            CurrencyConversionCollection entries = GetCurrencyConversion(respCurrencyCode, bsheet.AsOf);
                            if (!CurrencyConversionDA.InsertCurrencyConversionRates(entries))
                            {
                                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("*********** No currency conversion from {0} to {1} for date {2}",
                                    respCurrencyCode, baseCurrency, bsheet.AsOf.ToShortDateString()));
                                continue;
                            }
                        }
                        CurrencyConversionElement conv = CurrencyConversionDA.GetCurrencyConversionMaxDate(respCurrencyCode, baseCurrency, bsheet.AsOf);
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("************ Currency conversion for BalanceSheet : {0} to {1} for date {2} multiplier {3}",
                            respCurrencyCode, baseCurrency, bsheet.AsOf.ToShortDateString(), Utility.FormatNumber(conv.UnitsPerSource, 6)));
                        currencyConversionCache.Add(bsheet.AsOf, conv);
                    }

                    conversion = (currencyConversionCache.ContainsKey(bsheet.AsOf) ? currencyConversionCache[bsheet.AsOf].UnitsPerSource : conversion);

                    // Each figure is multiplied by 1,000,000 and the period's rate. Line items
                    // shorter than the date array leave later sheets' fields at their defaults.
                    if (longtermdebt != null && longtermdebt.Count > i)
                        bsheet.LongTermDebt = FeedParser.ParseValue(longtermdebt[i]) * 1000000 * conversion;
                    if (totalcurrentassets != null && totalcurrentassets.Count > i)
                        bsheet.TotalCurrentAssets = FeedParser.ParseValue(totalcurrentassets[i]) * 1000000 * conversion;
                    if (totalliabilities != null && totalliabilities.Count > i)
                        bsheet.TotalLiabilities = FeedParser.ParseValue(totalliabilities[i]) * 1000000 * conversion;
                    if (totalassets != null && totalassets.Count > i)
                        bsheet.TotalAssets = FeedParser.ParseValue(totalassets[i]) * 1000000 * conversion;
                    if (goodwill != null && goodwill.Count > i)
                        bsheet.Goodwill = FeedParser.ParseValue(goodwill[i]) * 1000000 * conversion;
                    if (propertyplantequip != null && propertyplantequip.Count > i)
                        bsheet.PropertyPlantAndEquipment = FeedParser.ParseValue(propertyplantequip[i]) * 1000000 * conversion;
                    if (cashandequiv != null && cashandequiv.Count > i)
                        bsheet.CashAndCashEquivalents = FeedParser.ParseValue(cashandequiv[i]) * 1000000 * conversion;
                    if (totalinventory != null && totalinventory.Count > i)
                        bsheet.Inventory = FeedParser.ParseValue(totalinventory[i]) * 1000000 * conversion;
                    if (intangibles != null && intangibles.Count > i)
                        bsheet.IntangibleAssets = FeedParser.ParseValue(intangibles[i]) * 1000000 * conversion;
                    if (totalcurliabilities != null && totalcurliabilities.Count > i)
                        bsheet.TotalCurrentLiabilities = FeedParser.ParseValue(totalcurliabilities[i]) * 1000000 * conversion;
                    if (otherliabilities != null && otherliabilities.Count > i)
                        bsheet.OtherLiabilities = FeedParser.ParseValue(otherliabilities[i]) * 1000000 * conversion;
                    if (stockHolderEquity != null && stockHolderEquity.Count > i)
                        bsheet.TotalStockHolderEquity = FeedParser.ParseValue(stockHolderEquity[i]) * 1000000 * conversion;



                    balanceSheets.Add(bsheet);
                }
                return balanceSheets;
            }
            catch (Exception ex)
            {
                // Any exception discards the sheets built so far and returns null.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetBalanceSheetFinViz Symbol:{0} Exception:{1}", symbol, ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Get the rates of a currency against the others on a date from x-rates.com
        /// </summary>
        public static CurrencyConversionCollection GetCurrencyConversion(string sourceCurrency, DateTime asOf)
        {
            HttpNetResponse resp = null;
            try
            {
                CurrencyConversionCollection entries = new CurrencyConversionCollection();
                StringBuilder req = new StringBuilder();
                // Asks for the value of one unit of sourceCurrency on asOf, with the date
                // formatted by Utility.DateTimeToStringYYYYHMMHDD.
                req.Append("https://www.x-rates.com/historical/?from=").Append(sourceCurrency);
                req.Append("&amount=1&date=").Append(Utility.DateTimeToStringYYYYHMMHDD(asOf));
                string request = req.ToString();
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetCurrencyConversion {0}", request));
                resp = HttpNetRequest.GetRequest(request);
                // A failed request gives null, while a page without the expected table gives an
                // empty collection.
                if (!resp.Success)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetCurrencyConversion for {0} failed with {1}", request, resp.ErrorMessage));
                    return null;
                }
                HtmlDocument htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(resp.ResponseString);
                // Each row: currency name, units of it per source unit, source units per unit of it.
                HtmlNodeCollection rows = htmlDocument.DocumentNode.SelectNodes("//table[contains(@class,'tablesorter')]//tr");
                if (rows == null)
                    return entries;
                foreach (HtmlNode row in rows)
                {
                    HtmlNodeCollection cells = row.SelectNodes("td");
                    // Rows without at least three td cells are skipped.
                    if (cells == null || cells.Count < 3)
                        continue;
                    // The rate cell must hold a link, because the destination code is taken from
                    // its href.
                    HtmlNode link = cells[1].SelectSingleNode(".//a");
                    if (link == null)
                        continue;
                    string href = HtmlEntity.DeEntitize(link.GetAttributeValue("href", ""));
                    // Everything after the first "to=" becomes the code. Example: an href ending
                    // in ?from=EUR&to=JPY gives JPY.
                    int index = href.IndexOf("to=");
                    if (index < 0)
                        continue;
                    CurrencyConversionElement element = new CurrencyConversionElement();
                    // .Date drops the time of day, so every element from one call carries the same
                    // midnight date.
                    element.AsOf = asOf.Date;
                    element.SourceCurrency = sourceCurrency;
                    element.DestinationCurrency = href.Substring(index + 3);
                    element.DestinationCurrencyName = HtmlEntity.DeEntitize(cells[0].InnerText).Trim();
                    // The FinViz readers multiply by this value when converting into USD.
                    element.UnitsPerSource = Utility.ParseCurrency(cells[1].InnerText.Trim());
                    element.SourcePerUnit = Utility.ParseCurrency(cells[2].InnerText.Trim());
                    entries.Add(element);
                }
                return entries;
            }
            catch (Exception ex)
            {
                // Exceptions, including parse failures in a cell, return null rather than the
                // entries read so far.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetCurrencyConversion Currency:{0} Exception:{1}", sourceCurrency, ex.ToString()));
                return null;
            }
            finally
            {
                if (resp != null)
                    resp.Dispose();
            }
        }

        /// <summary>
        /// Get the latest price from NASDAQ WEBSITE
        /// </summary>
        public static Price GetLatestPrice(string symbol)
        {
            HttpNetResponse resp = null;
            try
            {
                StringBuilder req = new StringBuilder();
                // Asks the NASDAQ quote endpoint for the stock asset class, and reads only
                // data.primaryData.lastSalePrice.
                req.Append("https://api.nasdaq.com/api/quote/").Append(symbol).Append("/info?assetclass=stocks");
                string request = req.ToString();
                resp = HttpNetRequest.GetRequestNoEncodingV4(request);
                if (!resp.Success)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetLatestPrice for {0} failed with {1}", request, resp.ErrorMessage));
                    return null;
                }
                JObject quoteObj = JObject.Parse(resp.ResponseString);
                JToken jsonPath = quoteObj.SelectToken("data.primaryData.lastSalePrice");
                // A missing price, or one that Utility.ParseCurrency turns into NaN, yields null
                // instead of a Price.
                if (jsonPath == null || double.IsNaN(Utility.ParseCurrency(jsonPath.ToString())))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("***** No last sale price for symbol:{0} for request:{1}", symbol, request));
                    return null;
                }
                Price price = new Price();
                price.Symbol = symbol.ToUpper();
                // Date is today's local date, not a time from the response. Close is the only
                // price field set, and the other Price fields keep their defaults.
                price.Date = DateTime.Today;
                price.Close = Utility.ParseCurrency(jsonPath.ToString());
                return price;
            }
            catch (Exception ex)
            {
                // Parse or network exceptions are logged and end in null; the finally block still
                // disposes the response.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetLatestPrice Symbol:{0} Exception:{1}", symbol, ex.ToString()));
                return null;
            }
            finally
            {
                if (resp != null)
                    resp.Dispose();
            }
        }
    }
}
