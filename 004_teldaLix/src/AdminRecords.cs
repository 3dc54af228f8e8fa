/*
 * Plain records and structs for the admin client: companies, users, backups, check-data results,
 * e-mail recipients, settings, and diagnostic views of threads, connections, companies, file
 * sessions, memory, call counts and debug events. None holds logic, since every member is an
 * auto-property or a public field, so values come back exactly as they were set. In the example,
 * AdminClient.QueryData fills lists of Company and Backup, and GetSettings fills a Settings value.
 * Enum-typed members such as BackupState, OneDriveBackupStatus and eDebugHookType use the
 * companion types file.
 */
using System;

namespace teldaLix
{
  public class User
  {
    /// <summary>
    /// Unsigned, so an Id can never be negative, unlike the Int32 m_Id of CompanyEx.
    /// </summary>
    public UInt32 Id { get; set; }
    public string UserName { get; set; }
    public string Client { get; set; }
    /// <summary>
    /// LoginTime and the other time members in these records are strings, not DateTime, so they
    /// must be parsed before they can be compared as times.
    /// </summary>
    public string LoginTime { get; set; }
    public string CompanyName { get; set; }
    public string DataVersion { get; set; }
  }

  public class Company
  {
    public UInt32 Id { get; set; }
    public string Path { get; set; }
    public bool BackupEnabled { get; set; }
    public string CompanyName { get; set; }
    public string DataVersion { get; set; }
    public bool OverDriveEnabled { get; set; }
    public bool IsOneDriveBackupEnabled { get; set; }
    public Int32 PriorityLevel { get; set; }
  }

  public class Backup
  {
    public UInt32 Id { get; set; }
    public UInt32 CompanyId { get; set; }
    public string CompanyName { get; set; }
    public string BackupPath { get; set; }
    public string Time { get; set; }
    /// <summary>
    /// BackupState numbers its members from 1, so a Backup whose status was never set holds 0,
    /// which matches neither Succeeded nor Failed and prints as "0".
    /// </summary>
    public BackupState BackupStatus { get; set; }
    /// <summary>
    /// Int64, so sizes past the 4294967295-byte ceiling of a UInt32 still fit; the example prints
    /// this raw byte count.
    /// </summary>
    public Int64 SizeBytes { get; set; }
    public string DataVersion { get; set; }
    public OneDriveBackupStatus OneDriveBackupStatus { get; set; }
  }

  public class CheckDataResult
  {
    public UInt32 Id { get; set; }
    public UInt32 CompanyId { get; set; }
    public string CompanyName { get; set; }
    public string Time { get; set; }
    /// <summary>
    /// The three counts are unsigned and start at 0 in a new record.
    /// </summary>
    public UInt32 Errors { get; set; }
    public UInt32 Warnings { get; set; }
    public UInt32 Comments { get; set; }
    public string DataVersion { get; set; }
    public UInt32 SplitCount { get; set; }
  }

  public class EmailNotification
  {
    public UInt32 Id { get; set; }
    public string Email { get; set; }
  }

  /// <summary>
  /// A struct, so assignment copies every field, and a callee can change the caller's value only
  /// through ref or out, as GetSettings does in the example; a default value has null strings,
  /// false flags, zero counts and '\0' as BackupDrive.
  /// </summary>
  public struct Settings
  {
    public bool DailyBackupEnabled;
    public string DailyBackupTime;
    public bool RegularBackupEnabled;
    public UInt32 RegularBackupIntervalHours;
    public string RegularBackupStartingAt;
    public UInt32 DeleteBackupsOlderThanDays;
    public UInt32 DeleteCheckDataOlderThanDays;
    /// <summary>
    /// A single char, not a string or path.
    /// </summary>
    public char BackupDrive;
    /// <summary>
    /// Whole gigabytes, while Backup.SizeBytes counts bytes, so comparing the two needs a unit
    /// conversion first.
    /// </summary>
    public UInt32 SpaceLimitGB;
    public bool LimitReached;
    public string MainBackupLocation;
    public string BackupLocationSubfolder;
    public bool IsEmailNotificationEnabled;
    public OfficeLicenseEntitlement OfficeLicenseEntitlement;
  }

  /// <summary>
  /// Also a struct, so it copies on assignment in the same way as Settings.
  /// </summary>
  public struct ProxySettings
  {
    public bool UseProxy;
    public string ProxyAddress;
    public string UserName;
    public string Password;
    public string Domain;
  }

