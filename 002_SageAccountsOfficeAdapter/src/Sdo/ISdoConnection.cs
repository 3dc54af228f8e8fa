using Sage.Accounts.SdoInterfaces;
using System;

namespace Sage.Accounts.Office.Adapter.Sdo
{
    /// <summary>
    /// Allows an <see cref="ISdoConnection">SDO connection</see> 
    /// instance to be created for consistency between the Sage50 and Sage200 interfaces.
    /// </summary>
    /// <remarks>
    /// This allows the logic applied to the respective interface's SDOEngine, to remain the same.
    /// </remarks>
    public interface ISdoConnectionManager
    {
        /// <summary>
        /// Creates an instance of a <see cref="ISdoConnection">SDO connection</see>.
        /// </summary>
        /// <param name="version">The version being connected to.</param>
        /// <param name="dataPath">The target dataset to connect to.</param>
        /// <param name="username">Used for Sage200 connections; will connect using a users Sage ID.</param>
        /// <param name="password">Used for Sage200 and Sage50 connections; will connect using a users Sage ID of Sage50 password.</param>
        /// <param name="unique">Used for Sage50 connections; the unique ID for the dataset.</param>
        /// <returns>The <see cref="ISdoConnection">SDO connection</see> instance.</returns>
        ISdoConnection CreateConnection(string version, string dataPath, string username, string password, string unique);
    }

    /// <summary>
    /// Interface to wrap the <see cref="ISDOWorkspace"/> interface.
    /// </summary>
    /// <remarks>
    /// This allows the logic applied to the respective interface's SDOEngine, to remain the same.
    /// </remarks>
    public interface ISdoConnection : IDisposable
    {
        /// <summary>
        /// Connect to the SDO using the settings it was configured with.
        /// </summary>
        /// <returns><c>True</c> if connected successfully, <c>false</c> if not.</returns>
        /// <remarks>
        /// There are few differences between Sage50 and Sage200 connection logic that cannot be abstracted, such as Sage50 offering a password mask when opening the workspace.
        /// Offering this method allows the appropriate connection logic to be configured before the method is called.    
        /// </remarks>
        bool Connect();

        /// <summary>
        /// The SDO Workspace object.
        /// </summary>
        /// <remarks>
        /// This is <c>null</c> until <see cref="Connect"/> is called successfully.
        /// </remarks>
        ISDOWorkspace SdoWorkspace { get; }
    }
}
