using System;

namespace Sage.Accounts.Office.Adapter
{
    /// <summary>
    /// Enumeration of allowable Link Type values.
    /// </summary>
    public static class LinkType
    {
        /// <summary>
        /// Link type of unknown - used when linktype is not defined.
        /// </summary>
        public const string Unknown = "unknown";
        /// <summary>
        /// Customer.
        /// </summary>
        public const string Customer = "customer";
        /// <summary>
        /// Supplier.
        /// </summary>
        public const string Supplier = "supplier";

        /// <summary>
        /// Bank
        /// </summary>
        public const string Bank = "bank";

        /// <summary>
        /// Financial.
        /// </summary>
        public const string Account = "account";


        /// <summary>
        /// Default link type value if not specified.
        /// </summary>
        public const string Default = Unknown;        
    }
}
