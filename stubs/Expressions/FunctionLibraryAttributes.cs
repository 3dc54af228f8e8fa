// Stand-in for the report expression engine's attributes that mark a function library and describe its functions.
using System;

namespace Sage.Expressions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FunctionLibraryAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RequiredFieldAttribute : Attribute
    {
        public RequiredFieldAttribute(string field)
        {
            Field = field;
        }

        public string Field { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class NumericalSchemaDetailsAttribute : Attribute
    {
        public NumericalSchemaDetailsAttribute(int decimalPlaces)
        {
            DecimalPlaces = decimalPlaces;
        }

        public int DecimalPlaces { get; private set; }
    }
}
