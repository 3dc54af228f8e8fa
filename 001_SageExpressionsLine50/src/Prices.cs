/*
 * Computes a customer price from a price-list rule. GetPriceUnrounded applies the pricing method
 * to cost, sales price and a rule value, and GetPrice rounds that result. The public methods
 * handle static prices and exchange-rate conversion around this. Rule prices are rounded by a
 * Rounder, while fixed prices are rounded to the band's decimal places.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
    [ComVisible(false)]
    [FunctionLibrary]
    public class Prices
    {
        /// <summary>
        /// The values line up with the integer iType that callers pass, starting at 0 for a fixed
        /// price. PL_MAX has no case of its own in GetPriceUnrounded and falls to the default,
        /// which returns Value.
        /// </summary>
        [ComVisible(false)]
        public enum PricingMethod
        {
            PL_FIXED = 0,
            PL_STANDARD,
            PL_DECPERCENT,
            PL_DECVALUE,
            PL_MARKUPCOST,
            PL_MARKUPVALUE,
            PL_MARKUPSALES,
            PL_MAX
        };

        [ComVisible(false)]
        private double GetPrice(int iType, double value, double Cost, double Sales, int iDP, Rounder rounder)
        {
            if (iType != 0)
            {
                // This is a rule which is being applied. The rules use a rounder which will use the currency's decimal places field to round.
                return rounder.Round(GetPriceUnrounded((PricingMethod) iType, value, Cost, Sales, iDP));
            }
            else
            {
                // This is a properly defined fixed price at this point and require rounding according to the decimal places specified on the price band.
                return Math.Round(GetPriceUnrounded((PricingMethod)iType, value, Cost, Sales, iDP), iDP);
            }
        }

        /// <summary>
        /// The percent methods divide Value by 100. With Sales 200 and Value 10, PL_DECPERCENT
        /// gives 180 and PL_MARKUPSALES gives 220. PL_DECVALUE is clamped at zero, so a discount of
        /// 50 on a sales price of 30 yields 0.
        /// </summary>
        [ComVisible(false)]
        private double GetPriceUnrounded(PricingMethod iType, double Value, double Cost, double Sales, int DP)
        {
            double dfRet;
            switch (iType)
            {
                case PricingMethod.PL_FIXED:
                    return Value;
                case PricingMethod.PL_STANDARD:
                    return Sales;
                case PricingMethod.PL_DECPERCENT:
                    return (Sales * (1.0 - Value / 100));
                case PricingMethod.PL_DECVALUE:
                    dfRet = Sales - Value;
                    if (dfRet < 0.0)
                        dfRet = 0.0;
                    return dfRet;
                case PricingMethod.PL_MARKUPCOST:
                    return (Cost * (1 + Value / 100));
                case PricingMethod.PL_MARKUPVALUE:
                    return (Cost + Value);
                case PricingMethod.PL_MARKUPSALES:
                    return (Sales * (1 + Value / 100));
                default:
                    return Value;
            }
        }


        /// <summary>
        /// With ConvertCurrency set, the price is first computed in base currency by passing a rate
        /// of 1.0, and only the final result is converted and rounded to iDP. Otherwise the rate is
        /// applied to cost and sales inside CalculatePrice, and that result is returned unchanged.
        /// </summary>
        public double CalculateCustomerListPrice(int iType, double value, 
            double ExchangeRate, 
            double PurchasePrice, double SalesPrice, bool bHasStaticPrices, double StaticPrice, 
            int iDP, bool ConvertCurrency, Rounder rounder)
        {
            // Safeguard against broken data.
            if (ExchangeRate < 0.0000005)
                ExchangeRate = 1.0;

            double price = CalculatePrice(iType, value, ConvertCurrency ? 1.0 : ExchangeRate, PurchasePrice, SalesPrice, bHasStaticPrices, StaticPrice, iDP, rounder);
            if (ConvertCurrency)
            {
                return Math.Round(ForeignCurrency.BaseToForeign(ExchangeRate, price), iDP);
            }
            return price;
        }

        public double CalculatePrice(int iType, double dfValue, 
            double dfExchangeRate, 
            double dfPurchasePrice, double dfSalesPrice, bool bHasStaticPrices, double StaticPrice, 
            int iDP, Rounder rounder)
        {
            // Safeguard against broken data.
            if (dfExchangeRate < 0.0000005)
                dfExchangeRate = 1.0;

            // A static price skips both the rule and the exchange rate. Otherwise cost and sales
            // are converted with BaseToForeign and rounded to iDP before the rule runs, so markups
            // and discounts work on amounts that are already rounded.
            if (bHasStaticPrices)
                return StaticPrice;
            else
                return GetPrice(iType, dfValue,
                    Math.Round(ForeignCurrency.BaseToForeign(dfExchangeRate, dfPurchasePrice), iDP),
                    Math.Round(ForeignCurrency.BaseToForeign(dfExchangeRate, dfSalesPrice), iDP), iDP, rounder);
        }
    }
}
