/*
 * Financial-period helpers for expressions. They convert a period number into a calendar date
 * relative to the company's financial-year start month, and they read or sum nominal ledger values
 * stored in fields named by a prefix plus a month number. The RequiredField attributes list the
 * environment fields each method reads through env.Fields. PeriodAggregate maps period 0 to a
 * brought-forward field and period 13 to a future field, in line with the 0 and 13 cases of
 * DateFromPeriod.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sage.Expressions.Line50
{
    [FunctionLibrary]
    [ComVisible(false)]
    public class Period
    {
        /// <summary>
        /// Returns the first day of a period in the company's current financial year. The year
        /// comes from COMPANY.FINANCIAL_YEAR, and period 1 is the first of COMPANY.START_MONTH.
        /// Example: year 2020, start month 4 and period 10 give 1 April 2020 plus 9 months, which
        /// is 1 January 2021. Only periods 1 to 12 are accepted.
        /// </summary>
        [RequiredField("COMPANY.FINANCIAL_YEAR")]
        [RequiredField("COMPANY.START_MONTH")]
        public DateTime DateFromPeriod(IExpressionEnvironment env, int Period)
        {
            DateTime dtBaseDate = new DateTime(Convert.ToInt32(env.Fields["COMPANY.FINANCIAL_YEAR"].Value), Convert.ToInt32(env.Fields["COMPANY.START_MONTH"].Value), 1);

            if (Period > 0 && Period < 13)
            {
                dtBaseDate = dtBaseDate.AddMonths(Period - 1);
                return dtBaseDate;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Period must be between 1 and 12");
            }
        }

        /// <summary>
        /// Same mapping, but with an explicit Year. With MonthEnd set, it returns the period's last
        /// day instead: start month 1, period 2, year 2021 gives 1 February 2021, then plus one
        /// month minus one day gives 28 February 2021. Periods 0 and 13 return the fixed dates 1
        /// January 1980 and 31 December 2099, whatever Year and MonthEnd are.
        /// </summary>
        [RequiredField("COMPANY.START_MONTH")]
        public DateTime DateFromPeriod(IExpressionEnvironment env, int Period, int Year, bool MonthEnd)
        {
            // The base date is built before Period is checked. An invalid Year or start month
            // therefore throws from the DateTime constructor, even for periods 0 and 13.
            DateTime dtBaseDate = new DateTime(Year, Convert.ToInt32(env.Fields["COMPANY.START_MONTH"].Value), 1);
            
            if (Period > 0 && Period < 13)
            {
                dtBaseDate = dtBaseDate.AddMonths(Period - 1);
                if (MonthEnd)
                {
                    // Adding one month and then subtracting one day lands on the month's last day
                    // whatever its length, including February in leap years.
                    dtBaseDate = dtBaseDate.AddMonths(1);
                    dtBaseDate = dtBaseDate.AddDays(-1);
                }
                return dtBaseDate;
            }
            else if (Period == 0)
            {
                return new DateTime(1980, 1, 1);
            }
            else if (Period == 13)
            {
                return new DateTime(2099, 12, 31);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Period must be between 0 and 13");
            }
        }

        /// <summary>
        /// Start-of-period shorthand that passes MonthEnd as false.
        /// </summary>
        [RequiredField("COMPANY.START_MONTH")]
        public DateTime DateFromPeriod(IExpressionEnvironment env, int Period, int Year)
        {
            return DateFromPeriod(env, Period, Year, false);
        }

        /// <summary>
        /// Sums the fields named Prefix plus i for every period from From to To inclusive. Period 0
        /// stands for the brought-forward balance and 13 for the future balance: each adds a
        /// derived _BF or _FUTURE field and is then trimmed from the loop range. Prefixes
        /// containing PRIOR_YR_MTH or BUDGET_MTH get no such field, so for them 0 and 13 are only
        /// trimmed and add nothing.
        /// </summary>
        [RequiredField("NOMINAL_LEDGER.BALANCE_BF")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH12")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH1")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH3")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH5")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH7")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH9")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH11")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH12")]
        [NumericalSchemaDetails(2)]
        [RequiredField("NOMINAL_LEDGER.BALANCE_FUTURE")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH2")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH3")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH4")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH5")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH6")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH7")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH8")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH9")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH10")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH11")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH12")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH1")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH1")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH3")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH5")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH7")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH9")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH11")]
        public double PeriodAggregate(IExpressionEnvironment env, string Prefix, int From, int To)
        {
            double ret = 0;

            if (From == 0)
            {
                string strFrom = "";

                // Example: the prefix "NOMINAL_LEDGER.BALANCE_MTH" ends with _MTH and becomes
                // "NOMINAL_LEDGER.BALANCE_BF". A prefix without that ending just gets "_BF"
                // appended. Replace changes every "_MTH" in the prefix, not only the ending.
                if (!Prefix.Contains("PRIOR_YR_MTH") && !Prefix.Contains("BUDGET_MTH"))
                {
                    if (Prefix.EndsWith("_MTH"))
                    {
                        strFrom = Prefix;
                        strFrom = strFrom.Replace("_MTH", "_BF");
                    }
                    else
                    {
                        strFrom = Prefix + "_BF";
                    }
                    ret += Convert.ToDouble(env.Fields[strFrom].Value);
                }

                // Moving From on to 1 keeps the loop below from reading a field ending in 0, such
                // as BALANCE_MTH0, which is not among the required fields.
                From++;
            }

            if (To == 13)
            {
                string strTo = "";
                if (!Prefix.Contains("PRIOR_YR_MTH") && !Prefix.Contains("BUDGET_MTH"))
                {
                    if (Prefix.EndsWith("_MTH"))
                    {
                        strTo = Prefix;
                        strTo = strTo.Replace("_MTH", "_FUTURE");
                    }
                    else
                    {
                        strTo = Prefix + "_FUTURE";
                    }
                    ret += Convert.ToDouble(env.Fields[strTo].Value);
                }

                To--;
            }

            // Example: From 0 and To 13 with the balance prefix add BALANCE_BF, BALANCE_FUTURE and
            // BALANCE_MTH1 through BALANCE_MTH12. If From exceeds To after the trimming, the loop
            // adds nothing and the sum stays as it is.
            for (int i = From; i <= To; i++)
            {
                string strField = Prefix + i.ToString();
                ret += Convert.ToDouble(env.Fields[strField].Value);
            }

            return ret;
        }

        /// <summary>
        /// Reads one field named Prefix plus the period number. For example, prefix
        /// "NOMINAL_LEDGER.BUDGET_MTH" with PeriodID 3 reads "NOMINAL_LEDGER.BUDGET_MTH3". Unlike
        /// PeriodAggregate, it does not translate periods 0 or 13.
        /// </summary>
        [NumericalSchemaDetails(2)]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH1")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH2")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH3")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH4")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH5")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH6")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH7")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH8")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH9")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH10")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH11")]
        [RequiredField("NOMINAL_LEDGER.PRIOR_YR_MTH12")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH1")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH3")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH5")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH7")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH9")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH11")]
        [RequiredField("NOMINAL_LEDGER.BALANCE_MTH12")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH1")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH2")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH3")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH4")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH5")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH6")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH7")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH8")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH9")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH10")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH11")]
        [RequiredField("NOMINAL_LEDGER.BUDGET_MTH12")]
        public double PeriodValue(IExpressionEnvironment env, string Prefix, int PeriodID)
        {
            string strField = Prefix + PeriodID.ToString();
            return Convert.ToDouble(env.Fields[strField].Value);
        }
    }
}
