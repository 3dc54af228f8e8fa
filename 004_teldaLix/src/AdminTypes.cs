/*
 * Enums and small helpers shared by the admin records and client: call results, debug hook kinds,
 * the columns and operators of sort and filter criteria, client kinds, and backup, upload and
 * event states. SortCriterion pairs a QueryColumn with a direction, and FilterCriterion pairs one
 * with an operator and a text value; the example passes a list of SortCriterion to QueryData.
 * ClientTypeHelper turns a ClientType into display text.
 */
using System;

namespace teldaLix
{
  public enum ServiceCallResult
  {
    /// <summary>
    /// Listed first, so it is 0 and default(ServiceCallResult) reads as Success.
    /// </summary>
    Success,
    ConnectionError,
    AccessDenied,
    DatabaseError,
    NotConnected,
    NotFound,
    SettingsError,
    ServiceError,
    UnknownVersion,
    DriveError,
    Unsupported
  }

  public enum eDebugHookType
  {
    Dbg_Unknown,
    Dbg_AcquireLock,
    Dbg_ReleaseLock,
    Dbg_RefreshLock,
    Dbg_PushPayload,
    Dbg_PushRebase,
    Dbg_PullPayload,
    Dbg_PullRebase,
    Dbg_ReplayedChange,
    Dbg_ReplayedTruncate,
    Dbg_ReplayedRebase,
    Dbg_FileError,
    Dbg_FileOpen,
    Dbg_FileClose,
    Dbg_FileWrite
  }

  /// <summary>
  /// The record columns in the order the native side numbers them for sort and filter criteria.
  /// </summary>
  public enum QueryColumn
  {
    Id,
    CompanyId,
    UserName,
    MachineName,
    Time,
    Company,
    BackupEnabled,
    FileName,
    Path,
    BackupStatus,
    SizeBytes,
    Errors,
    Warnings,
    Comments,
    Version,
    SplitCount,
    OverDriveEnabled,
    OneDriveBackupEnabled,
    OneDriveBackupStatus,
    PriorityLevel
  }

  public enum FilterOperator
  {
    Equal,
    NotEqual,
    Contains,
    LessThan,
    GreaterThan
  }

  public enum ClientType
  {
    Accounts = 1,
    Admin = 2
  }

  public static class ClientTypeHelper
  {
    /// <summary>
    /// A static helper, not an override, so clientType.ToString() still gives the member name while
    /// this gives display text; 0 or any value other than 1 and 2 falls through to "Unknown".
    /// </summary>
    public static string ToString(ClientType clientType)
    {
      switch (clientType)
      {
        case ClientType.Accounts: return "Accounts program";
        case ClientType.Admin: return "Admin tool";
      }
      return "Unknown";
    }
  }

  public enum AuthScheme
  {
    Windows,
    Basic
  }

  public enum BackupState
  {
    /// <summary>
    /// No member is 0, so an unset BackupState prints as 0.
    /// </summary>
    Succeeded = 1,
    Failed = 2
  }

  public enum OneDriveBackupStatus
  {
    NotUploaded,
    Uploaded
  }

  public enum OfficeLicenseEntitlement
  {
    None
  }

  public enum EventScope
  {
    Dataset
  }

  public enum EventZone
  {
    Local
  }

  public enum EventType
  {
    Backup,
    Restore
  }

  public enum EventState
  {
    Started,
    Completed,
    Failed
  }

  /// <summary>
  /// The native side numbers a notification as event type times three plus event state.
  /// </summary>
  public enum BackupRestoreNotification
  {
    /// <summary>
    /// Worked example of that numbering: Restore (1) times three plus Failed (2) gives 5,
    /// RestoreFailed, and Backup (0) plus Completed (1) gives 1, BackupCompleted.
    /// </summary>
    BackupStarted,
    BackupCompleted,
    BackupFailed,
    RestoreStarted,
    RestoreCompleted,
    RestoreFailed
  }

  public class SortCriterion
  {
    public QueryColumn Column { get; set; }
    public bool Descending { get; set; }
  }

  public class FilterCriterion
  {
    public QueryColumn Column { get; set; }
    public FilterOperator Operator { get; set; }
    /// <summary>
    /// A string whatever the column's type, so numbers and flags must be written as text.
    /// </summary>
    public string Value { get; set; }
  }
}
