namespace MarketData.Generator.Momentum
{
    /// <summary>
    /// The measure CandidateSelector ranks by; a name other than "ScoreIndicator" (any case) gives IDIndicator.
    /// </summary>
    public class QualityIndicator
    {
        public enum QualityType { IDIndicator, ScoreIndicator }

        public QualityIndicator(string strQualityType)
        {
            Quality = (strQualityType != null && strQualityType.ToUpper().Equals(QualityType.ScoreIndicator.ToString().ToUpper())) ? QualityType.ScoreIndicator : QualityType.IDIndicator;
        }

        public QualityType Quality { get; set; }
    }
}
