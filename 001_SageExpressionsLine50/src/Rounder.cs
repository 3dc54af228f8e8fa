/*
 * Rounds a value to a multiple of a step in a chosen direction and then adds a fixed adjustment;
 * Prices applies it to rule-based prices. CreateRounder takes a method argument, but only the
 * direction, step and adjustment are stored.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
    [ComVisible(false)]
    [FunctionLibrary]
    public class Rounder
    {
        [ComVisible(false)]
        public enum eMethod
        {
            DecimalPlaces = 0,
            MultipleOf    = 1
        };

        [ComVisible(false)]
        public enum eDirection
        {
            Up = 0,
            Nearest,
            Down
        };

        private eDirection _direction;
        private double _multipleOf;
        private double _adjustment;

        public static Rounder CreateRounder(int method, int direction, double multipleOf, double adjustment)
        {
            var rounder = new Rounder();
            // The integer is cast without a range check. Values outside 0 to 2 reach the default
            // branch of Round and round down.
            rounder._direction = (eDirection) direction;
            rounder._multipleOf = multipleOf;
            rounder._adjustment = adjustment;
            return rounder;
        }

        /// <summary>
        /// A step of 5e-323 or less, including zero and negatives, returns the value unchanged with
        /// no adjustment. Otherwise value divided by step is rounded as a decimal. Example: 12.34
        /// with step 0.05 and adjustment -0.01 gives 246.8; Up takes 247 for 12.34, Nearest also
        /// takes 247, and Down takes 246 for 12.29.
        /// </summary>
        public double Round(double dfValue)
        {
            if (_multipleOf <= 5e-323)
                return dfValue;

            decimal res = Convert.ToDecimal(dfValue / _multipleOf);

            switch (_direction)
            {
                case eDirection.Up:
                    return _adjustment + (_multipleOf * Convert.ToDouble(Math.Ceiling(res)));
                case eDirection.Nearest:
                    return _adjustment + (_multipleOf * Convert.ToDouble(Math.Floor(res + 0.5M)));
                case eDirection.Down:
                default:
                    return _adjustment + (_multipleOf * Convert.ToDouble(Math.Floor(res)));
            }
        }
    }
}
