/*
 * Tests the expression library's registration and its period, price, rounding and payment-button
 * functions. The registration tests point the registry file setting at a fresh temporary folder in
 * the constructor and clear it in Dispose. Each registration test then reads back the registered
 * file names in the order they were added. The function tests build one expression environment, a
 * financial year that starts in month 4 of 2024 plus numbered ledger fields, and check worked
 * values against it. The payment-button test reverses the encryption with AES-CBC to read the XML
 * the URL carries.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Sage.Expressions;
using Sage.Expressions.Line50;
using Sage.Intergration.SagePay.Payments;
using Xunit;

namespace Tests
{
    public class Part001RegistrationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and its own
        /// registry.txt.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p001-" + Guid.NewGuid().ToString("N"));
        private readonly string _self = typeof(Registration).Assembly.Location;

        public Part001RegistrationTests()
        {
            Directory.CreateDirectory(_dir);
            // Set before any test body runs, so registrations made through
            // ExpressionLibraryRegistry.Current in this test go to the registry file inside _dir.
            Environment.SetEnvironmentVariable(ExpressionLibraryRegistry.FileVariable, Path.Combine(_dir, "registry.txt"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(ExpressionLibraryRegistry.FileVariable, null);
        }

        private string[] Files()
        {
            return ExpressionLibraryRegistry.Current.Registered.Select(r => r.Filename).ToArray();
        }

        [Fact]
        public void Register_AddsThisAssemblyOnce()
        {
            // Registering twice must still leave a single entry: the assembly that holds
            // Registration. The last check confirms that the entry's type came from that same
            // loaded assembly.
            Assert.True(new Registration().Register());
            Assert.True(new Registration().Register());
            Assert.Equal(new[] { _self }, Files());
            Assert.Same(typeof(Registration).Assembly, ExpressionLibraryRegistry.Current.Registered[0].Type.Assembly);
        }

        [Fact]
        public void Register_DropsRegistrationWhoseFileIsGone()
        {
            // A file that does not exist is registered directly, and Registration.Register then
            // removes it, leaving only _self.
            ExpressionLibraryRegistry.Current.Register(Path.Combine(_dir, "Gone.dll"));
            new Registration().Register();
            Assert.Equal(new[] { _self }, Files());
        }

        [Theory]
        [InlineData("Sage.Expressions.Line50.dll", false)]
        [InlineData("Other.Library.dll", true)]
        public void Register_DropsStaleCopyOnlyUnderTheLibraryName(string name, bool kept)
        {
            // A copy of this assembly under the library's own file name is dropped as stale. The
            // same bytes under another name stay, listed before _self because they were registered
            // first.
            string copy = Path.Combine(_dir, name);
            File.Copy(_self, copy);
            ExpressionLibraryRegistry.Current.Register(copy);
            new Registration().Register();
            Assert.Equal(kept ? new[] { copy, _self } : new[] { _self }, Files());
        }
    }

    public class Part001FunctionTests
    {
        private const string Key = "3DA13796023B507366B965F2E0B76C0479BCF308AA001200E48A21DD24557AAA";
        private const string IV = "E6207461E6FBB123C752C8ED1AF529C4";

        /// <summary>
        /// Fields 1 to 12 of each prefix hold their own number, so any full year sums to 78. The
        /// brought-forward and future fields use the prefix without a trailing _MTH; for example,
        /// NL.BALANCE_MTH gives NL.BALANCE_BF = 1000 and NL.BALANCE_FUTURE = 2000.
        /// </summary>
        private static ExpressionEnvironment Env()
        {
            var env = new ExpressionEnvironment();
            env.SetField("COMPANY.FINANCIAL_YEAR", 2024);
            env.SetField("COMPANY.START_MONTH", 4);
            foreach (string p in new[] { "NL.BALANCE_MTH", "NL.TURNOVER", "NL.BUDGET_MTH", "NL.PRIOR_YR_MTH" })
            {
                for (int i = 1; i <= 12; i++)
                    env.SetField(p + i, i);
                string stem = p.EndsWith("_MTH") ? p.Substring(0, p.Length - 4) : p;
                env.SetField(stem + "_BF", 1000);
                env.SetField(stem + "_FUTURE", 2000);
            }
            return env;
        }

        [Fact]
        public void DateFromPeriod_CountsFromFinancialYearStart()
        {
            // Period 1 is the start month, April 2024, and period 12 is eleven months on, March
            // 2025, each on the first of the month.
            Assert.Equal(new DateTime(2024, 4, 1), new Period().DateFromPeriod(Env(), 1));
            Assert.Equal(new DateTime(2025, 3, 1), new Period().DateFromPeriod(Env(), 12));
        }

        [Theory]
        [InlineData(2, 2023, false, "2023-05-01")]
        [InlineData(11, 2023, true, "2024-02-29")]
        [InlineData(0, 2023, true, "1980-01-01")]
        [InlineData(13, 2023, false, "2099-12-31")]
        public void DateFromPeriod_YearForms(int period, int year, bool monthEnd, string expected)
        {
            // With an explicit year, period 2 of 2023 is May 2023, and period 11 of 2023 with
            // monthEnd is the last day of February 2024, a leap day. Periods 0 and 13 give fixed
            // dates. The overload without monthEnd must match the month-start form.
            Assert.Equal(DateTime.Parse(expected), new Period().DateFromPeriod(Env(), period, year, monthEnd));
            if (!monthEnd)
                Assert.Equal(DateTime.Parse(expected), new Period().DateFromPeriod(Env(), period, year));
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(13, false)]
        [InlineData(-1, true)]
        [InlineData(14, true)]
        public void DateFromPeriod_OutOfRangeThrows(int period, bool yearForm)
        {
            // The plain form accepts only periods 1 to 12. The year form also accepts 0 and 13 but
            // rejects -1 and 14.
            Assert.Throws<ArgumentOutOfRangeException>(() => yearForm
                ? new Period().DateFromPeriod(Env(), period, 2024, false)
                : new Period().DateFromPeriod(Env(), period));
        }

        [Theory]
        [InlineData("NL.BALANCE_MTH", 0, 13, 3078)]
        [InlineData("NL.TURNOVER", 0, 13, 3078)]
        [InlineData("NL.BALANCE_MTH", 0, 3, 1006)]
        [InlineData("NL.TURNOVER", 10, 13, 2033)]
        [InlineData("NL.BUDGET_MTH", 0, 13, 78)]
        [InlineData("NL.PRIOR_YR_MTH", 0, 13, 78)]
        public void PeriodAggregate_AddsBroughtForwardAndFutureOnlyForBalances(string prefix, int from, int to, double expected)
        {
            // Ranges are inclusive, with 0 standing for brought forward and 13 for future.
            // NL.BALANCE_MTH over 0..13 is 1000 + 78 + 2000 = 3078, over 0..3 it is 1000 + 6 =
            // 1006, and NL.TURNOVER over 10..13 is 33 + 2000 = 2033. Budget and prior-year
            // prefixes give just 78, even though Env sets their _BF and _FUTURE fields.
            Assert.Equal(expected, new Period().PeriodAggregate(Env(), prefix, from, to));
        }

        [Fact]
        public void PeriodValue_ReadsThatPeriodsField()
        {
            // Period 7 reads NL.BUDGET_MTH7, which Env set to 7.
            Assert.Equal(7.0, new Period().PeriodValue(Env(), "NL.BUDGET_MTH", 7));
        }

        // value 10, purchase 50, sales 80, 2 decimal places, a rounder that leaves values alone
        [Theory]
        [InlineData(0, 10.456, 1, 10.46)]
        [InlineData(1, 10, 1, 80)]
        [InlineData(2, 10, 1, 72)]
        [InlineData(3, 10, 1, 70)]
        [InlineData(3, 100, 1, 0)]
        [InlineData(4, 10, 1, 55)]
        [InlineData(5, 10, 1, 60)]
        [InlineData(6, 10, 1, 88)]
        [InlineData(7, 10, 1, 10)]
        [InlineData(1, 10, 2, 160)]
        [InlineData(1, 10, 0, 80)]
        public void CalculatePrice_PricingMethodsAndExchangeRate(int method, double value, double rate, double expected)
        {
            // With purchase 50 and sales 80: method 1 gives 80, method 2 takes 10% off it (72),
            // and method 3 takes 10 off (70; taking 100 off gives 0, not a negative). Method 4
            // adds 10% to purchase (55), method 5 adds 10 (60) and method 6 adds 10% to sales
            // (88). Methods 0 and 7 return the value, with 10.456 rounded to 2 places. Rate 2
            // doubles the result, and rate 0 acts like rate 1.
            Rounder none = Rounder.CreateRounder(1, 0, 0, 0);
            Assert.Equal(expected, new Prices().CalculatePrice(method, value, rate, 50, 80, false, 0, 2, none), 9);
        }

        [Theory]
        [InlineData(1, 10, 84.99)]
        [InlineData(0, 10.456, 10.46)]
        public void CalculatePrice_RulesGoThroughRounderFixedPricesDoNot(int method, double value, double expected)
        {
            Rounder up5 = Rounder.CreateRounder(1, 0, 5, -0.01);
            // Direction 0 with multiple 5 and adjustment -0.01 lifts sales 82 to 85 and then
            // subtracts 0.01, giving 84.99. The fixed price of method 0 skips the rounder and is
            // only rounded to 2 places.
            Assert.Equal(expected, new Prices().CalculatePrice(method, value, 1, 50, 82, false, 0, 2, up5), 9);
        }

        [Theory]
        [InlineData(true, 1.5, true, 15)]
        [InlineData(false, 1.5, true, 10)]
        [InlineData(true, 0, true, 10)]
        [InlineData(true, 1.5, false, 120)]
        public void CalculateCustomerListPrice_StaticPriceAndConversion(bool convert, double rate, bool hasStatic, double expected)
        {
            Rounder none = Rounder.CreateRounder(1, 0, 0, 0);
            // The static price is 10, and method 1 gives sales 80. With conversion at rate 1.5 the
            // static price becomes 15; without conversion, or at rate 0, it stays 10. Without a
            // static price, the sales price is converted: 80 × 1.5 = 120.
            Assert.Equal(expected, new Prices().CalculateCustomerListPrice(1, 10, rate, 50, 80, hasStatic, 10, 2, convert, none), 9);
        }

        [Theory]
        [InlineData(0, 5, 0, 12, 15)]
        [InlineData(1, 5, 0, 12, 10)]
        [InlineData(1, 5, 0, 12.5, 15)]
        [InlineData(2, 5, -0.01, 14, 9.99)]
        [InlineData(2, 0, 1, 12.345, 12.345)]
        public void Rounder_RoundsToMultipleWithAdjustment(int direction, double multiple, double adjustment, double value, double expected)
        {
            // Direction 0 rounds 12 up to 15. Direction 1 rounds to the nearest multiple, 12 to 10
            // and 12.5 up to 15. Direction 2 rounds 14 down to 10 and then adds -0.01. A multiple
            // of 0 returns the value unchanged, with no adjustment added.
            Assert.Equal(expected, Rounder.CreateRounder(1, direction, multiple, adjustment).Round(value), 9);
        }

        [Theory]
        [InlineData("Invoice", "Invoice")]
        [InlineData("letter", "Letter")]
        [InlineData("STATEMENT", "Statement")]
        public void PayNow_LandingPageThenEncryptedXml(string format, string root)
        {
            var date = new DateTime(2024, 5, 6);
            string url = PayNow.CreateSagePayButton("vendor1", "CUST01", 42, 12.5, date, "GBP", format, "CO1");
            string page = new Configuration().ServerInfo.SagePayLandingPage;
            Assert.StartsWith("http://localhost", page);
            Assert.StartsWith(page, url);

            // The URL is the landing page followed by hex ciphertext; the tail is decrypted with
            // Key and IV as AES-CBC and parsed as UTF-8 XML.
            using var aes = Aes.Create();
            aes.Key = Convert.FromHexString(Key);
            byte[] plain = aes.DecryptCbc(Convert.FromHexString(url.Substring(page.Length)), Convert.FromHexString(IV));
            var xml = new XmlDocument();
            xml.LoadXml(Encoding.UTF8.GetString(plain));
            XmlElement e = xml.DocumentElement;
            // The root element is the format with only its first letter capitalised. Only an
            // Invoice carries InvNo, and Amount has two decimals, so 12.5 is written as 12.50.
            Assert.Equal(root, e.Name);
            Assert.Equal(root == "Invoice" ? "42" : null, e["InvNo"]?.InnerText);
            Assert.Equal("vendor1", e["Vendor"].InnerText);
            Assert.Equal("CUST01", e["CustRef"].InnerText);
            Assert.Equal("12.50", e["Amount"].InnerText);
            Assert.Equal(date.ToShortDateString(), e["Date"].InnerText);
            Assert.Equal("GBP", e["Currency"].InnerText);
            Assert.Equal("CO1", e["Company"].InnerText);
        }

        [Fact]
        public void PayNow_UnknownFormatEndsInWriterError()
        {
            // An unlisted format, here receipt, ends in InvalidOperationException instead of a
            // URL.
            Assert.Throws<InvalidOperationException>(() =>
                PayNow.CreateSagePayButton("v", "c", 1, 1, DateTime.Today, "GBP", "receipt", "CO1"));
        }
    }
}
