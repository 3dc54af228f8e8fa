/*
 * Registers the Line50 function library and finds it again through the expression registry. It
 * then collects every type in that assembly marked FunctionLibraryAttribute and calls functions by
 * name with reflection, printing each result. Run fills an ExpressionEnvironment with the company
 * year, the start month and twelve months of balances and budgets before the calls that read them.
 * Call depends on _libraries having been set by Run first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Sage.Expressions;
using Sage.Expressions.Line50;

namespace Example
{
    // Part 001: does the report engine's part: registers the function library, takes its type from the
    // registry and calls functions by name with an environment of fields.
    public static class Part001Example
    {
        /// <summary>
        /// Null until Run sets it, so calling Call earlier throws NullReferenceException.
        /// </summary>
        private static Type[] _libraries;

        public static void Run()
        {
            Console.WriteLine("Part 001: report function library");
            new Registration().Register();
            ExpressionLibraryRegistration entry = ExpressionLibraryRegistry.Current.Registered
                .First(r => r.Type != null && Path.GetFileName(r.Filename) == "Sage.Expressions.Line50.dll");
            Console.WriteLine("  registered: " + entry.Filename);
            // The registry entry's Type is only the first marked type, so all marked types in its
            // assembly are gathered here.
            _libraries = entry.Type.Assembly.GetTypes().Where(t => t.IsDefined(typeof(FunctionLibraryAttribute), false)).ToArray();

            var env = new ExpressionEnvironment();
            env.SetField("COMPANY.FINANCIAL_YEAR", 2024);
            env.SetField("COMPANY.START_MONTH", 4);
            env.SetField("NOMINAL_LEDGER.BALANCE_BF", 500.0);
            env.SetField("NOMINAL_LEDGER.BALANCE_FUTURE", 25.0);
            // Month i gets balance 100·i and budget 90·i, for example BALANCE_MTH12 = 1200 and
            // BUDGET_MTH4 = 360.
            for (int i = 1; i <= 12; i++)
            {
                env.SetField("NOMINAL_LEDGER.BALANCE_MTH" + i, 100.0 * i);
                env.SetField("NOMINAL_LEDGER.BUDGET_MTH" + i, 90.0 * i);
            }

            Call("DateFromPeriod", env, 3);
            Call("DateFromPeriod", env, 12, 2024, true);
            Call("PeriodAggregate", env, "NOMINAL_LEDGER.BALANCE_MTH", 0, 13);
            Call("PeriodValue", env, "NOMINAL_LEDGER.BUDGET_MTH", 4);
            // The returned object is passed straight on as the last argument of CalculatePrice.
            object rounder = Call("CreateRounder", 1, 1, 0.05, 0.0);
            Call("CalculatePrice", 4, 25.0, 1.2, 10.0, 15.0, false, 0.0, 2, rounder);
            Call("CreateSagePayButton", "VENDOR1", "CUST01", 1001L, 120.0, new DateTime(2024, 6, 30), "GBP", "invoice", "COMPANY1");
        }

        private static object Call(string name, params object[] args)
        {
            foreach (Type library in _libraries)
            {
                // Matches on name and argument count only, taking the first such overload, so
                // mismatched argument types make Invoke throw ArgumentException.
                MethodInfo method = library.GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method == null)
                    continue;
                // An instance method gets a fresh instance from the parameterless constructor on
                // every call.
                object result = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(library), args);
                Console.WriteLine("  " + name + " = " + result);
                return result;
            }
            // Reached only when no library has a method with that name and argument count.
            throw new MissingMethodException(name);
        }
    }
}
