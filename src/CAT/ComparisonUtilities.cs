/*
 * Compares two numbers by a ComparisonType, with the same switch repeated for int, float and
 * decimal operands. Each case returns true only when its test holds; range is used only by
 * InRange, and any type not listed falls through to false.
 */
using System;

namespace EldeVia.CAT
{
    public class ComparisonUtilities
    {
        /// <summary>
        /// Ordered tests read as valueA against valueB, so GreaterThan with 5 and 3 is true;
        /// InRange is inclusive, e.g. 7 and 10 with range 3 give |7 - 10| = 3 &lt;= 3, true.
        /// </summary>
        public static bool Compare(ComparisonType type, int valueA, int valueB, int range)
        {
            switch (type)
            {
                case ComparisonType.Equal:
                    if (valueA == valueB)
                        return true;
                    break;
                case ComparisonType.GreaterThan:

                    if (valueA > valueB)
                        return true;

                    break;
                case ComparisonType.LessThan:

                    if (valueA < valueB)
                        return true;

                    break;
                case ComparisonType.NotEqual:

                    if (valueA != valueB)
                        return true;

                    break;
                // range is the largest allowed distance in either direction, so 13 and 10 with
                // range 3 also pass.
                case ComparisonType.InRange:

                    if (System.Math.Abs(valueA - valueB) <= range)
                        return true;

                    break;
                case ComparisonType.LessThanOrEqualTo:

                    if (valueA <= valueB)
                        return true;

                    break;
                case ComparisonType.GreaterThanOrEqualTo:

                    if (valueA >= valueB)
                        return true;

                    break;
            }

            return false;
        }

        /// <summary>
        /// Equal and NotEqual use exact float comparison, with no tolerance; InRange is the case
        /// that allows a margin. A NaN operand makes every test false except NotEqual, which is
        /// true.
        /// </summary>
        public static bool Compare(ComparisonType type, float valueA, float valueB, float range)
        {
            switch (type)
            {
                case ComparisonType.Equal:
                    if (valueA == valueB)
                        return true;
                    break;
                case ComparisonType.GreaterThan:

                    if (valueA > valueB)
                        return true;

                    break;
                case ComparisonType.LessThan:

                    if (valueA < valueB)
                        return true;

                    break;
                case ComparisonType.NotEqual:

                    if (valueA != valueB)
                        return true;

                    break;
                case ComparisonType.InRange:

                    // A negative range can never pass, since the absolute difference is at least
                    // zero.
                    if (System.Math.Abs(valueA - valueB) <= range)
                        return true;

                    break;
                case ComparisonType.LessThanOrEqualTo:

                    if (valueA <= valueB)
                        return true;

                    break;
                case ComparisonType.GreaterThanOrEqualTo:

                    if (valueA >= valueB)
                        return true;

                    break;
            }

            return false;
        }
        
        /// <summary>
        /// Same cases as the other overloads; decimal holds values such as 0.1 exactly, so Equal on
        /// such values is not affected by binary rounding.
        /// </summary>
        public static bool Compare(ComparisonType type, decimal valueA, decimal valueB, decimal range)
        {
            switch (type)
            {
                case ComparisonType.Equal:
                    if (valueA == valueB)
                        return true;
                    break;
                case ComparisonType.GreaterThan:

                    if (valueA > valueB)
                        return true;

                    break;
                case ComparisonType.LessThan:

                    if (valueA < valueB)
                        return true;

                    break;
                case ComparisonType.NotEqual:

                    if (valueA != valueB)
                        return true;

                    break;
                case ComparisonType.InRange:

                    if (System.Math.Abs(valueA - valueB) <= range)
                        return true;

                    break;
                case ComparisonType.LessThanOrEqualTo:

                    if (valueA <= valueB)
                        return true;

                    break;
                case ComparisonType.GreaterThanOrEqualTo:

                    if (valueA >= valueB)
                        return true;

                    break;
            }

            return false;
        }

    }
}
