/*
 * Wraps the static EngineLauncher for one fixed app adapter name and one fixed connectivity
 * adapter name, so callers pass only a dataset id or a config object. The config getters and
 * setters pair each adapter name with its own config type. The sync, backup and link calls forward
 * the same adapter pair along with the dataset id. Job status is read from the state the engine
 * holds for the app adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;

namespace Sage.Accounts.Office.Adapter.Launcher
{
    public class Launcher
    {
        private const string _app_adapter = "Sage.Accounts.Office.Adapter.AppAdapter";
        private const string _connectivity_adapter = "Sage.Data.Exchange.GraphExcelAPI";
        private const string _data_source_name = "SageLine50v23";

        public string AppAdapter { get { return _app_adapter; } }
        public string ConnectivityAdapter { get { return _connectivity_adapter; } }
        public string DataSourceName { get { return _data_source_name; } }

        public void Initialise()
        {
            EngineLauncher.Initialise();
        }

        public void SetAppAdapterConfig(Config config)
        {
            EngineLauncher.SetAppAdapterConfig<Config>(this.AppAdapter, config);
        }

        public Config GetAppAdapterConfig()
        {
            return EngineLauncher.GetAppAdapterConfig<Config>(this.AppAdapter);
        }

        /// <summary>
        /// The type is written out in full to pick the Graph entities Config rather than the Config
        /// type used for the app adapter.
        /// </summary>
        public void SetConnectivityAdapterConfig(Core.Microsoft.Graph.Entities.Config config)
        {
            EngineLauncher.SetConnectivityAdapterConfig<Core.Microsoft.Graph.Entities.Config>(ConnectivityAdapter, config);
        }

        public Core.Microsoft.Graph.Entities.Config GetConnectivityAdapterConfig()
        {
            return EngineLauncher.GetConnectivityAdapterConfig<Core.Microsoft.Graph.Entities.Config>(ConnectivityAdapter);
        }

        public void ResetSync(string datasetId)
        {
            EngineLauncher.ResetDataSync(AppAdapter, ConnectivityAdapter, datasetId);
        }

        public void RunSync(string datasetId)
        {
            EngineLauncher.RunDataSync(AppAdapter, ConnectivityAdapter, datasetId);
        }

        public IList<BackupStatus> ListBackup(string datasetId)
        {
            return EngineLauncher.ListBackup(AppAdapter, ConnectivityAdapter, datasetId);
        }

        public void RunBackup(string datasetId)
        {
            EngineLauncher.RunBackup(AppAdapter, ConnectivityAdapter, datasetId);
        }

        public PersistentScheduledTaskState GetJobStatusState(string datasetId, AdapterJobType jobType)
        {
            var status = EngineLauncher.GetState(_app_adapter, datasetId).JobStatuses;
            // If several entries share this job type and dataset, the one listed last wins. When
            // none match, LastOrDefault gives null and the method returns null instead of a state.
            var jobStatus = status.LastOrDefault(x => x.JobType == jobType && x.Dataset == datasetId);

            return jobStatus == null ? null : jobStatus.JobState;
        }
        public void LinkDataset(String datasetId)
        {
            EngineLauncher.LinkDataset(AppAdapter, ConnectivityAdapter, datasetId);
        }
    }
}
