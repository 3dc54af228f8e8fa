// Stands in for the data exchange engine: keeps adapter configs, linked datasets, job statuses and backups as JSON in a folder, and moves no data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.Resource;

namespace Sage.Data.Exchange.Engine
{
    public static class EngineLauncher
    {
        internal class Store
        {
            public Dictionary<string, JsonElement> AppConfigs { get; set; } = new Dictionary<string, JsonElement>();
            public Dictionary<string, JsonElement> ConnectivityConfigs { get; set; } = new Dictionary<string, JsonElement>();
            public HashSet<string> Links { get; set; } = new HashSet<string>();
            public Dictionary<string, AdapterState> States { get; set; } = new Dictionary<string, AdapterState>();
            public Dictionary<string, List<BackupStatus>> Backups { get; set; } = new Dictionary<string, List<BackupStatus>>();
        }

        private static string StateFile
        {
            get { return Path.Combine(EngineSettings.StateFolder, "engine-state.json"); }
        }

        private static string Key(params string[] parts)
        {
            return string.Join("|", parts);
        }

        private static Store Load()
        {
            return File.Exists(StateFile) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(StateFile)) : new Store();
        }

        private static void Save(Store store)
        {
            Directory.CreateDirectory(EngineSettings.StateFolder);
            File.WriteAllText(StateFile, JsonSerializer.Serialize(store));
        }

        public static void Initialise()
        {
            Save(Load());
        }

        public static void SetAppAdapterConfig<T>(string appAdapter, T config)
        {
            SetConfig(s => s.AppConfigs, appAdapter, config);
        }

        public static T GetAppAdapterConfig<T>(string appAdapter)
        {
            return GetConfig<T>(s => s.AppConfigs, appAdapter);
        }

        public static void SetConnectivityAdapterConfig<T>(string connectivityAdapter, T config)
        {
            SetConfig(s => s.ConnectivityConfigs, connectivityAdapter, config);
        }

        public static T GetConnectivityAdapterConfig<T>(string connectivityAdapter)
        {
            return GetConfig<T>(s => s.ConnectivityConfigs, connectivityAdapter);
        }

        private static void SetConfig<T>(Func<Store, Dictionary<string, JsonElement>> configs, string adapter, T config)
        {
            Store store = Load();
            configs(store)[adapter] = JsonSerializer.SerializeToElement(config);
            Save(store);
        }

        private static T GetConfig<T>(Func<Store, Dictionary<string, JsonElement>> configs, string adapter)
        {
            JsonElement config;
            return configs(Load()).TryGetValue(adapter, out config) ? config.Deserialize<T>() : default(T);
        }

        public static void LinkDataset(string appAdapter, string connectivityAdapter, string datasetId)
        {
            Store store = Load();
            store.Links.Add(Key(appAdapter, connectivityAdapter, datasetId));
            Save(store);
        }

        public static void RunDataSync(string appAdapter, string connectivityAdapter, string datasetId)
        {
            Store store = Load();
            RecordJob(store, appAdapter, connectivityAdapter, datasetId, AdapterJobType.DataSync);
            Save(store);
        }

        public static void ResetDataSync(string appAdapter, string connectivityAdapter, string datasetId)
        {
            Store store = Load();
            RecordJob(store, appAdapter, connectivityAdapter, datasetId, AdapterJobType.ResetDataSync);
            Save(store);
        }

        public static void RunBackup(string appAdapter, string connectivityAdapter, string datasetId)
        {
            Store store = Load();
            if (RecordJob(store, appAdapter, connectivityAdapter, datasetId, AdapterJobType.Backup))
            {
                string key = Key(appAdapter, connectivityAdapter, datasetId);
                if (!store.Backups.ContainsKey(key))
                {
                    store.Backups[key] = new List<BackupStatus>();
                }
                store.Backups[key].Add(new BackupStatus { Dataset = datasetId, BackupId = Guid.NewGuid().ToString("N"), Created = DateTime.UtcNow });
            }
            Save(store);
        }

        public static IList<BackupStatus> ListBackup(string appAdapter, string connectivityAdapter, string datasetId)
        {
            List<BackupStatus> backups;
            return Load().Backups.TryGetValue(Key(appAdapter, connectivityAdapter, datasetId), out backups) ? backups : new List<BackupStatus>();
        }

        public static AdapterState GetState(string appAdapter, string datasetId)
        {
            AdapterState state;
            return Load().States.TryGetValue(Key(appAdapter, datasetId), out state) ? state : new AdapterState();
        }

        /// <summary>
        /// Appends the job's status to the dataset's state: failed, with a message, when the dataset
        /// was never linked to both adapters.
        /// </summary>
        private static bool RecordJob(Store store, string appAdapter, string connectivityAdapter, string datasetId, AdapterJobType jobType)
        {
            bool linked = store.Links.Contains(Key(appAdapter, connectivityAdapter, datasetId));
            string key = Key(appAdapter, datasetId);
            if (!store.States.ContainsKey(key))
            {
                store.States[key] = new AdapterState();
            }
            store.States[key].JobStatuses.Add(new AdapterJobStatus
            {
                JobType = jobType,
                Dataset = datasetId,
                JobState = new PersistentScheduledTaskState
                {
                    LastRun = DateTime.UtcNow,
                    Succeeded = linked,
                    Message = linked ? null : "Dataset " + datasetId + " is not linked to " + appAdapter + " and " + connectivityAdapter + "."
                }
            });
            return linked;
        }
    }
}
