/*
 * Holds one point for the spline code, with Column as the position along the curve and Row as its
 * value; the parameterless constructor leaves both at zero.
 */
namespace MarketData.Numerical
{
    public class Element
    {
        private double row;
        private double column;

        public Element()
        {

        }

        public Element(double column, double row)
        {
            this.column = column;
            this.row = row;
        }

        public double Row
        {
            get { return this.row; }
            set { this.row = value; }
        }

        public double Column
        {
            get { return this.column; }
            set { this.column = value; }
        }
    }
}
