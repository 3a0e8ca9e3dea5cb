/*
 * Turns SEC insider filing HTML into InsiderTransaction records. A single shared instance,
 * obtained through GetInstance, fills a static map of one-letter transaction codes to descriptions
 * when it is constructed. The batch Parse hands each filing's text and metadata to the per-filing
 * Parse. That method loads the HTML, takes the reporting person's name from the table that begins
 * with the name heading, and gathers every 11-cell table row into keyed dictionaries. It then
 * turns each dictionary into a transaction, skipping rows with no usable ownership form, date or
 * acquired/disposed flag, and stores disposals as negative quantities.
 */
using HtmlAgilityPack;
using MarketData.MarketDataModel;
using MarketDataLib.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MarketData.Helper
{
    public class InsiderTransactionsParser
    {
        #region member variables
        /// <summary>
        /// Static, so every lookup in the per-filing Parse sees the codes loaded by the first
        /// constructor call; TryAdd leaves existing keys untouched, so a repeat fill adds nothing.
        /// </summary>
        static private ConcurrentDictionary<string, string> transactionCodes = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Created lazily under the lock in GetInstance and stays null until the first call.
        /// </summary>
        private static InsiderTransactionsParser instance = null;
        #endregion

        #region constructors and class builders
        /// <summary>
        /// Private, so instances are created only through GetInstance.
        /// </summary>
        private InsiderTransactionsParser()
        {
            BuildTransactionCodes();
        }
        #endregion


        #region Public methods

        // thread safe instance manager
        public static InsiderTransactionsParser GetInstance()
        {
            // Locking on the type object serializes first-time creation, so concurrent first
            // callers cannot each build their own instance and all receive the same one.
            lock (typeof(InsiderTransactionsParser))
            {
                if (instance == null)
                    instance = new InsiderTransactionsParser();
                return instance;
            }
        }

        public InsiderTransactions Parse(SECFilings secFilings)
        {
            try
            {
                InsiderTransactions insiderTransactions = new InsiderTransactions();
                // Null or empty input yields an empty collection rather than null, so callers can
                // iterate the result without a check.
                if (secFilings == null || secFilings.Count == 0)
                    return insiderTransactions;

                foreach (SECFiling secFiling in secFilings)
                {
                    InsiderTransactions transactions = Parse(
                        secFiling.FormText,
                        secFiling.Symbol,
                        secFiling.SECAccessionNumber,
                        secFiling.Form,
                        secFiling.FilingDate);
                    // The per-filing Parse returns null when a document lacks the expected tables
                    // or throws, so such results are skipped here rather than added.
                    if (transactions != null && transactions.Count > 0)
                        insiderTransactions.AddRange(transactions);
                }
                return insiderTransactions;
            }
            catch (Exception ex)
            {
                // Any exception from the loop is logged and turned into an empty collection, which
                // discards transactions already gathered from earlier filings in the same batch.
                MDTrace.WriteLine(LogLevel.DEBUG, $"Parse SECFiling got exception {ex.ToString()}");
                return new InsiderTransactions();
            }
        }
        public InsiderTransactions Parse(string strHtml, string symbol, string secAccessionNumber, string form, DateTime filingDate)
        {
            try
            {
                InsiderTransactions insiderTransactions = new InsiderTransactions();

                // Missing text returns null, unlike the batch overload, which returns an empty
                // collection for missing input.
                if (strHtml == null)
                    return null;

                // we won't need to traverse thru all tables, instead, we will only focus on specific tables, and only those rows
                List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
                string name = null;

                // load entire document then locate tables
                byte[] byteArray = Encoding.ASCII.GetBytes(strHtml);
                MemoryStream stream = new MemoryStream(byteArray);
                HtmlDocument htmlDocument = new HtmlDocument();
                htmlDocument.Load(stream);
                // SelectNodes gives null rather than an empty collection when nothing matches,
                // hence the null check before the count test.
                HtmlNodeCollection tables = htmlDocument.DocumentNode.SelectNodes("//table");

                // Documents with fewer than five tables are treated as not having the expected
                // layout, and no transactions are produced.
                if (tables == null || tables.Count < 5)
                    return null;

                // get name from a fixed table
                HtmlNode nameTable = FindTable(tables, "1. Name and Address of Reporting Person");
                if (nameTable == null)
                    return null;
                HtmlNodeCollection nameTableRows = nameTable.SelectNodes(".//tr");
                // Row 0 of the name table holds the heading that FindTable matched and row 1 holds
                // the name, so at least two rows are needed.
                if (nameTableRows.Count < 2)
                    return null;

                name = ApplyNameCase(nameTableRows[1].InnerText);

                // Get relevant table data and store them in a work list( dictionaries)
                for (int i = 0; i < tables.Count; i++)
                {
                    // Every table is scanned, the name table included; rows that do not have
                    // exactly 11 cells drop out below.
                    HtmlNodeCollection tableRows = tables[i].SelectNodes(".//tr");
                    if (tableRows == null)
                        continue;
                    foreach (HtmlNode tableRow in tableRows)
                    {
                        HtmlNodeCollection cellCollection = tableRow.SelectNodes(".//td");
                        if (cellCollection == null || cellCollection.Count == 0)
                            continue;

                        // for now, this expected number
                        if (cellCollection.Count == 11)
                        {
                            // Only cells 0, 1, 3, 5, 6, 7 and 9 are kept; the other four cells of
                            // the row are ignored. InnerHtml is stored rather than text, so
                            // Sections.GetSections receives each cell's markup.
                            Dictionary<string, string> dictionary = new Dictionary<string, string>();
                            dictionary.Add("Title of Security", cellCollection[0].InnerHtml);
                            dictionary.Add("Transaction Date", cellCollection[1].InnerHtml);
                            dictionary.Add("Transaction Code", cellCollection[3].InnerHtml);
                            dictionary.Add("Securities Acquired or Disposed", cellCollection[5].InnerHtml);
                            dictionary.Add("Acquired or Disposed", cellCollection[6].InnerHtml);
                            dictionary.Add("Price", cellCollection[7].InnerHtml);
                            dictionary.Add("Ownership Form", cellCollection[9].InnerHtml);
                            rows.Add(dictionary);
                        }
                    }
                }

                // traverse tables from fixed tables from worklist
                int rowNumber = 0;
                foreach (Dictionary<string, string> row in rows)
                {
                    string txDate = null;

                    InsiderTransaction insiderTransaction = new InsiderTransaction();
                    insiderTransaction.Symbol = symbol;
                    insiderTransaction.SECAccessionNumber = secAccessionNumber;
                    insiderTransaction.Form = form;
                    insiderTransaction.FilingDate = filingDate;
                    insiderTransaction.InsiderName = name;
                    insiderTransaction.Securities = GetFirstSection(Sections.GetSections(row["Title of Security"]));
                    insiderTransaction.OwnershipType = GetOwnershipForm(Sections.GetSections(row["Ownership Form"]));
                    // The ownership form must read D or I; any other value, including blank, drops
                    // the row.
                    if (string.IsNullOrEmpty(insiderTransaction.OwnershipType))
                        continue;

                    txDate = GetFirstSection(Sections.GetSections(row["Transaction Date"]));
                    if (string.IsNullOrEmpty(txDate))
                        continue;

                    insiderTransaction.TransactionDate = MarketData.Utils.Utility.ParseDate(txDate);
                    // The first section of the code cell is looked up case-sensitively in
                    // transactionCodes, so an unknown, blank or lowercase code gets
                    // Constants.CONST_QUESTION instead of a description.
                    insiderTransaction.NatureOfTransaction = transactionCodes.ContainsKey(GetFirstSection(Sections.GetSections(row["Transaction Code"]))) ? transactionCodes[GetFirstSection(Sections.GetSections(row["Transaction Code"]))] : Constants.CONST_QUESTION;
                    insiderTransaction.NumberOrValueAcquiredDisposed = MarketData.Utils.FeedParser.ParseValue(GetFirstSection(Sections.GetSections(row["Securities Acquired or Disposed"])));
                    insiderTransaction.FormRowNumber = (++rowNumber).ToString();
                    // Price joins all sections of its cell, whereas the other fields use only the
                    // first section.
                    insiderTransaction.Price = MarketData.Utils.FeedParser.ParseValue(CombineSections(Sections.GetSections(row["Price"])));
                    string acquiredOrDispossed = GetAcquiredOrDisposed(row);
                    if (acquiredOrDispossed == null)
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, $"Parse - Cannot determine acquied or disposed for accession#{secAccessionNumber}");
                        continue;
                    }
                    // if disposed, then reverse the value
                    if (acquiredOrDispossed.Equals("D"))
                    {
                        // A parsed quantity of 1000 with flag D is stored as -1000; flag A, or any
                        // other non-null value, leaves it positive.
                        insiderTransaction.NumberOrValueAcquiredDisposed *= -1;
                    }
                    insiderTransactions.Add(insiderTransaction);
                }
                return insiderTransactions;
            }
            catch (Exception ex)
            {
                // An exception in one filing is logged and returns null, which the batch overload
                // skips.
                MDTrace.WriteLine(LogLevel.DEBUG, $"Parse - Got exception {ex.ToString()}");
                return null;
            }


        }
        #endregion

        #region support functions
        /// <summary>
        /// Checks tables in document order and returns the first one that has a row whose InnerText
        /// starts with the given text, or null if none matches; leading whitespace in a row's text
        /// prevents a match.
        /// </summary>
        private HtmlNode FindTable(HtmlNodeCollection tables, string startsWith)
        {
            if (tables == null)
                return null;

            for (int j = 0; j < tables.Count; j++)
            {
                HtmlNodeCollection rows = tables[j].SelectNodes(".//tr");
                if (rows == null)
                    continue;
                for (int i = 0; i < rows.Count; i++)
                {
                    string rowInnerText = rows[i].InnerText;

                    if (rowInnerText != null && rowInnerText.StartsWith(startsWith))
                    {
                        return tables[j];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Lowercases the name, uppercases the first letter of each space-separated term and
        /// rejoins the terms with single spaces, so "ABC DEF G" becomes "Abc Def G"; empty terms
        /// from repeated spaces are kept, so the original spacing survives.
        /// </summary>
        private string ApplyNameCase(string name)
        {
            StringBuilder stringBuilder = new StringBuilder();
            name = name.ToLower();
            string[] terms = name.Split(' ');
            for (int i = 0; i < terms.Length; i++)
            {
                string term = terms[i];
                if (term.Length > 1)
                    stringBuilder.Append(term.Substring(0, 1).ToUpper() + term.Substring(1));
                else
                    stringBuilder.Append(term.ToUpper());
                if (i < terms.Length - 1)
                    stringBuilder.Append(" ");
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Maps the first section of the ownership cell, ignoring case, to "Direct Ownership" for D
        /// and "Indirect Ownership" for I; anything else, null included, becomes "", which makes
        /// Parse drop the row.
        /// </summary>
        private string GetOwnershipForm(List<string> sections)
        {
            string ownershipForm = GetFirstSection(sections);
            if (ownershipForm == null)
                ownershipForm = "";
            ownershipForm = ownershipForm.ToUpper();
            if (ownershipForm.Equals("D"))
                return "Direct Ownership";
            else if (ownershipForm.Equals("I"))
                return "Indirect Ownership";
            else
                return "";
        }
        /// <summary>
        /// Returns null when the key, the sections or the first section is missing, and Parse then
        /// logs and skips the row; any other value is passed back, and only "D" changes the sign of
        /// the quantity.
        /// </summary>
        private string GetAcquiredOrDisposed(Dictionary<string, string> dictionary)
        {
            if (!dictionary.ContainsKey("Acquired or Disposed"))
                return null;
            List<string> sections = Sections.GetSections(dictionary["Acquired or Disposed"]);
            if (sections == null || sections.Count == 0)
                return null;
            string section = sections[0];
            if (section == null)
                return null;
            // return the first section, trimmed and upper case
            return section.Trim().ToUpper();
        }
        /// <summary>
        /// Returns "" rather than null for missing sections, so callers can pass the result
        /// straight into lookups and parsers.
        /// </summary>
        private string GetFirstSection(List<string> sections)
        {
            if (sections == null || sections.Count == 0)
                return "";
            return sections[0];
        }
        /// <summary>
        /// Concatenates every section with no separator, so "12" and ".50" give "12.50"; null or
        /// empty input gives "".
        /// </summary>
        private string CombineSections(List<string> sections)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (sections == null || sections.Count == 0)
                return "";
            foreach (string section in sections)
            {
                stringBuilder.Append(section);
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Fills the map that Parse uses to describe the transaction-code column; keys are single
        /// uppercase letters and must match the cell's first section exactly.
        /// </summary>
        private void BuildTransactionCodes()
        {
            transactionCodes.TryAdd("P", "Open market or private purchase of non-derivative or derivative security");
            transactionCodes.TryAdd("S", "Open market or private sale of non-derivative or derivative security");
            transactionCodes.TryAdd("V", "Transaction voluntarily reported earlier than required");
            transactionCodes.TryAdd("A", "Grant, award or other acquisition pursuant to Rule 16b-3(d)");
            transactionCodes.TryAdd("D", "Disposition to the issuer of issuer equity securities pursuant to Rule 16b-3(e)");
            transactionCodes.TryAdd("F", "Payment of exercise price or tax liability by delivering or withholding securities incident to the receipt, exercise or vesting of a security issued in accordance with Rule 16b-3");
            transactionCodes.TryAdd("I", "Discretionary transaction in accordance with Rule 16b-3(f) resulting in acquisition or disposition of issuer securities");
            transactionCodes.TryAdd("M", "Exercise or conversion of derivative security exempted pursuant to Rule 16b-3");
            transactionCodes.TryAdd("C", "Conversion of derivative security");
            transactionCodes.TryAdd("E", "Expiration of short derivative position");
            transactionCodes.TryAdd("H", "Expiration (or cancellation) of long derivative position with value received");
            transactionCodes.TryAdd("O", "Exercise of out-of-the-money derivative security");
            transactionCodes.TryAdd("X", "Exercise of in-the-money or at-the-money derivative security");
            transactionCodes.TryAdd("G", "Bona fide gift");
            transactionCodes.TryAdd("L", "Small acquisition under Rule 16a-6");
            transactionCodes.TryAdd("W", "Acquisition or disposition by will or the laws of descent and distribution");
            transactionCodes.TryAdd("Z", "Deposit into or withdrawal from voting trust");
            transactionCodes.TryAdd("J", "Other acquisition or disposition (describe transaction)");
            transactionCodes.TryAdd("K", "Transaction in equity swap or instrument with similar characteristics");
            transactionCodes.TryAdd("U", "Disposition pursuant to a tender of shares in a change of control transaction");
        }
        #endregion

    }
}
