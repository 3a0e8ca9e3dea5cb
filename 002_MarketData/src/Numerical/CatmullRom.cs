/*
 * Fills in the Row of each destination point by cubic interpolation through source points ordered
 * by Column, rising or falling. PerformSpline walks the targets in order and rebuilds the cubic
 * only when a target passes the current source segment, taking each segment's end tangents from
 * its neighbours. CreateSplineSourceElements builds the source array from parallel arrays.
 */
using System;
using System.Linq;

namespace MarketData.Numerical
{
    public class CatmullRom
    {
        private CatmullRom() { }

        public static bool PerformSpline(Element[] sourcePairs, Element[] destPairs)
        {
            double slope, zero, linear, inverseWidth, tangentStart, inverseLeftWidth, tangentEnd, startColumn, quadratic, endColumn, cubic, constant, column, inverseRightWidth, offset;

            int previousIndex, index, direction, nextIndex;

            int destCount = destPairs.Length;
            int sourceCount = sourcePairs.Length;

            constant = zero = 0.0;
            startColumn = zero;

            cubic = zero;
            quadratic = zero;
            linear = zero;
            // At least two source points and one target are needed; on failure no Row is written.
            if (sourceCount < 2 || destCount < 1)
            {
                return false;
            }
            // The first two source columns set the direction; only the first and last targets are
            // checked against the source range.
            if (sourcePairs[0].Column < sourcePairs[1].Column)
            {
                if (destPairs[0].Column < sourcePairs[0].Column ||
                    destPairs[destCount - 1].Column > sourcePairs[sourceCount - 1].Column)

                    direction = 0;
                else
                    direction = 1;
            }
            else
            {
                if (destPairs[0].Column > sourcePairs[0].Column ||
                    destPairs[destCount - 1].Column < sourcePairs[sourceCount - 1].Column)
                    direction = 0;
                else
                    direction = -1;
            }
            if (direction == 0)
                return false;
            // Starting one unit before the first target makes that target always build a segment.
            if (1 == direction)
                endColumn = destPairs[0].Column - 1.0;
            else
                endColumn = destPairs[0].Column + 1.0;
            for (int destIndex = 0; destIndex < destCount; ++destIndex)
            {
                column = destPairs[destIndex].Column;
                // Coefficients are rebuilt only once a target passes the current segment end, so
                // targets must run in the same direction as the sources.
                if ((1 == direction && column > endColumn) || (-1 == direction && column < endColumn))
                {
                    // Scans for the first source column not before the target in the curve's
                    // direction, so rising and falling sources both find their segment.
                    for (index = 0; index < sourceCount && direction * column > direction * sourcePairs[index].Column; index++) ;
                    // Steps back to the segment starting before the target, and clamping keeps
                    // index + 1 a valid segment end.
                    if (direction * column < direction * sourcePairs[index].Column)
                        --index;
                    if (index < 0)
                        index = 0;
                    else if (index == sourceCount - 1)
                        --index;
                    startColumn = sourcePairs[index].Column;
                    endColumn = sourcePairs[index + 1].Column;
                    // At either end the neighbour is clamped to the segment itself, so the tangent
                    // there is the one-sided slope.
                    previousIndex = Math.Max(index - 1, 0);
                    nextIndex = Math.Min(index + 2, sourceCount - 1);
                    double pk = sourcePairs[previousIndex].Column;
                    double pt = sourcePairs[nextIndex].Column;
                    // Repeated columns give a zero width, which is replaced by 1 to avoid dividing
                    // by zero.
                    inverseWidth = 1.0 / (endColumn - startColumn == 0.0 ? 1.0 : endColumn - startColumn);
                    inverseLeftWidth = 1.0 / (endColumn - pk == 0.0 ? 1.0 : endColumn - pk);
                    inverseRightWidth = 1.0 / (pt - startColumn == 0.0 ? 1.0 : pt - startColumn);
                    slope = (sourcePairs[index + 1].Row - sourcePairs[index].Row) * inverseWidth;
                    tangentStart = (sourcePairs[index + 1].Row - sourcePairs[previousIndex].Row) * inverseLeftWidth;
                    tangentEnd = (sourcePairs[nextIndex].Row - sourcePairs[index].Row) * inverseRightWidth;
                    constant = sourcePairs[index].Row;
                    linear = tangentStart;
                    // Example: sources (0,0),(1,1),(2,4),(3,9) and target 1.5 give segment 1..2,
                    // slope 3, tangents 2 and 4, so constant 1, linear 2, quadratic 1, cubic 0.
                    quadratic = inverseWidth * (3.0 * slope - 2.0 * tangentStart - tangentEnd);
                    cubic = inverseWidth * inverseWidth * (-2.0 * slope + tangentStart + tangentEnd);
                }
                offset = column - startColumn;
                // This is Horner form; in the example, offset 0.5 gives 1 + 1 + 0.25 = 2.25.
                destPairs[destIndex].Row = ((cubic * offset + quadratic) * offset + linear) * offset + constant;
            }
            return true;
        }

        public static Element[] CreateSplineSourceElements(double[] columns, double[] rows)
        {
            Element[] elements = new Element[columns.Length];

            // Returns null when the arrays differ in length; otherwise pairs columns[i] with
            // rows[i].
            if (columns.Length != rows.Length) return null;

            for (int i = 0; i < columns.Length; i++)
            {
                elements[i] = new Element(columns[i], rows[i]);
            }

            return elements;
        }
    }
}
