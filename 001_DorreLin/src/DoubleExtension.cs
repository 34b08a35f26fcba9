/*
 * Limits value to min..max; if min exceeds max, max is returned.
 */
using System;

namespace DorreLin
{
    public static class DoubleExtension
    {
        public static double Clamp(this double value, double min, double max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }
}