  public struct BackupFileTypes
  {
    public bool AccountsDataEnabled;
    public bool ReportsEnabled;
    public bool LayoutsEnabled;
    public bool AttachmentsEnabled;
    public bool ImagesEnabled;
    public bool ArchivesEnabled;
    public bool TmailDatabaseEnabled;
    public bool HmrcSubmissionsEnabled;
  }

  /// <summary>
  /// Every member is a bool flag except m_RequestTimeoutMs, which is a signed Int32.
  /// </summary>
  public struct DataServiceRegSettings
  {
    public bool m_DataServiceLoggingEnabled;
    public bool m_LogErrors;
    public bool m_LogWarnings;
    public bool m_LogInformation;
    public bool m_LogVerbose;
    public bool m_LogGeneral;
    public bool m_LogCloud;
    public bool m_LogHttpRequest;
    public bool m_LogVerbQueue;
    public bool m_LogBackgroundTasks;
    public bool m_LogFileIO;
    public bool m_DisableLogFileTruncation;
    public bool m_ControlServiceLoggingEnabled;
    public bool m_DisableUdp;
    public bool m_DisableTrafficEncryption;
    public bool m_RequestTimeoutEnabled;
    public Int32 m_RequestTimeoutMs;
    public bool m_DisableCrashDumps;
    public bool m_DisableClientNotifications;
    public bool m_EnableBackupLogging;
    public bool m_EnableRestoreLogging;
    public bool m_RetainSnapshots;
  }

  public class ServerThread
  {
    public UInt32 m_dwThreadId;
    public string m_Description;
    public bool m_wasStarted;
    public UInt32 m_LastShutdownCheckSecs;
  }

  public class DataServiceConnection
  {
    public UInt32 m_Id;
    public string m_Ip;
    public UInt32 m_ConnectedSecs;
    public string m_User;
    public string m_Dataset;
    public string m_Type;
  }

  public class CompanyEx
  {
    public Int32 m_Id;
    public string m_Path;
    public bool m_fBackupExclusion;
    public string m_Company;
    public Int32 m_DataMode;
    public bool m_fCloudEnabled;
    public string m_CloudClientId;
    public Int32 m_SyncSettings;
    public Int32 m_PriorityLevel;
    public string m_LastCloudActivityTime;
    public string m_DataSyncState;
    public string m_FileSyncState;
    public string m_VerbSyncState;
    public bool m_fInitialCloudTransferComplete;
    public Int32 m_fLockDown;
    public Int32 m_OpInProgress;
    public Int32 m_DataMajorVersion;
    public Int32 m_ChangesetsNotComplete;
    public Int32 m_ChangesetsNotUploaded;
    public Int32 m_ChangesetsNotCommitted;
    public bool m_HasLock;
    public string m_LastClashOwner;
  }

  public class FileSession
  {
    public Int32 m_ConnectionId;
    public string m_Host;
    public string m_File;
    public bool m_fWritable;
  }

  /// <summary>
  /// Both figures are UInt32, so neither can exceed 4294967295.
  /// </summary>
  public class MemUsage
  {
    public UInt32 m_WorkingSetSize;
    public UInt32 m_PrivateUsage;
  }

  public class ServiceCallStat
  {
    public UInt32 m_RequestType;
    public UInt32 m_CallCount;
  }

  /// <summary>
  /// Shares eDebugHookType with DebugEvent; its fields are lower-case and have no m_ prefix, unlike
  /// the other diagnostic records.
  /// </summary>
  public class FileHash
  {
    public eDebugHookType type;
    public string host;
    public string datasetId;
    public string file;
    public string hash;
  }

  public class DebugEvent
  {
    /// <summary>
    /// A new instance holds Dbg_Unknown, the zero member, until this is set.
    /// </summary>
    public eDebugHookType m_DebugHookType;
    public string m_DataPath;
    public string m_DatasetId;
    public string m_File;
    public string m_Scope;
    public string m_SyncState;
    public string m_NewSyncState;
    public string m_Description;
    public UInt32 m_Position;
    public UInt32 m_Size;
    public UInt32 m_BytesWritten;
    public UInt32 m_AccessMode;
    public UInt32 m_ShareMode;
    public UInt32 m_CreationDisposition;
    public UInt32 m_FlagsAndAttributes;
    public bool m_fFileExistsCheck;
  }
}
