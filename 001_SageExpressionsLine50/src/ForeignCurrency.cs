/*
 * Multiplies a base-currency value by the exchange rate to give foreign currency.
 */
namespace Sage.Expressions.Line50
{
    internal static class ForeignCurrency
    {
        public static double BaseToForeign(double exchangeRate, double value)
        {
            return value * exchangeRate;
        }
    }
}
