// Stand-in for the report expression engine's environment: the named field values a function reads.
using System.Collections.Generic;

namespace Sage.Expressions
{
    public interface IExpressionEnvironment
    {
        IReadOnlyDictionary<string, ExpressionField> Fields { get; }
    }

    public class ExpressionField
    {
        public object Value { get; set; }
    }

    public class ExpressionEnvironment : IExpressionEnvironment
    {
        private readonly Dictionary<string, ExpressionField> _fields = new Dictionary<string, ExpressionField>();

        public IReadOnlyDictionary<string, ExpressionField> Fields
        {
            get { return _fields; }
        }

        public void SetField(string name, object value)
        {
            _fields[name] = new ExpressionField { Value = value };
        }
    }
}
