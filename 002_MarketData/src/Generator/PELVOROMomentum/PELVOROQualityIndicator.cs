/*
 * Wraps a choice between two quality kinds, with IDIndicator as the default and as the fallback
 * for any unrecognized text. Conversions use the upper-cased enum names, so ToString output feeds
 * back into ToQuality or the string constructor.
 */
using System;

namespace MarketData.Generator.PELVOROMomentum
{
    public class PELVOROQualityIndicator
    {
        public enum QualityType { IDIndicator, ScoreIndicator }
        
        private QualityType qualityType;

        public PELVOROQualityIndicator()
        {
            qualityType = QualityType.IDIndicator;
        }

        public PELVOROQualityIndicator(QualityType qualityType)
        {
            this.qualityType = qualityType;
        }

        /// <summary>
        /// The match is case-insensitive: "scoreindicator" or "ScoreIndicator" selects
        /// ScoreIndicator. Null, empty or any other text yields IDIndicator.
        /// </summary>
        public PELVOROQualityIndicator(string strQualityType)
        {
            if (strQualityType == null)
            {
                qualityType = QualityType.IDIndicator;
            }
            else
            {
                strQualityType = strQualityType.ToUpper();
                if (QualityType.ScoreIndicator.ToString().ToUpper().Equals(strQualityType))
                    qualityType = QualityType.ScoreIndicator;
                else
                    qualityType = QualityType.IDIndicator;
            }
        }

        public override string ToString()
        {
            if (qualityType.Equals(QualityType.ScoreIndicator))
                return QualityType.ScoreIndicator.ToString().ToUpper();
            else
                return QualityType.IDIndicator.ToString().ToUpper();
        }

        public static string ToString(QualityType qualityType)
        {
            if (qualityType.Equals(QualityType.ScoreIndicator))
                return QualityType.ScoreIndicator.ToString().ToUpper();
            else
                return QualityType.IDIndicator.ToString().ToUpper();
        }

        /// <summary>
        /// Unlike the string constructor, this compares case-sensitively against "SCOREINDICATOR",
        /// so "ScoreIndicator" maps to IDIndicator. A null argument throws NullReferenceException.
        /// </summary>
        public static QualityType ToQuality(string strQualityType)
        {
            if (strQualityType.Equals(QualityType.ScoreIndicator.ToString().ToUpper()))
                return QualityType.ScoreIndicator;
            else
                return QualityType.IDIndicator;
        }

        public QualityType Quality { get { return qualityType; } set { qualityType = value; } }
    }
}
