// Stands in for the data exchange engine's resources: the folder its stand-in keeps its state in.
using System;
using System.IO;

namespace Sage.Data.Exchange.Resource
{
    public static class EngineSettings
    {
        /// <summary>
        /// The setting that names the state folder; read at each call.
        /// </summary>
        public const string StateFolderVariable = "DATA_EXCHANGE_STATE_DIR";

        public static string StateFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(StateFolderVariable);
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DataExchangeEngine")
                    : folder;
            }
        }
    }
}
