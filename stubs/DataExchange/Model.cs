// Stands in for the data exchange engine's model types: the schema that row matchers read, and the job states and backups that the engine stand-in records.
using System;
using System.Collections.Generic;

namespace Sage.Data.Exchange.Model
{
    public class ObjectSchema
    {
    }

    public enum AdapterJobType
    {
        DataSync,
        ResetDataSync,
        Backup
    }

    public class PersistentScheduledTaskState
    {
        public DateTime LastRun { get; set; }
        public bool Succeeded { get; set; }
        public string Message { get; set; }
    }

    public class AdapterJobStatus
    {
        public AdapterJobType JobType { get; set; }
        public string Dataset { get; set; }
        public PersistentScheduledTaskState JobState { get; set; }
    }

    public class AdapterState
    {
        public List<AdapterJobStatus> JobStatuses { get; set; } = new List<AdapterJobStatus>();
    }

    public class BackupStatus
    {
        public string Dataset { get; set; }
        public string BackupId { get; set; }
        public DateTime Created { get; set; }
    }
}
