/*
 * Holds the fields of one SEC filing for a symbol, each kept in a private field behind a plain
 * getter and setter. FormTextLength is the only derived value. It reads formText directly, so it
 * throws NullReferenceException until FormText holds a non-null string. SECFilings builds its
 * duplicate key from Symbol, SECAccessionNumber, Sequence and FilingDate.
 */
using System;

namespace MarketData.MarketDataModel
{
    public class SECFiling
    {
        private Int32 sequence;
        private String secAccessionNumber;
        private String symbol;
        private DateTime filingDate;
        private String form;
        private String formText;
        private String description;
        private String fileNumber;
        private String secFilingUrl;

        public SECFiling() {}
        
        public String SECAccessionNumber{
            get { return secAccessionNumber; }
            set { secAccessionNumber = value; }
        }
        
        public Int32 Sequence{
            get { return sequence; }
            set { sequence = value; }
        }

        
        public String Symbol{
            get { return symbol; }
            set { symbol = value; }
        }
        
        public String Form{
            get { return form; }
            set { form = value; }
        }

        public String FormText
        {
            get { return formText; }
            set { formText = value;  }
        }

        /// <summary>
        /// Computed on every read, so there is no stored length to keep in step with FormText.
        /// </summary>
        public Int32 FormTextLength
        {
            get {
                return formText.Length;
            }
        }
        
        public String Description{
            get { return description; }
            set { description = value; }
        }
        
        public DateTime FilingDate{
            get { return filingDate; }
            set { filingDate = value; }
        }
        
        public String FileNumber{
            get { return fileNumber; }
            set { fileNumber = value; }
        }

        public String SecFilingUrl
        {
            get { return secFilingUrl; }
            set { secFilingUrl = value; }
        }
    }
}
