using Sage.Data.Exchange.Model;

namespace Sage.Accounts.Office.Adapter.CodedQueries
{
    /// <summary>
    /// Implementations decide per row whether a fetched record belongs in the result, using the
    /// schema to locate columns within values.
    /// </summary>
    public interface IRowMatcher
    {
        /// <summary>
        /// Checks if row meets the criteria
        /// </summary>
        /// <param name="schema">The Schema object containing column information</param>
        /// <param name="values">The values of the row</param>
        /// <returns>Boolean indicating if row should be added</returns>
        bool ShouldAddRow(ObjectSchema schema, object[] values);
    }
}
