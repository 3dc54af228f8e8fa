/*
 * Wraps three generations of a native admin library (v21, v22 and v23) behind one managed class
 * that connects to a host, pages through and deletes records, reads and writes backup, proxy and
 * logging settings, and gathers diagnostics from the server. Connect_Raw records which major
 * version accepted the connection. IsConnected, Disconnect and the proxy calls dispatch on that
 * version, while most other methods call the v23 library directly. Native calls report back in two
 * ways: an integer code that ToServiceCallResult turns into a ServiceCallResult, and rows pushed
 * one at a time into callback delegates that fill private scratch fields and lists, which the
 * public method then hands to the caller. Many methods hold _lock around the native call because
 * those scratch fields and the native sort, filter and id lists are shared state, built up by a
 * clear, add, flush sequence.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace teldaLix
{
  public class AdminClient : IDisposable
  {
    /// <summary>
    /// Imports from the v21 library. Each managed name carries a version suffix because the same
    /// entry point names exist in all three libraries. .NET loads a DllImport library only when one
    /// of its methods is first called, so a process that only uses one version never touches the
    /// other DLLs. The v21 set covers only proxy, connect, disconnect, selection and connection
    /// status.
    /// </summary>
    [DllImport(@"sg50AdminDll.dll", EntryPoint = "ADMSetProxy")]
    private static extern int ADMSetProxy_v21(bool fUseProxy, IntPtr proxyAddress, IntPtr domain, IntPtr username, IntPtr password);

    [DllImport(@"sg50AdminDll.dll", EntryPoint = "AdminGetProxySettings")]
    private static extern int AdminGetProxySettings_v21(IntPtr callback);


    /// <summary>
    /// Host and app name are pointers to ANSI strings that the caller allocates and frees.
    /// Connect_Raw frees them as soon as this returns.
    /// </summary>
    [DllImport(@"sg50AdminDll.dll", EntryPoint = "AdminConnect_Raw")]
    private static extern int AdminConnect_Raw_v21(IntPtr host, IntPtr appName);

    [DllImport(@"sg50AdminDll.dll", EntryPoint = "AdminDisconnect")]
    private static extern void AdminDisconnect_v21();

    [DllImport(@"sg50AdminDll.dll", EntryPoint = "SelectConnection")]
    private static extern void SelectConnection_v21(int id);

    [DllImport(@"sg50AdminDll.dll", EntryPoint = "UnloadConnection")]
    private static extern void UnloadConnection_v21(int id);

    [DllImport(@"sg50AdminDll.dll", EntryPoint = "AdminIsConnected")]
    private static extern Boolean AdminIsConnected_v21();


    /// <summary>
    /// Imports from the v22 library. Unlike v23, AdminConnect and AdminConnect_Raw here take an
    /// app-name string, and the three dataset-delete imports further down take an extra known-host
    /// pointer. Within this class the v22 set is reached only through IsConnected, Connect_Raw,
    /// Disconnect and the two proxy methods. The public imports can be called directly by users of
    /// the class.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminIsConnected")]
    private static extern Boolean AdminIsConnected_v22();

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminSilenceUi")]
    private static extern void AdminSilenceUi_v22();

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminConnect")]
    private static extern int AdminConnect_v22(IntPtr host, IntPtr appName);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminConnect_Raw")]
    private static extern int AdminConnect_Raw_v22(IntPtr host, IntPtr appName);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminDisconnect")]
    private static extern void AdminDisconnect_v22();

    /// <summary>
    /// The callback pointer is invoked once per returned row. The type argument is an ANSI
    /// type-name string that selects the record kind, startId and count select a page, and
    /// totalCount is written back through the reference.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminQueryData")]
    private static extern int AdminQueryData_v22(IntPtr callback, IntPtr type, UInt32 startId, UInt32 count, ref UInt32 totalCount);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminClearSortCriteria")]
    private static extern int AdminClearSortCriteria_v22();

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminClearFilterCriteria")]
    private static extern int AdminClearFilterCriteria_v22();

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminAddSortCriterion")]
    private static extern int AdminAddSortCriterion_v22(UInt32 column, bool descending);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminAddFilterCriterion")]
    private static extern int AdminAddFilterCriterion_v22(UInt32 column, UInt32 op, IntPtr value);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminFlushBackupEnabled")]
    private static extern int AdminFlushBackupEnabled_v22();

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminGetSettings")]
    private static extern int AdminGetSettings_v22(IntPtr callback);

    /// <summary>
    /// Nine parameters. The v23 form of this import appends main backup location, backup subfolder
    /// and the email-notification flag.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminSetSettings")]
    private static extern int AdminSetSettings_v22(bool dailyBackupEnabled, IntPtr dailyBackupTime, bool regularBackupEnabled, int regularBackupIntervalHours, IntPtr dailyBackupStartingAt, int deleteBackupsOlderThanDays, int deleteCheckDataOlderThanDays, char backupDrive, int spaceLimitGB);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminSetConnectionClosedCallback")]
    private static extern void AdminSetConnectionClosedCallback_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminDeleteDataFlush")]
    private static extern int AdminDeleteDataFlush_v22(IntPtr type, bool idsSelected);

    /// <summary>
    /// Appends an id and a flag to a list held on the native side. In this class that list is
    /// always cleared before use and then consumed by one of the flush calls.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminAddId")]
    private static extern void AdminAddId_v22(UInt32 id, bool flag);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminClearIds")]
    private static extern void AdminClearIds_v22();

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminGetCount")]
    private static extern int AdminGetCount_v22(IntPtr type, ref UInt32 count);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminGetBackupTypeSettings")]
    private static extern int AdminGetBackupTypeSettings_v22(ref bool accountsDataEnabled, ref bool reportsEnabled, ref bool layoutsEnabled, ref bool attachmentsEnabled, ref bool imagesEnabled, ref bool archivesEnabled, ref bool tmailDatabaseEnabled, ref bool hmrcSubmissionsEnabled);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminSetBackupTypeSettings")]
    private static extern int AdminSetBackupTypeSettings_v22(bool accountsDataEnabled, bool reportsEnabled, bool layoutsEnabled, bool attachmentsEnabled, bool imagesEnabled, bool archivesEnabled, bool tmailDatabaseEnabled, bool hmrcSubmissionsEnabled);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminGetTotalBackupBytes")]
    private static extern int AdminGetTotalBackupBytes_v22(ref Int64 bytes);

    /// <summary>
    /// Fills a caller-owned byte buffer of the given length. GetServerFixedDrives supplies and
    /// reads that buffer.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminGetServerDrives")]
    private static extern int AdminGetServerDrives_v22(IntPtr driveBuffer, Int32 length);

    /// <summary>
    /// The native side chooses the observer id and writes it back through the reference. The same
    /// id is later passed to the unregister call.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminRegisterBackupRestoreNotifications")]
    private static extern int AdminRegisterBackupRestoreNotifications_v22(IntPtr pCallback, ref UInt32 observerId);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminUnregisterBackupRestoreNotifications")]
    private static extern int AdminUnregisterBackupRestoreNotifications_v22(UInt32 observerId);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "ADMSetProxy")]
    private static extern int ADMSetProxy_v22(bool fUseProxy, IntPtr proxyAddress, IntPtr domain, IntPtr username, IntPtr password);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AdminGetProxySettings")]
    private static extern int AdminGetProxySettings_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "SelectConnection")]
    public static extern void SelectConnection_v22(int id);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "UnloadConnection")]
    private static extern void UnloadConnection_v22(int id);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetDataServiceRegSettings")]
    private static extern int GetDataServiceRegSettings_v22(IntPtr callback);

    /// <summary>
    /// Twenty-two parameters, all bool except requestTimeoutMs. Because nearly all share one type,
    /// swapping two arguments still compiles but sends the wrong flags, so the order must follow
    /// the native signature exactly.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "SetDataServiceRegSettings")]
    private static extern int SetDataServiceRegSettings_v22(bool dataServiceLoggingEnabled, bool logErrors, bool logWarnings, bool logInformation, bool logVerbose, bool logGeneral, bool logCloud, bool logHttpRequest, bool logVerbQueue, bool logBackgroundTasks, bool logFileIO,  bool disableLogFileTruncation, bool controlServiceLoggingEnabled, bool disableUdp, bool disableTrafficEncryption, bool requestTimeoutEnabled, Int32 requestTimeoutMs, bool disableCrashDumps, bool disableClientNotifications, bool enableBackupLogging, bool enableRestoreLogging, bool retainSnapshots);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "DownloadServerFile")]
    private static extern int DownloadServerFile_v22(IntPtr pServerPath, IntPtr pLocalPath);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "UploadServerFile")]
    private static extern int UploadServerFile_v22(IntPtr pLocalPath, IntPtr pServerPath);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetServerThreadStatus")]
    private static extern int GetServerThreadStatus_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetDataServiceConnections")]
    private static extern int GetDataServiceConnections_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetCompaniesExList")]
    private static extern int GetCompaniesExList_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "QueryFileSessions")]
    private static extern int QueryFileSessions_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetMemoryUsage")]
    private static extern int GetMemoryUsage_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetServiceCallCount")]
    private static extern Int32 GetServiceCallCount_v22(IntPtr callback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetRequestName")]
    private static extern bool GetRequestName_v22(IntPtr callback, UInt32 requestType);

    /// <summary>
    /// Public so callers can flush DNS without going through an instance method.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "FlushDns")]
    public static extern bool FlushDns_v22();

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "QueryDataServiceInfo")]
    private static extern bool QueryDataServiceInfo_v22(IntPtr callback);

    /// <summary>
    /// The scheme is passed as a plain Int32. Authenticate casts its AuthScheme enum to produce it.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "AuthenticateCredentials")]
    private static extern int AuthenticateCredentials_v22(Int32 authScheme, IntPtr user, IntPtr password, IntPtr domain);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "QueryCrashDumps")]
    private static extern int QueryCrashDumps_v22(IntPtr callback);

    /// <summary>
    /// Public with no instance wrapper. The v23 equivalent is exposed below as
    /// AdminSetClientType_v23.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "SetAppType")]
    public static extern void SetAppType_v22(Int32 connectionType);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "RegisterDebugEventsCallback")]
    public static extern void RegisterDebugEventsCallback_v22(IntPtr callback, IntPtr lostCallback, IntPtr hashCallback);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "RegisterDebugEventsHost")]
    public static extern Int32 RegisterDebugEventsHost_v22(IntPtr host);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "GetCloudDatasetId")]
    private static extern Int32 GetCloudDatasetId_v22(IntPtr callback, IntPtr dataPath, bool checkConfig);

    /// <summary>
    /// The v22 forms of the three dataset-delete calls take a known-host pointer. Their v23
    /// counterparts below take fewer arguments.
    /// </summary>
    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "DeleteDatasetFromSageDrive")]
    private static extern Int32 DeleteDatasetFromSageDrive_v22_Q2(IntPtr dataPath, IntPtr knownHost);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "DeleteCollaborateFolder")]
    private static extern Int32 DeleteCollaborateFolder_v22_Q2(IntPtr dataPath, bool checkConfig, IntPtr knownHost);

    [DllImport(@"sg50AdminDll_v22.dll", EntryPoint = "DeleteDatasetFromSageDriveFolder")]
    private static extern Int32 DeleteDatasetFromSageDriveFolder_V22_Q2(IntPtr dataPath, IntPtr cloudDataset, IntPtr knownHost);

    /// <summary>
    /// Imports from the v23 library, the set that most public methods call. Connect entry points
    /// take a numeric client type instead of an app name. The single connection check is joined by
    /// separate data-service and control-service checks.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminIsConnected")]
    private static extern bool AdminIsConnected_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminIsConnectedToDataService")]
    private static extern bool AdminIsConnectedToDataService_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminIsConnectedToControlService")]
    private static extern bool AdminIsConnectedToControlService_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminSilenceUi")]
    private static extern void AdminSilenceUi_v23();

    /// <summary>
    /// Connect uses this entry point. Connect_Raw uses AdminConnect_Raw below.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminConnect")]
    private static extern int AdminConnect_v23(IntPtr host, Int32 clientType);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminConnect_Raw")]
    private static extern int AdminConnect_Raw_v23(IntPtr host, Int32 clientType);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminDisconnect")]
    private static extern void AdminDisconnect_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminQueryData")]
    private static extern int AdminQueryData_v23(IntPtr callback, IntPtr type, UInt32 startId, UInt32 count, ref UInt32 totalCount);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminClearSortCriteria")]
    private static extern int AdminClearSortCriteria_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminClearFilterCriteria")]
    private static extern int AdminClearFilterCriteria_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminAddSortCriterion")]
    private static extern int AdminAddSortCriterion_v23(UInt32 column, bool descending);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminAddFilterCriterion")]
    private static extern int AdminAddFilterCriterion_v23(UInt32 column, UInt32 op, IntPtr value);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminFlushBackupEnabled")]
    private static extern int AdminFlushBackupEnabled_v23();

    /// <summary>
    /// The flush paired with AdminAddId for SetOneDriveBackupEnabled, just as
    /// AdminFlushBackupEnabled serves SetBackupEnabled.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminFlushOneDriveBackupEnabled")]
    private static extern int AdminFlushOneDriveBackupEnabled_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminGetSettings")]
    private static extern int AdminGetSettings_v23(IntPtr callback);

    /// <summary>
    /// Twelve parameters. SetSettings passes them in exactly this order, converting each string to
    /// an ANSI buffer and each unsigned setting to Int32.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminSetSettings")]
    private static extern int AdminSetSettings_v23(bool dailyBackupEnabled, IntPtr dailyBackupTime, bool regularBackupEnabled, int regularBackupIntervalHours, IntPtr dailyBackupStartingAt, int deleteBackupsOlderThanDays, int deleteCheckDataOlderThanDays, char backupDrive, int spaceLimitGB, IntPtr mainBackupLocation, IntPtr backupLocationSubfolder, bool isEmailNotificationsEnabled);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminSetConnectionClosedCallback")]
    private static extern void AdminSetConnectionClosedCallback_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminDeleteDataFlush")]
    private static extern int AdminDeleteDataFlush_v23(IntPtr type, bool idsSelected);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminAddId")]
    private static extern void AdminAddId_v23(UInt32 id, bool flag);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminClearIds")]
    private static extern void AdminClearIds_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminGetCount")]
    private static extern int AdminGetCount_v23(IntPtr type, ref UInt32 count);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminGetBackupTypeSettings")]
    private static extern int AdminGetBackupTypeSettings_v23(ref bool accountsDataEnabled, ref bool reportsEnabled, ref bool layoutsEnabled, ref bool attachmentsEnabled, ref bool imagesEnabled, ref bool archivesEnabled, ref bool tmailDatabaseEnabled, ref bool hmrcSubmissionsEnabled);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminSetBackupTypeSettings")]
    private static extern int AdminSetBackupTypeSettings_v23(bool accountsDataEnabled, bool reportsEnabled, bool layoutsEnabled, bool attachmentsEnabled, bool imagesEnabled, bool archivesEnabled, bool tmailDatabaseEnabled, bool hmrcSubmissionsEnabled);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminGetTotalBackupBytes")]
    private static extern int AdminGetTotalBackupBytes_v23(ref Int64 bytes);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminGetServerDrives")]
    private static extern int AdminGetServerDrives_v23(IntPtr driveBuffer, Int32 length);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminRegisterBackupRestoreNotifications")]
    private static extern int AdminRegisterBackupRestoreNotifications_v23(IntPtr pCallback, ref UInt32 observerId);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminUnregisterBackupRestoreNotifications")]
    private static extern int AdminUnregisterBackupRestoreNotifications_v23(UInt32 observerId);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "ADMSetProxy")]
    private static extern int ADMSetProxy_v23(bool fUseProxy, IntPtr proxyAddress, IntPtr domain, IntPtr username, IntPtr password);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminGetProxySettings")]
    private static extern int AdminGetProxySettings_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "SelectConnection")]
    public static extern void SelectConnection_v23(int id);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "UnloadConnection")]
    private static extern void UnloadConnection_v23(int id);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetDataServiceRegSettings")]
    private static extern int GetDataServiceRegSettings_v23(IntPtr callback);

    /// <summary>
    /// Same twenty-two-parameter layout as the v22 import. SetDataServiceRegSettings fills it from
    /// the m_ fields in this order.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "SetDataServiceRegSettings")]
    private static extern int SetDataServiceRegSettings_v23(bool dataServiceLoggingEnabled, bool logErrors, bool logWarnings, bool logInformation, bool logVerbose, bool logGeneral, bool logCloud, bool logHttpRequest, bool logVerbQueue, bool logBackgroundTasks, bool logFileIO, bool disableLogFileTruncation, bool controlServiceLoggingEnabled, bool disableUdp, bool disableTrafficEncryption, bool requestTimeoutEnabled, Int32 requestTimeoutMs, bool disableCrashDumps, bool disableClientNotifications, bool enableBackupLogging, bool enableRestoreLogging, bool retainSnapshots);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "DownloadServerFile")]
    private static extern int DownloadServerFile_v23(IntPtr pServerPath, IntPtr pLocalPath);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "UploadServerFile")]
    private static extern int UploadServerFile_v23(IntPtr pLocalPath, IntPtr pServerPath);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetServerThreadStatus")]
    private static extern int GetServerThreadStatus_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetDataServiceConnections")]
    private static extern int GetDataServiceConnections_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetCompaniesExList")]
    private static extern int GetCompaniesExList_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "QueryFileSessions")]
    private static extern int QueryFileSessions_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetMemoryUsage")]
    private static extern int GetMemoryUsage_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetServiceCallCount")]
    private static extern Int32 GetServiceCallCount_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetRequestName")]
    private static extern bool GetRequestName_v23(IntPtr callback, UInt32 requestType);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "FlushDns")]
    public static extern bool FlushDns_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "QueryDataServiceInfo")]
    private static extern bool QueryDataServiceInfo_v23(IntPtr callback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AuthenticateCredentials")]
    private static extern int AuthenticateCredentials_v23(Int32 authScheme, IntPtr user, IntPtr password, IntPtr domain);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "QueryCrashDumps")]
    private static extern int QueryCrashDumps_v23(IntPtr callback);

    /// <summary>
    /// The native entry point SetAppType is bound here under the managed name
    /// AdminSetClientType_v23. Callers must use that name, since no SetAppType_v23 exists.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "SetAppType")]
    public static extern void AdminSetClientType_v23(Int32 clientType);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "RegisterDebugEventsCallback")]
    public static extern void RegisterDebugEventsCallback_v23(IntPtr callback, IntPtr lostCallback, IntPtr hashCallback);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "RegisterDebugEventsHost")]
    public static extern Int32 RegisterDebugEventsHost_v23(IntPtr host);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "GetCloudDatasetId")]
    private static extern Int32 GetCloudDatasetId_v23(IntPtr callback, IntPtr dataPath, bool checkConfig);

    /// <summary>
    /// These three delete imports take only the path, the path and a flag, or the dataset id. The
    /// matching public methods wrap each one under _lock.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "DeleteDatasetFromSageDrive")]
    private static extern Int32 DeleteDatasetFromSageDrive_v23(IntPtr dataPath);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "DeleteCollaborateFolder")]
    private static extern Int32 DeleteCollaborateFolder_v23(IntPtr dataPath, bool checkConfig);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "DeleteDatasetFromSageDriveFolder")]
    private static extern Int32 DeleteDatasetFromSageDriveFolder_V23(IntPtr cloudDataset);

    /// <summary>
    /// Returns a raw Int32. CreateBackupLocation hands it to the caller without going through
    /// ToServiceCallResult.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminCreateBackupLocation")]
    private static extern Int32 AdminCreateBackupLocation_V23(IntPtr backupLocation);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminGetAvailableBackupLocations")]
    private static extern Int32 AdminGetAvailableBackupLocations_v23(IntPtr callback);

    /// <summary>
    /// Native BecomeMainSite and FireEvent are bound under Admin-prefixed managed names.
    /// BecomeMainSite returns a Boolean, not a result code.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "BecomeMainSite")]
    private static extern Boolean AdminBecomeMainSite_v23(IntPtr dataPath, Int32 priorityLevel);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "FireEvent")]
    private static extern Int32 AdminFireEvent_v23(Int32 eventScope, Int32 eventZone, Int32 eventType, Int32 eventState, IntPtr pDataPath, IntPtr pParam);

    /// <summary>
    /// Email notifications use their own native list: clear, add one entry per id, then flush with
    /// AdminFlushEmailNotifications.
    /// </summary>
    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminAddEmailNotification")]
    private static extern void AdminAddEmailNotification_v23(UInt32 id, IntPtr emailNotification);

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminClearEmailNotifications")]
    private static extern void AdminClearEmailNotifications_v23();

    [DllImport(@"sg50AdminDll_v23.dll", EntryPoint = "AdminFlushEmailNotifications")]
    private static extern Int32 AdminFlushEmailNotifications_v23(bool configOnly);


    /// <summary>
    /// Serialises the calls that use the scratch fields below and the native sort, filter and id
    /// lists, so two threads cannot interleave their rows or criteria.
    /// </summary>
    Object _lock = new Object();
    /// <summary>
    /// Scratch buffer for GetServerFixedDrives. Its contents persist between calls and are copied
    /// into the native buffer before each call.
    /// </summary>
    Byte[] _driveArray = new Byte[26]; 
    
    /// <summary>
    /// Filled by QueryCallback, one list per record kind. QueryData empties all four before each
    /// query.
    /// </summary>
    List<User> _users = new List<User>();
    List<Company> _companies = new List<Company>();
    List<Backup> _backups = new List<Backup>();
    List<CheckDataResult> _checkDataResults = new List<CheckDataResult>();
    /// <summary>
    /// Filled by GetToNotificationEmailAddressCallback during GetToNotificationEmailAddress.
    /// </summary>
    List<EmailNotification> _emailNotifications = new List<EmailNotification>();

    /// <summary>
    /// Each delegate turned into a function pointer for native code must stay referenced for as
    /// long as native code may call it. Keeping these in instance fields ties their lifetime to
    /// this object.
    /// </summary>
    QueryCallbackDelegate _QueryCallbackDelegate;

    /// <summary>
    /// Written field by field by GetSettingsCallback and copied out by GetSettings only when the
    /// native call succeeds.
    /// </summary>
    Settings _settings;
    GetSettingsDelegate _GetSettingsDelegate;

    /// <summary>
    /// Written by GetProxySettingsCallback and copied out by GetProxySettings on success.
    /// </summary>
    ProxySettings _proxySettings;
    GetProxySettingsDelegate _GetProxySettingsDelegate;
    /// <summary>
    /// The internal forwarder registered with native code. It passes each closed-connection notice
    /// to _UserconnectionClosedDelegate, which holds the caller's handler.
    /// </summary>
    ConnectionClosedDelegate _ConnectionClosedDelegate;
    ConnectionClosedDelegate _UserconnectionClosedDelegate;

    /// <summary>
    /// Written by OnGetRegSettings and copied out by GetDataServiceRegSettings on success.
    /// </summary>
    DataServiceRegSettings _dataServiceRegSettings;
    GetRegSettingsDelegate _GetRegSettingsDelegate;

    /// <summary>
    /// Each list and delegate pair below works the same way. The method clears the list, the
    /// callback appends one entry per native invocation, and the public method returns the list.
    /// </summary>
    List<ServerThread> _serverThreads = new List<ServerThread>();
    GetServerThreadStatusDelegate _GetServerThreadStatusDelegate;

    List<DataServiceConnection> _dataServiceConnections = new List<DataServiceConnection>();
    GetDataServiceConnectionsDelegate _GetDataServiceConnectionsDelegate;

    List<CompanyEx> _companiesEx = new List<CompanyEx>();
    GetCompaniesExDelegate _GetCompaniesExDelegate;

    List<FileSession> _fileSessions = new List<FileSession>();
    QueryFileSessionsDelegate _QueryFileSessionsDelegate;

    List<MemUsage> _memUsage = new List<MemUsage>();
    GetMemoryUsageDelegate _GetMemoryUsageDelegate;

    List<ServiceCallStat> _ServiceCallStats = new List<ServiceCallStat>(); 
    GetServiceCallCountDelegate _GetServiceCallCountDelegate;

    /// <summary>
    /// Single-value results. They start as empty strings and keep their last value until a later
    /// callback overwrites them.
    /// </summary>
    string _serviceCallName = "";
    GetServiceCallNameDelegate _GetServiceCallNameDelegate;

    string _dataServiceInfo = "";
    GetDataServiceInfoDelegate _GetDataServiceInfoDelegate;

    List<string> _crashDumps = new List<string>();
    QueryCrashDumpsDelegate _QueryCrashDumpsDelegate;

    /// <summary>
    /// Compared against the majorVersion passed to Connect_Raw. Only these three values select a
    /// library.
    /// </summary>
    const int _V23 = 23;
    const int _V22 = 22;
    const int _V21 = 21;

    /// <summary>
    /// Zero until Connect_Raw succeeds. No version branch matches zero, so the version-dispatching
    /// methods do nothing or report failure before that.
    /// </summary>
    int _majorVersion;

    /// <summary>
    /// The caller's debug event handler and connection-lost handler are stored here. The internal
    /// _DebugEventCallbackDelegate receives native events and forwards them.
    /// </summary>
    DebugEventDelegate _DebugEventDelegate;
    DebugEventConnectionLostDelegate _DebugEventConnectionLostDelegate;
    DebugEventCallbackDelegate _DebugEventCallbackDelegate;
    /// <summary>
    /// Accumulates hash rows between end-of-set markers in OnHashCallback.
    /// </summary>
    List<FileHash> _hashes = new List<FileHash>();
    HashCallbackDelegate _HashCallbackDelegate;
    /// <summary>
    /// Null until SetHashSetCompleteDelegate is called. OnHashCallback checks for null before
    /// invoking it.
    /// </summary>
    HashSetCompleteDelegate _HashSetCompleteDelegate;

    string _cloudDatasetId = "";
    GetCloudDatasetIdDelegate _GetCloudDatasetIdDelegate;

    List<string> _backupLocations = new List<string>();
    GetAvailableBackupLocationsDelegate _GetAvailableBackupLocationsDelegate;

    GetToNotificationEmailAddressDelegate _GetToNotificationEmailAddressDelegate;

    /// <summary>
    /// Keeps each caller-supplied notification delegate alive for as long as its observer id is
    /// registered. The key is the id returned by the native register call.
    /// </summary>
    Dictionary<UInt32, BackupRestoreNotificationDelegate> _backupRestoreNotificationDelegates = new Dictionary<UInt32, BackupRestoreNotificationDelegate>();

    /// <summary>
    /// Creates every internal callback delegate once, so the function pointers derived from them
    /// stay valid for the object's lifetime. The caller-supplied handlers (debug events, connection
    /// lost, connection closed, hash set complete) are not created here and are set by their own
    /// methods.
    /// </summary>
    public AdminClient()
    {
      _QueryCallbackDelegate = new QueryCallbackDelegate(QueryCallback);
      _GetSettingsDelegate = new GetSettingsDelegate(GetSettingsCallback);
      _GetProxySettingsDelegate = new GetProxySettingsDelegate(GetProxySettingsCallback);
      _ConnectionClosedDelegate = new ConnectionClosedDelegate(ConnectionClosedCallback);
      _GetRegSettingsDelegate = new GetRegSettingsDelegate(OnGetRegSettings);
      _GetServerThreadStatusDelegate = new GetServerThreadStatusDelegate(OnGetServerThreadStatusCallback);
      _GetDataServiceConnectionsDelegate = new GetDataServiceConnectionsDelegate(OnGetDataServiceConnectionsCallback);
      _GetCompaniesExDelegate = new GetCompaniesExDelegate(OnGetCompaniesExCallback);
      _QueryFileSessionsDelegate = new QueryFileSessionsDelegate(OnQueryFileSessionsCallback);
      _GetMemoryUsageDelegate = new GetMemoryUsageDelegate(OnGetMemoryUsageCallback);
      _GetServiceCallCountDelegate = new GetServiceCallCountDelegate(OnGetServiceCallCountCallback);      
      _GetServiceCallNameDelegate = new GetServiceCallNameDelegate(OnGetServiceCallNameCallback);
      _GetDataServiceInfoDelegate = new GetDataServiceInfoDelegate(OnGetDataServiceInfoCallback);
      _QueryCrashDumpsDelegate = new QueryCrashDumpsDelegate(OnQueryCrashDumpsCallback);

      _DebugEventCallbackDelegate = new DebugEventCallbackDelegate(OnDebugEventCallback);
      _HashCallbackDelegate = new HashCallbackDelegate(OnHashCallback);

      _GetCloudDatasetIdDelegate = new GetCloudDatasetIdDelegate(OnGetCloudDatasetIdCallback);

      _GetAvailableBackupLocationsDelegate = new GetAvailableBackupLocationsDelegate(OnGetAvailableBackupLocationsCallback);
      _GetToNotificationEmailAddressDelegate = new GetToNotificationEmailAddressDelegate(GetToNotificationEmailAddressCallback);
    }

    /// <summary>
    /// Releases nothing. Callers end a session with Disconnect.
    /// </summary>
    void IDisposable.Dispose()
    {
    }

    /// <summary>
    /// Asks whichever library Connect_Raw recorded. Returns false while _majorVersion is zero or
    /// any unrecognised value.
    /// </summary>
    public Boolean IsConnected()
    {
      if (_majorVersion == _V21)
        return AdminIsConnected_v21();
      if (_majorVersion == _V22)
        return AdminIsConnected_v22();
      if (_majorVersion == _V23)
        return AdminIsConnected_v23();

      return false;
    }

    /// <summary>
    /// Only v23 tells data-service and control-service connections apart. For v21 and v22 both
    /// questions fall back to the single IsConnected check.
    /// </summary>
    public Boolean IsConnectedToDataService()
    {
      if (_majorVersion == _V23)
        return AdminIsConnectedToDataService_v23();
      
      return IsConnected();
    }

    public Boolean IsConnectedToControlService()
    {
      if (_majorVersion == _V23)
        return AdminIsConnectedToControlService_v23();

      return IsConnected();
    }


    /// <summary>
    /// Calls the v23 entry point whatever version Connect_Raw recorded.
    /// </summary>
    public void SilenceUi()
    {
      AdminSilenceUi_v23();
    }

    /// <summary>
    /// Connects through the v23 AdminConnect entry point, passing the client type as an Int32.
    /// Unlike Connect_Raw, this leaves _majorVersion unchanged, so the version-dispatching methods
    /// keep whatever value was already there.
    /// </summary>
    public ServiceCallResult Connect(String host, String appName, ClientType clientType)
    {
      // The ANSI copy of the host name is freed right after the call returns, so the pointer is
      // only valid during that call.
      IntPtr pHost = Marshal.StringToHGlobalAnsi(host);
      Int32 result = AdminConnect_v23(pHost, (Int32)clientType);
      Marshal.FreeHGlobal(pHost);

      return ToServiceCallResult(result);
    }

    /// <summary>
    /// Picks the connect entry point from majorVersion. v21 and v22 receive the app-name string and
    /// v23 receives the client type.
    /// </summary>
    public ServiceCallResult Connect_Raw(String host, int majorVersion, String appName, ClientType clientType)
    {
      IntPtr pHost = Marshal.StringToHGlobalAnsi(host);
      IntPtr pAppName = Marshal.StringToHGlobalAnsi(appName);

      // Starts at 9, which ToServiceCallResult maps to UnknownVersion. For example, majorVersion
      // 20 matches no branch, so the method returns UnknownVersion without calling any library.
      Int32 result = 9;

      if (majorVersion == _V21)
        result = AdminConnect_Raw_v21(pHost, pAppName);

      if (majorVersion == _V22)
        result = AdminConnect_Raw_v22(pHost, pAppName);

      if(majorVersion == _V23)
        result = AdminConnect_Raw_v23(pHost, (Int32)clientType);

      Marshal.FreeHGlobal(pHost);
      Marshal.FreeHGlobal(pAppName);

      // The version is recorded only when the native call returns 1 (Success). A failed attempt
      // leaves the earlier value in place.
      if (result == 1)
      {
        _majorVersion = majorVersion;
      }
      return ToServiceCallResult(result);
    }

    /// <summary>
    /// Does nothing while _majorVersion is zero. It does not reset _majorVersion, so IsConnected
    /// keeps asking the same library afterwards.
    /// </summary>
    public void Disconnect()
    {
      if (_majorVersion == _V21)
        AdminDisconnect_v21();
      if (_majorVersion == _V22)
        AdminDisconnect_v22();
      if (_majorVersion == _V23)
        AdminDisconnect_v23();
    }

    /// <summary>
    /// Builds the function pointer from the caller's own delegate rather than from an internal
    /// forwarder.
    /// </summary>
    public ServiceCallResult RegisterBackupRestoreNotifications(BackupRestoreNotificationDelegate backupRestoreNotificationDelegate, ref UInt32 observerId)
    {
      IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(backupRestoreNotificationDelegate);
      Int32 result = AdminRegisterBackupRestoreNotifications_v23(pCallback, ref observerId);
      // Stored only on success, under the id the native side returned. Registering again under an
      // id already present replaces the earlier delegate.
      if (result == 1)
        _backupRestoreNotificationDelegates[observerId] = backupRestoreNotificationDelegate;
      return ToServiceCallResult(result);
    }

    public ServiceCallResult UnregisterBackupRestoreNotifications(UInt32 observerId)
    {
      Int32 result = AdminUnregisterBackupRestoreNotifications_v23(observerId);
      // The delegate is dropped only after the native side confirms, so a failed unregister keeps
      // it alive.
      if (result == 1)
        _backupRestoreNotificationDelegates.Remove(observerId);
      return ToServiceCallResult(result);
    }

    /// <summary>
    /// Uses the generic AdminQueryData call with the fixed type name "EmailNotification" and a
    /// dedicated callback. Unlike QueryData, it appends to items without clearing them first.
    /// </summary>
    public ServiceCallResult GetToNotificationEmailAddress(UInt32 startId, UInt32 count, ref List<EmailNotification> items, ref UInt32 totalCount, List<SortCriterion> sortCriteria, List<FilterCriterion> filterCriteria)
    {
      lock (_lock)
      {
        _emailNotifications.Clear();

        SetSortsAndFilters(sortCriteria, filterCriteria);
        IntPtr pType = Marshal.StringToHGlobalAnsi("EmailNotification");
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetToNotificationEmailAddressDelegate);
        Int32 result = AdminQueryData_v23(pCallback, pType, startId, count, ref totalCount);
        Marshal.FreeHGlobal(pType);

        // Sort and filter criteria are cleared on the native side before the early return, so a
        // failed query does not leave its criteria applied to the next call.
        ServiceCallResult res = ToServiceCallResult(result);
        AdminClearSortCriteria_v23();
        AdminClearFilterCriteria_v23();

        if (res != ServiceCallResult.Success)
          return res;

        foreach (var v in _emailNotifications)
        {
          items.Add(v);
        }

        return res;
      }
    }

    /// <summary>
    /// The simple name of T selects both the server-side record kind and the QueryCallback branch.
    /// For example, QueryData&lt;User&gt; sends "User", each row arrives with query "User", lands
    /// in _users and is then copied into items. Only Backup, CheckDataResult, User and Company are
    /// copied out. Any other T returns the native result with items left empty. The match compares
    /// names only, so a type in another namespace with one of these names matches as well.
    /// </summary>
    public ServiceCallResult QueryData<T>(UInt32 startId, UInt32 count, ref List<T> items, ref UInt32 totalCount, List<SortCriterion> sortCriteria, List<FilterCriterion> filterCriteria)
    {
      lock (_lock)
      {
        // All four lists are cleared because only one of them is filled per call, and rows from an
        // earlier query of another kind would otherwise remain.
        _users.Clear();
        _companies.Clear();
        _backups.Clear();
        _checkDataResults.Clear();
        items.Clear();

        SetSortsAndFilters(sortCriteria, filterCriteria);
        IntPtr pType = Marshal.StringToHGlobalAnsi(typeof(T).Name);
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_QueryCallbackDelegate);
        Int32 result = AdminQueryData_v23(pCallback, pType, startId, count, ref totalCount);
        Marshal.FreeHGlobal(pType);

        // Criteria are cleared after the call, success or not, before the result is checked.
        ServiceCallResult res = ToServiceCallResult(result);
        AdminClearSortCriteria_v23();
        AdminClearFilterCriteria_v23();

        if (res != ServiceCallResult.Success)
          return res;

        // Each stored object is already of type T here. Convert.ChangeType only turns it back from
        // object into T for the list.
        if (typeof(T).Name == typeof(Backup).Name)
        {
          foreach (var v in _backups)
          {
            items.Add((T)Convert.ChangeType(v, typeof(T)));
          }
        }
        if (typeof(T).Name == typeof(CheckDataResult).Name)
        {
          foreach (var v in _checkDataResults)
          {
            items.Add((T)Convert.ChangeType(v, typeof(T)));
          }
        }
        if (typeof(T).Name == typeof(User).Name)
        {
          foreach (var v in _users)
          {
            items.Add((T)Convert.ChangeType(v, typeof(T)));
          }
        }
        if (typeof(T).Name == typeof(Company).Name)
        {
          foreach (var v in _companies)
          {
            items.Add((T)Convert.ChangeType(v, typeof(T)));
          }
        }


          return res;
      }
    }

    /// <summary>
    /// Builds the native id list with every flag false, then flushes a delete for the record kind
    /// named by T. idsSelected is passed through to the native side unchanged.
    /// </summary>
    public ServiceCallResult DeleteData<T>(List<UInt32> ids, Boolean idsSelected)
    {
      lock (_lock)
      {
        IntPtr klass;

        // Cleared first so ids left over from an earlier flush call are not deleted as well.
        AdminClearIds_v23();
        foreach (UInt32 id in ids)
        {
          AdminAddId_v23(id, false);
        }
        klass = Marshal.StringToHGlobalAnsi(typeof(T).Name);
        Int32 result = AdminDeleteDataFlush_v23(klass, idsSelected);
        Marshal.FreeHGlobal(klass);
        // Cleared again afterwards so the next clear, add, flush sequence starts empty.
        AdminClearIds_v23();

        return ToServiceCallResult(result);
      }
    }

    /// <summary>
    /// Counts records of the kind named by T under the given filters. No sort is applied because
    /// null sort criteria add nothing.
    /// </summary>
    public ServiceCallResult GetCount<T>(List<FilterCriterion> filterCriteria, ref UInt32 count)
    {
      lock (_lock)
      {
        IntPtr klass;
        ServiceCallResult res;

        SetSortsAndFilters(null, filterCriteria);

        klass = Marshal.StringToHGlobalAnsi(typeof(T).Name);
        res = ToServiceCallResult(AdminGetCount_v23(klass, ref count));
        Marshal.FreeHGlobal(klass);

        // Criteria are cleared after counting so they do not carry over into the next query.
        AdminClearSortCriteria_v23();
        AdminClearFilterCriteria_v23();

        return res;
      }
    }

    /// <summary>
    /// The native call fills _settings through GetSettingsCallback before returning.
    /// </summary>
    public ServiceCallResult GetSettings(ref Settings settings)
    {
      lock (_lock)
      {
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetSettingsDelegate);
        Int32 result = AdminGetSettings_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          // The caller's settings are replaced only on success. On failure they keep whatever
          // value they had.
          settings = _settings;
        }
        return res;
      }
    }

    /// <summary>
    /// The four string settings become ANSI buffers that live only for this call. Unsigned settings
    /// are cast to Int32, so a value above Int32.MaxValue arrives negative in the default unchecked
    /// context; for example, 2147483648 is sent as -2147483648.
    /// </summary>
    public ServiceCallResult SetSettings(Settings settings)
    {
      lock (_lock)
      {
        IntPtr dailyBackupTime = Marshal.StringToHGlobalAnsi(settings.DailyBackupTime);
        IntPtr regularBackupStartingAt = Marshal.StringToHGlobalAnsi(settings.RegularBackupStartingAt);
        IntPtr mainBackupLocation = Marshal.StringToHGlobalAnsi(settings.MainBackupLocation);
        IntPtr backupLocationSubfolder = Marshal.StringToHGlobalAnsi(settings.BackupLocationSubfolder);

        ServiceCallResult res = ToServiceCallResult(AdminSetSettings_v23(settings.DailyBackupEnabled, dailyBackupTime, settings.RegularBackupEnabled, (Int32)settings.RegularBackupIntervalHours, regularBackupStartingAt,
          (Int32)settings.DeleteBackupsOlderThanDays, (Int32)settings.DeleteCheckDataOlderThanDays, settings.BackupDrive, (Int32)settings.SpaceLimitGB, mainBackupLocation, backupLocationSubfolder, settings.IsEmailNotificationEnabled));

        Marshal.FreeHGlobal(dailyBackupTime);
        Marshal.FreeHGlobal(regularBackupStartingAt);
        Marshal.FreeHGlobal(mainBackupLocation);
        Marshal.FreeHGlobal(backupLocationSubfolder);

        return res;
      }
    }

    /// <summary>
    /// Sends each company's id with its BackupEnabled flag, then flushes the whole list in one
    /// native call. Companies not in the list are not sent.
    /// </summary>
    public ServiceCallResult SetBackupEnabled(List<Company> companies)
    {
      lock (_lock)
      {
        AdminClearIds_v23();
        foreach (Company c in companies)
        {
          AdminAddId_v23(c.Id, c.BackupEnabled);
        }
        return ToServiceCallResult(AdminFlushBackupEnabled_v23());
      }
    }

    /// <summary>
    /// Same sequence as SetBackupEnabled, but it sends each company's IsOneDriveBackupEnabled flag
    /// and uses the matching flush.
    /// </summary>
    public ServiceCallResult SetOneDriveBackupEnabled(List<Company> companies)
    {
      lock (_lock)
      {
        AdminClearIds_v23();
        foreach (Company c in companies)
        {
          AdminAddId_v23(c.Id, c.IsOneDriveBackupEnabled);
        }
        return ToServiceCallResult(AdminFlushOneDriveBackupEnabled_v23());
      }
    }

    /// <summary>
    /// Rebuilds the native email list from scratch, then flushes it. configOnly is passed through
    /// to the flush unchanged.
    /// </summary>
    public ServiceCallResult SetEmailNotifications(List<EmailNotification> emailNotifications, bool configOnly)
    {
      lock (_lock)
      {
        AdminClearEmailNotifications_v23();
        foreach (EmailNotification c in emailNotifications)
        {
          // Each address buffer lives only for its own add call and is freed right after.
          IntPtr email = Marshal.StringToHGlobalAnsi(c.Email);
          AdminAddEmailNotification_v23(c.Id, email);
          Marshal.FreeHGlobal(email);
        }
        return ToServiceCallResult(AdminFlushEmailNotifications_v23(configOnly));
      }
    }

    /// <summary>
    /// The native call writes the eight flags straight into the caller's BackupFileTypes fields by
    /// reference. There is no callback and no scratch copy.
    /// </summary>
    public ServiceCallResult GetBackupTypeSettings(ref BackupFileTypes backupFileTypes)
    {
      lock (_lock)
      {
        return ToServiceCallResult(AdminGetBackupTypeSettings_v23(ref backupFileTypes.AccountsDataEnabled, ref backupFileTypes.ReportsEnabled, ref backupFileTypes.LayoutsEnabled, ref backupFileTypes.AttachmentsEnabled, ref backupFileTypes.ImagesEnabled, ref backupFileTypes.ArchivesEnabled, ref backupFileTypes.TmailDatabaseEnabled, ref backupFileTypes.HmrcSubmissionsEnabled));
      }
    }

    public ServiceCallResult SetBackupTypeSettings(BackupFileTypes backupFileTypes)
    {
      lock (_lock)
      {
        return ToServiceCallResult(AdminSetBackupTypeSettings_v23(backupFileTypes.AccountsDataEnabled, backupFileTypes.ReportsEnabled, backupFileTypes.LayoutsEnabled, backupFileTypes.AttachmentsEnabled, backupFileTypes.ImagesEnabled, backupFileTypes.ArchivesEnabled, backupFileTypes.TmailDatabaseEnabled, backupFileTypes.HmrcSubmissionsEnabled));
      }
    }

    /// <summary>
    /// Writes the byte total straight into the caller's variable.
    /// </summary>
    public ServiceCallResult GetTotalBackupBytes(ref long bytes)
    {
      lock (_lock)
      {
        return ToServiceCallResult(AdminGetTotalBackupBytes_v23(ref bytes));
      }
    }

    /// <summary>
    /// Replaces whatever criteria the native side holds. Null lists add nothing, so passing null
    /// for both leaves no criteria. Column and operator values are cast to UInt32, and each filter
    /// value buffer is freed after its own add call. Callers invoke this while holding _lock.
    /// </summary>
    protected void SetSortsAndFilters(List<SortCriterion> sortCriteria, List<FilterCriterion> filterCriteria)
    {
      AdminClearSortCriteria_v23();
      AdminClearFilterCriteria_v23();

      if (sortCriteria != null)
        foreach (var c in sortCriteria)
        {
          AdminAddSortCriterion_v23((UInt32)c.Column, c.Descending);
        }

      if (filterCriteria != null)
        foreach (var c in filterCriteria)
        {
          IntPtr val = Marshal.StringToHGlobalAnsi(c.Value);
          AdminAddFilterCriterion_v23((UInt32)c.Column, (UInt32)c.Operator, val);
          Marshal.FreeHGlobal(val);
        }
    }

    /// <summary>
    /// Maps native codes 1 to 10 onto named results. Every other value, including 0 and negative
    /// numbers, becomes Unsupported; for example, 11 or -1 both give Unsupported.
    /// </summary>
    public static ServiceCallResult ToServiceCallResult(Int32 result)
    {
      if (result == 1)
        return ServiceCallResult.Success;
      if (result == 2)
        return ServiceCallResult.ConnectionError;
      if (result == 3)
        return ServiceCallResult.AccessDenied;
      if (result == 4)
        return ServiceCallResult.DatabaseError;
      if (result == 5)
        return ServiceCallResult.NotConnected;
      if (result == 6)
        return ServiceCallResult.NotFound;
      if (result == 7)
        return ServiceCallResult.SettingsError;
      if (result == 8)
        return ServiceCallResult.ServiceError;
      if (result == 9)
        return ServiceCallResult.UnknownVersion;
      if (result == 10)
        return ServiceCallResult.DriveError;
      return ServiceCallResult.Unsupported;
    }

    /// <summary>
    /// Returns a fixed name for each listed hook type. Any value outside the list, such as a number
    /// cast to the enum that has no case here, falls through to "Dbg_Unknown".
    /// </summary>
    public static string DebugHookTypeToString(eDebugHookType t)
    {
      switch (t)
      {
        case eDebugHookType.Dbg_Unknown: return "Dbg_Unknown";
        case eDebugHookType.Dbg_AcquireLock: return "Dbg_AcquireLock";
        case eDebugHookType.Dbg_ReleaseLock: return "Dbg_ReleaseLock";
        case eDebugHookType.Dbg_RefreshLock: return "Dbg_RefreshLock";
        case eDebugHookType.Dbg_PushPayload: return "Dbg_PushPayload";
        case eDebugHookType.Dbg_PushRebase: return "Dbg_PushRebase";
        case eDebugHookType.Dbg_PullPayload: return "Dbg_PullPayload";
        case eDebugHookType.Dbg_PullRebase: return "Dbg_PullRebase";
        case eDebugHookType.Dbg_ReplayedChange: return "Dbg_ReplayedChange";
        case eDebugHookType.Dbg_ReplayedTruncate: return "Dbg_ReplayedTruncate";
        case eDebugHookType.Dbg_ReplayedRebase: return "Dbg_ReplayedRebase";
        case eDebugHookType.Dbg_FileError: return "Dbg_FileError";
        case eDebugHookType.Dbg_FileOpen: return "Dbg_FileOpen";
        case eDebugHookType.Dbg_FileClose: return "Dbg_FileClose";
        case eDebugHookType.Dbg_FileWrite: return "Dbg_FileWrite";
      };

      return "Dbg_Unknown";
    }

    /// <summary>
    /// Stores the caller's handler and registers the internal forwarder each time. Later calls only
    /// swap the stored handler, because the pointer handed to native code stays the same.
    /// </summary>
    public void SetConnectionClosedCallback(ConnectionClosedDelegate connectionClosedDelegate)
    {
      _UserconnectionClosedDelegate = connectionClosedDelegate;

      lock (_lock)
      {
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_ConnectionClosedDelegate);
        AdminSetConnectionClosedCallback_v23(pCallback);
      }
    }

    /// <summary>
    /// The native side fills a 26-byte buffer. Each non-zero byte becomes a drive string, and
    /// drives is cleared first so it holds only this call's result.
    /// </summary>
    public ServiceCallResult GetServerFixedDrives(ref List<string> drives)
    {
      drives.Clear();

      // Marshal.SizeOf of a byte is 1, so the length is 1 * 26 = 26 bytes.
      Int32 length = Marshal.SizeOf(_driveArray[0]) * _driveArray.Length;
      IntPtr pStr = Marshal.AllocHGlobal(length);
      // The previous contents of _driveArray go into the native buffer, so any byte the native
      // side leaves alone keeps its old value.
      Marshal.Copy(_driveArray, 0, pStr, _driveArray.Length);

      Int32 result = AdminGetServerDrives_v23(pStr, _driveArray.Length);

      Marshal.Copy(pStr, _driveArray, 0, _driveArray.Length);
      Marshal.FreeHGlobal(pStr);

      // Each non-zero byte is cast to a char. For example, byte 67 becomes 'C' and the string
      // "C:". Zero bytes are skipped, and the list follows buffer order.
      foreach (Byte b in _driveArray)
      {
        if(b>0)
        {
          char c = (char)b;
          drives.Add("" + c + ":");
        }
      }
      // The drive list is built before the result is checked, so it is filled even when the result
      // is not Success.
      return ToServiceCallResult(result);

    }

    /// <summary>
    /// Invoked by native code. It forwards to the handler stored by SetConnectionClosedCallback,
    /// which must have been called first.
    /// </summary>
    private void ConnectionClosedCallback(ref Int64 connectionId)
    {
      _UserconnectionClosedDelegate(ref connectionId);
    }

    /// <summary>
    /// One row per native invocation, appended to _emailNotifications for
    /// GetToNotificationEmailAddress to copy out.
    /// </summary>
    private void GetToNotificationEmailAddressCallback(UInt32 id, [MarshalAs(UnmanagedType.LPStr)] string toNotificationAddress)
    {
      var c = new EmailNotification();

      c.Id = id;
      c.Email = toNotificationAddress;

      _emailNotifications.Add(c);
    }

    /// <summary>
    /// One wide signature serves four record kinds. The query string picks the kind, and each kind
    /// reads only the arguments it needs, ignoring the rest. A query string matching none of the
    /// four adds nothing.
    /// </summary>
    private void QueryCallback(
      [MarshalAs(UnmanagedType.LPStr)] string query,
      UInt32 id,
      UInt32 companyId,
      [MarshalAs(UnmanagedType.LPStr)] string username,
      [MarshalAs(UnmanagedType.LPStr)] string machinename,
      [MarshalAs(UnmanagedType.LPStr)] string time,
      [MarshalAs(UnmanagedType.LPStr)] string company,
      Boolean backupEnabled,
      [MarshalAs(UnmanagedType.LPStr)] string filename,
      [MarshalAs(UnmanagedType.LPStr)] string path,
      UInt32 backupStatus,
      Int64 sizeBytes,
      UInt32 errors,
      UInt32 warnings,
      UInt32 comments,
      [MarshalAs(UnmanagedType.LPStr)] string version,
      UInt32 splitCount,
      Boolean overdriveEnabled,
      Boolean isBackupToOneDrive,
      UInt32 oneDriveBackupStatus,
      Int32 priorityLevel
      )
    {
      // Backup rows store the filename argument as BackupPath and cast the two status numbers to
      // their enums.
      if(query=="Backup")
      {
        var b = new Backup();
        b.Id = id;
        b.CompanyId = companyId;
        b.CompanyName = company;
        b.BackupPath = filename;
        b.Time = time;
        b.BackupStatus = (BackupState)backupStatus;
        b.SizeBytes = sizeBytes;
        b.DataVersion = version;
        b.OneDriveBackupStatus = (OneDriveBackupStatus)oneDriveBackupStatus;
        _backups.Add(b);
      }
      if (query == "CheckDataResult")
      {
        var c = new CheckDataResult();
        c.Id = id;
        c.CompanyId = companyId;
        c.CompanyName = company;
        c.Time = time;
        c.Errors = errors;
        c.Warnings = warnings;
        c.Comments = comments;
        c.DataVersion = version;
        c.SplitCount = splitCount;
        _checkDataResults.Add(c);
      }
      // User rows take the machine name as Client and the time as LoginTime. DataVersion is always
      // set to an empty string, and the version argument is not read for users.
      if (query == "User")
      {
        var u = new User();
        u.Id = id;
        u.UserName = username;
        u.Client = machinename;       
        u.LoginTime = time;
        u.CompanyName = company;
        u.DataVersion = "";
        _users.Add(u);
      }
      // Company rows are the only kind that read path, backupEnabled, overdriveEnabled,
      // isBackupToOneDrive and priorityLevel.
      if (query == "Company")
      {
        var c = new Company();
        c.Id = id;
        c.Path = path;
        c.BackupEnabled = backupEnabled;
        c.CompanyName = company;
        c.DataVersion = version;
        c.OverDriveEnabled = overdriveEnabled;
        c.IsOneDriveBackupEnabled = isBackupToOneDrive;
        c.PriorityLevel = priorityLevel;
        _companies.Add(c);
      }
    }

    /// <summary>
    /// Copies every argument into _settings. Signed counts are cast to UInt32, so a native -1
    /// becomes 4294967295 in the default unchecked context. limitReached and
    /// officeLicenseEntitlement are only read here; SetSettings does not send them.
    /// </summary>
    private void GetSettingsCallback(
      bool dailyBackupEnabled,
      [MarshalAs(UnmanagedType.LPStr)] string dailyBackupTime,
      bool regularBackupEnabled,
      Int32 regularBackupIntervalHours,
      [MarshalAs(UnmanagedType.LPStr)] string regularBackupStartingAt,
      Int32 deleteBackupsOlderThanDays,
      Int32 deleteCheckDataOlderThanDays,
      char backupDrive,
      Int32 spaceLimitGB,
      bool limitReached,
      [MarshalAs(UnmanagedType.LPStr)] string mainBackupLocation,
      [MarshalAs(UnmanagedType.LPStr)] string backupLocationSubfolder,
      bool isEmailedNotificationsEnabled,
      UInt32 officeLicenseEntitlement
      )
    {
      _settings.DailyBackupEnabled = dailyBackupEnabled;
      _settings.DailyBackupTime = dailyBackupTime;
      _settings.RegularBackupEnabled = regularBackupEnabled;
      _settings.RegularBackupIntervalHours = (UInt32)regularBackupIntervalHours;
      _settings.RegularBackupStartingAt = regularBackupStartingAt;
      _settings.DeleteBackupsOlderThanDays = (UInt32)deleteBackupsOlderThanDays;
      _settings.DeleteCheckDataOlderThanDays = (UInt32)deleteCheckDataOlderThanDays;
      _settings.BackupDrive = backupDrive;
      _settings.SpaceLimitGB = (UInt32)spaceLimitGB;
      _settings.LimitReached = limitReached;
      _settings.MainBackupLocation = mainBackupLocation;
      _settings.BackupLocationSubfolder = backupLocationSubfolder;
      _settings.IsEmailNotificationEnabled = isEmailedNotificationsEnabled;
      _settings.OfficeLicenseEntitlement = (OfficeLicenseEntitlement)officeLicenseEntitlement;
    }

    /// <summary>
    /// Arguments arrive as address, user, password, domain. That order differs from ADMSetProxy,
    /// which takes address, domain, username, password.
    /// </summary>
    private void GetProxySettingsCallback(bool useProxy, [MarshalAs(UnmanagedType.LPStr)] string proxyAddress, [MarshalAs(UnmanagedType.LPStr)] string proxyUser, [MarshalAs(UnmanagedType.LPStr)] string proxyPassword, [MarshalAs(UnmanagedType.LPStr)] string proxyDomain)
    {
      _proxySettings.UseProxy = useProxy;
      _proxySettings.ProxyAddress = proxyAddress;
      _proxySettings.UserName = proxyUser;
      _proxySettings.Password = proxyPassword;
      _proxySettings.Domain = proxyDomain;
    }

    /// <summary>
    /// Dispatches on the recorded version. The result stays UnknownVersion while _majorVersion is
    /// zero or unrecognised, and the string buffers are still allocated and freed in that case.
    /// </summary>
    public ServiceCallResult SetProxySettings(ProxySettings settings)
    {
      lock (_lock)
      {
        IntPtr proxyAddress = Marshal.StringToHGlobalAnsi(settings.ProxyAddress);
        IntPtr proxyDomain = Marshal.StringToHGlobalAnsi(settings.Domain);
        IntPtr userName = Marshal.StringToHGlobalAnsi(settings.UserName);
        IntPtr password = Marshal.StringToHGlobalAnsi(settings.Password);

        ServiceCallResult result = ServiceCallResult.UnknownVersion;

        // The domain goes before the username here, matching the import signatures rather than the
        // order of the ProxySettings fields.
        if (_majorVersion == _V21)
          result = ToServiceCallResult(ADMSetProxy_v21(settings.UseProxy, proxyAddress, proxyDomain, userName, password));

        if (_majorVersion == _V22)
          result = ToServiceCallResult(ADMSetProxy_v22(settings.UseProxy, proxyAddress, proxyDomain, userName, password));

        if (_majorVersion == _V23)
          result = ToServiceCallResult(ADMSetProxy_v23(settings.UseProxy, proxyAddress, proxyDomain, userName, password));

      Marshal.FreeHGlobal(proxyAddress);
        Marshal.FreeHGlobal(proxyDomain);
        Marshal.FreeHGlobal(userName);
        Marshal.FreeHGlobal(password);

        return result;
      }
    }

    /// <summary>
    /// Same version dispatch as SetProxySettings. The raw result starts at 9, so an unrecognised
    /// version yields UnknownVersion and settings stay unchanged.
    /// </summary>
    public ServiceCallResult GetProxySettings(ref ProxySettings settings)
    {
      lock (_lock)
      {
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetProxySettingsDelegate);
        Int32 result = 9;
        
        if (_majorVersion == _V21)
          result = AdminGetProxySettings_v21(pCallback);

        if (_majorVersion == _V22)
          result = AdminGetProxySettings_v22(pCallback);

        if (_majorVersion == _V23)
          result = AdminGetProxySettings_v23(pCallback);

        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          settings = _proxySettings;
        }
        return res;
      }
    }

    /// <summary>
    /// Fills _dataServiceRegSettings through OnGetRegSettings and copies it out only on success.
    /// </summary>
    public ServiceCallResult GetDataServiceRegSettings(ref DataServiceRegSettings dataServiceRegSettings)
    {
      lock (_lock)
      {
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetRegSettingsDelegate);
        Int32 result = GetDataServiceRegSettings_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          dataServiceRegSettings = _dataServiceRegSettings;
        }
        return res;
      }
    }

    /// <summary>
    /// Passes the twenty-two m_ fields in the exact order of the native signature. There are no
    /// strings, so nothing needs freeing.
    /// </summary>
    public ServiceCallResult SetDataServiceRegSettings(DataServiceRegSettings dataServiceRegSettings)
    {
      lock (_lock)
      {
        Int32 result = SetDataServiceRegSettings_v23(
          dataServiceRegSettings.m_DataServiceLoggingEnabled,
          dataServiceRegSettings.m_LogErrors,
          dataServiceRegSettings.m_LogWarnings,
          dataServiceRegSettings.m_LogInformation,
          dataServiceRegSettings.m_LogVerbose,
          dataServiceRegSettings.m_LogGeneral,
          dataServiceRegSettings.m_LogCloud,
          dataServiceRegSettings.m_LogHttpRequest,
          dataServiceRegSettings.m_LogVerbQueue,
          dataServiceRegSettings.m_LogBackgroundTasks,
          dataServiceRegSettings.m_LogFileIO,
          dataServiceRegSettings.m_DisableLogFileTruncation,
          dataServiceRegSettings.m_ControlServiceLoggingEnabled,
          dataServiceRegSettings.m_DisableUdp,
          dataServiceRegSettings.m_DisableTrafficEncryption,
          dataServiceRegSettings.m_RequestTimeoutEnabled,
          dataServiceRegSettings.m_RequestTimeoutMs,
          dataServiceRegSettings.m_DisableCrashDumps,
          dataServiceRegSettings.m_DisableClientNotifications,
          dataServiceRegSettings.m_EnableBackupLogging,
          dataServiceRegSettings.m_EnableRestoreLogging,
          dataServiceRegSettings.m_RetainSnapshots);

        return ToServiceCallResult(result);
      }
    }

    /// <summary>
    /// Mirrors the setter's argument order one to one into the m_ fields of
    /// _dataServiceRegSettings.
    /// </summary>
    private void OnGetRegSettings(bool dataServiceLoggingEnabled, bool logErrors, bool logWarnings, bool logInformation, bool logVerbose, bool logGeneral, bool logCloud, bool logHttpRequest, bool logVerbQueue, bool logBackgroundTasks, bool logFileIO,
      bool disableLogFileTruncation, bool controlServiceLoggingEnabled, bool disableUdp, bool disableTrafficEncryption, bool requestTimeoutEnabled, Int32 requestTimeoutMs, bool disableCrashDumps, bool disableClientNotifications, bool enableBackupLogging, bool enableRestoreLogging, bool retainSnapshots)
    {
      _dataServiceRegSettings.m_DataServiceLoggingEnabled = dataServiceLoggingEnabled;
      _dataServiceRegSettings.m_LogErrors = logErrors;
      _dataServiceRegSettings.m_LogWarnings = logWarnings;
      _dataServiceRegSettings.m_LogInformation = logInformation;
      _dataServiceRegSettings.m_LogVerbose = logVerbose;
      _dataServiceRegSettings.m_LogGeneral = logGeneral;
      _dataServiceRegSettings.m_LogCloud = logCloud;
      _dataServiceRegSettings.m_LogHttpRequest = logHttpRequest;
      _dataServiceRegSettings.m_LogVerbQueue = logVerbQueue;
      _dataServiceRegSettings.m_LogBackgroundTasks = logBackgroundTasks;
      _dataServiceRegSettings.m_LogFileIO = logFileIO;
      _dataServiceRegSettings.m_DisableLogFileTruncation = disableLogFileTruncation;
      _dataServiceRegSettings.m_ControlServiceLoggingEnabled = controlServiceLoggingEnabled;
      _dataServiceRegSettings.m_DisableUdp = disableUdp;
      _dataServiceRegSettings.m_DisableTrafficEncryption = disableTrafficEncryption;
      _dataServiceRegSettings.m_RequestTimeoutEnabled = requestTimeoutEnabled;
      _dataServiceRegSettings.m_RequestTimeoutMs = requestTimeoutMs;
      _dataServiceRegSettings.m_DisableCrashDumps = disableCrashDumps;
      _dataServiceRegSettings.m_DisableClientNotifications = disableClientNotifications;
      _dataServiceRegSettings.m_EnableBackupLogging = enableBackupLogging;
      _dataServiceRegSettings.m_EnableRestoreLogging = enableRestoreLogging;
      _dataServiceRegSettings.m_RetainSnapshots = retainSnapshots;
    }

    /// <summary>
    /// The server path comes first here. UploadFile takes the local path first, matching their
    /// imports.
    /// </summary>
    public ServiceCallResult DownloadFile(string serverPath, string localPath)
    {
      lock (_lock)
      {
        IntPtr pServerPath = Marshal.StringToHGlobalAnsi(serverPath);
        IntPtr pLocalPath = Marshal.StringToHGlobalAnsi(localPath);

        Int32 result = DownloadServerFile_v23(pServerPath, pLocalPath);

        Marshal.FreeHGlobal(pServerPath);
        Marshal.FreeHGlobal(pLocalPath);

        return ToServiceCallResult(result);
      }
    }

    public ServiceCallResult UploadFile(string localPath, string serverPath)
    {
      lock (_lock)
      {
        IntPtr pLocalPath = Marshal.StringToHGlobalAnsi(localPath);
        IntPtr pServerPath = Marshal.StringToHGlobalAnsi(serverPath);

        Int32 result = UploadServerFile_v23(pLocalPath, pServerPath);

        Marshal.FreeHGlobal(pLocalPath);
        Marshal.FreeHGlobal(pServerPath);

        return ToServiceCallResult(result);
      }
    }

    /// <summary>
    /// One ServerThread per native invocation, appended to _serverThreads.
    /// </summary>
    private void OnGetServerThreadStatusCallback(UInt32 threadId, [MarshalAs(UnmanagedType.LPStr)] String description, bool wasStarted, UInt32 lastShutdownCheckSecs)
    {
      ServerThread st = new ServerThread();
      st.m_dwThreadId = threadId;
      st.m_Description = description;
      st.m_wasStarted = wasStarted;
      st.m_LastShutdownCheckSecs = lastShutdownCheckSecs;
      _serverThreads.Add(st);
    }

    /// <summary>
    /// On success the caller receives the shared list itself, not a copy. The next call of this
    /// method clears and refills the list the caller already holds. The same applies to the other
    /// list-returning methods below.
    /// </summary>
    public ServiceCallResult GetServerThreadStatus(ref List<ServerThread> serverThreads)
    {
      lock(_lock)
      {
        _serverThreads.Clear();

        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetServerThreadStatusDelegate);
        Int32 result = GetServerThreadStatus_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          serverThreads = _serverThreads;
        }
        return res;
      }
    }

    /// <summary>
    /// The numeric connection type is cast to ClientType and stored as text from
    /// ClientTypeHelper.ToString.
    /// </summary>
    private void OnGetDataServiceConnectionsCallback(UInt32 id, [MarshalAs(UnmanagedType.LPStr)] String ip, UInt32 connectedSecs, [MarshalAs(UnmanagedType.LPStr)] String user, [MarshalAs(UnmanagedType.LPStr)] String dataset, UInt32 type)
    {
      DataServiceConnection dsc = new DataServiceConnection();
      dsc.m_Id = id;
      dsc.m_Ip = ip;
      dsc.m_ConnectedSecs = connectedSecs;
      dsc.m_User = user;
      dsc.m_Dataset = dataset;
      dsc.m_Type = ClientTypeHelper.ToString((ClientType)type);
      _dataServiceConnections.Add(dsc);
    }

    /// <summary>
    /// Same clear, call, hand-out pattern as GetServerThreadStatus.
    /// </summary>
    public ServiceCallResult GetDataServiceConnectionList(ref List<DataServiceConnection> dataServiceConnections)
    {
      lock (_lock)
      {
        _dataServiceConnections.Clear();

        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetDataServiceConnectionsDelegate);
        Int32 result = GetDataServiceConnections_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          dataServiceConnections = _dataServiceConnections;
        }
        return res;
      }
    }

    /// <summary>
    /// Copies twenty-two arguments into a CompanyEx. Argument order must match the
    /// GetCompaniesExDelegate declaration.
    /// </summary>
    private void OnGetCompaniesExCallback(Int32 id, [MarshalAs(UnmanagedType.LPStr)] String path, Boolean fBackupExclusion, [MarshalAs(UnmanagedType.LPStr)] String company, Int32 dataMode, Boolean fCloudEnabled, [MarshalAs(UnmanagedType.LPStr)] String cloudClientId, Int32 syncSettings, Int32 priorityLevel, [MarshalAs(UnmanagedType.LPStr)] String lastCloudActivityTime, [MarshalAs(UnmanagedType.LPStr)] String dataSyncState, [MarshalAs(UnmanagedType.LPStr)] String fileSyncState, [MarshalAs(UnmanagedType.LPStr)] String verbSyncState, Boolean fInitialCloudTransferComplete,
                                          Int32 fLockDown, Int32 opInProgress, Int32 dataMajorVersion, Int32 changesetsNotComplete, Int32 changesetsNotUploaded, Int32 changesetsNotCommitted, Boolean fHasLock, [MarshalAs(UnmanagedType.LPStr)] String lastClashOwner)
    {
      CompanyEx ce = new CompanyEx();
      ce.m_Id = id;
      ce.m_Path = path;
      ce.m_fBackupExclusion = fBackupExclusion;
      ce.m_Company = company;
      ce.m_DataMode = dataMode;
      ce.m_fCloudEnabled = fCloudEnabled;
      ce.m_CloudClientId = cloudClientId;
      ce.m_SyncSettings = syncSettings;
      ce.m_PriorityLevel = priorityLevel;
      ce.m_LastCloudActivityTime = lastCloudActivityTime;
      ce.m_DataSyncState = dataSyncState;
      ce.m_FileSyncState = fileSyncState;
      ce.m_VerbSyncState = verbSyncState;
      ce.m_fInitialCloudTransferComplete = fInitialCloudTransferComplete;
      ce.m_fLockDown = fLockDown;
      ce.m_OpInProgress = opInProgress;
      ce.m_DataMajorVersion = dataMajorVersion;
      ce.m_ChangesetsNotComplete = changesetsNotComplete;
      ce.m_ChangesetsNotUploaded = changesetsNotUploaded;
      ce.m_ChangesetsNotCommitted = changesetsNotCommitted;
      ce.m_HasLock = fHasLock;
      ce.m_LastClashOwner = lastClashOwner;
      _companiesEx.Add(ce);
    }

    /// <summary>
    /// On success the caller holds _companiesEx itself, which the next call clears.
    /// </summary>
    public ServiceCallResult GetCompanyExList(ref List<CompanyEx> companyExList)
    {
      lock (_lock)
      {
        _companiesEx.Clear();

        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetCompaniesExDelegate);
        Int32 result = GetCompaniesExList_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          companyExList = _companiesEx;
        }
        return res;
      }
    }

    /// <summary>
    /// One FileSession per native invocation.
    /// </summary>
    private void OnQueryFileSessionsCallback(Int32 connectionId, [MarshalAs(UnmanagedType.LPStr)] string host, [MarshalAs(UnmanagedType.LPStr)] string file, Boolean fWritable)
    {
      FileSession fs = new FileSession();
      fs.m_ConnectionId = connectionId;
      fs.m_Host = host;
      fs.m_File = file;
      fs.m_fWritable = fWritable;
      _fileSessions.Add(fs);
    }

    /// <summary>
    /// Same clear, call, hand-out pattern. The returned list is shared with later calls.
    /// </summary>
    public ServiceCallResult GetFileSessions(ref List<FileSession> fileSessions)
    {
      lock (_lock)
      {
        _fileSessions.Clear();

        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_QueryFileSessionsDelegate);
        Int32 result = QueryFileSessions_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          fileSessions = _fileSessions;
        }
        return res;
      }
    }

    /// <summary>
    /// One MemUsage entry per native invocation, holding the two sizes as passed.
    /// </summary>
    private void OnGetMemoryUsageCallback(UInt32 workingSetSize, UInt32 privateUsage)
    {
      MemUsage mu=new MemUsage();
      mu.m_WorkingSetSize = workingSetSize;
      mu.m_PrivateUsage = privateUsage;
      _memUsage.Add(mu);
    }

    /// <summary>
    /// On success memoryUsage refers to _memUsage, which the next call clears.
    /// </summary>
    public ServiceCallResult QueryMemoryUsage(ref List<MemUsage> memoryUsage)
    {
      lock (_lock)
      {
        _memUsage.Clear();

        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetMemoryUsageDelegate);
        Int32 result = GetMemoryUsage_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          memoryUsage = _memUsage;
        }
        return res;
      }
    }

    /// <summary>
    /// One entry per request type with its call count.
    /// </summary>
    private void OnGetServiceCallCountCallback(UInt32 requestType, UInt32 callCount)
    {
      ServiceCallStat sc = new ServiceCallStat();
      sc.m_RequestType = requestType;
      sc.m_CallCount = callCount;
      _ServiceCallStats.Add(sc);
    }

    /// <summary>
    /// On success the caller holds _ServiceCallStats, which the next call clears.
    /// </summary>
    public ServiceCallResult QueryServiceCallStats(ref List<ServiceCallStat> serviceCallStats)
    {
      lock (_lock)
      {
        _ServiceCallStats.Clear();

        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetServiceCallCountDelegate);
        Int32 result = GetServiceCallCount_v23(pCallback);
        ServiceCallResult res = ToServiceCallResult(result);
        if (res == ServiceCallResult.Success)
        {
          serviceCallStats = _ServiceCallStats;        
        }
        return res;
      }
    }

    /// <summary>
    /// Overwrites the single shared name.
    /// </summary>
    private void OnGetServiceCallNameCallback([MarshalAs(UnmanagedType.LPStr)] string serviceCallName)
    {
      _serviceCallName = serviceCallName;
    }

    /// <summary>
    /// The Boolean from the native call is not checked. If the callback does not run, the name from
    /// the previous call, or an empty string at first, is returned.
    /// </summary>
    public String GetServiceCallName(UInt32 requestType)
    {
      IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetServiceCallNameDelegate);
      GetRequestName_v23(pCallback, requestType);
      return _serviceCallName;
    }

    /// <summary>
    /// Overwrites the single shared info string.
    /// </summary>
    private void OnGetDataServiceInfoCallback([MarshalAs(UnmanagedType.LPStr)] string dataServiceInfo)
    {
      _dataServiceInfo = dataServiceInfo;
    }

    /// <summary>
    /// Like GetServiceCallName, returns whatever the callback last stored, or an empty string
    /// before any callback has run.
    /// </summary>
    public String GetServiceInfo()
    {
      IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetDataServiceInfoDelegate);
      QueryDataServiceInfo_v23(pCallback);
      return _dataServiceInfo;
    }

    /// <summary>
    /// All three strings are converted to ANSI buffers that live only for the call, then freed
    /// before the result is returned.
    /// </summary>
    public ServiceCallResult Authenticate(AuthScheme authScheme, String user, String password, String domain)
    {
      IntPtr pUser = Marshal.StringToHGlobalAnsi(user);
      IntPtr pPassword = Marshal.StringToHGlobalAnsi(password);
      IntPtr pDomain = Marshal.StringToHGlobalAnsi(domain);

      ServiceCallResult result = ToServiceCallResult(AuthenticateCredentials_v23((Int32)authScheme, pUser, pPassword, pDomain));

      Marshal.FreeHGlobal(pUser);
      Marshal.FreeHGlobal(pPassword);
      Marshal.FreeHGlobal(pDomain);

      return result;
    }

    /// <summary>
    /// Overwrites the single shared dataset id.
    /// </summary>
    private void OnGetCloudDatasetIdCallback([MarshalAs(UnmanagedType.LPStr)] string cloudDatasetId)
    {
      _cloudDatasetId = cloudDatasetId;
    }

    /// <summary>
    /// The Int32 result of the native call is not checked. The value returned is whatever the
    /// callback last stored, or an empty string if it has never run.
    /// </summary>
    public String GetCloudDatasetId(String dataPath, Boolean checkConfig)
    {
      lock(_lock)
      {
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetCloudDatasetIdDelegate);
        IntPtr pDataPath = Marshal.StringToHGlobalAnsi(dataPath);
        GetCloudDatasetId_v23(pCallback, pDataPath, checkConfig);
        Marshal.FreeHGlobal(pDataPath);
        return _cloudDatasetId;
      }
    }

    /// <summary>
    /// One entry per location reported by the native call.
    /// </summary>
    private void OnGetAvailableBackupLocationsCallback([MarshalAs(UnmanagedType.LPStr)] string backupLocation)
    {
      _backupLocations.Add(backupLocation);
    }

    /// <summary>
    /// The shared list is handed out whatever the result, so after a failure it holds only the rows
    /// reported before the failure, possibly none.
    /// </summary>
    public ServiceCallResult GetAvailableBackupLocations(ref List<string> availableBackupLocations)
    {
      _backupLocations.Clear();
      IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_GetAvailableBackupLocationsDelegate);
      ServiceCallResult res = ToServiceCallResult(AdminGetAvailableBackupLocations_v23(pCallback));
      availableBackupLocations = _backupLocations;
      return res;
    }

    /// <summary>
    /// Each of the three delete wrappers passes one ANSI buffer that is freed before the result is
    /// returned.
    /// </summary>
    public ServiceCallResult DeleteDatasetFromSageDrive(string dataPath)
    {
      lock (_lock)
      {
        IntPtr pDataPath = Marshal.StringToHGlobalAnsi(dataPath);
        ServiceCallResult res = ToServiceCallResult(DeleteDatasetFromSageDrive_v23(pDataPath));
        Marshal.FreeHGlobal(pDataPath);
        return res;
      }
    }

    public ServiceCallResult DeleteCollaborateFolder(string dataPath, Boolean checkConfig)
    {
      lock (_lock)
      {
        IntPtr pDataPath = Marshal.StringToHGlobalAnsi(dataPath);
        ServiceCallResult res = ToServiceCallResult(DeleteCollaborateFolder_v23(pDataPath, checkConfig));
        Marshal.FreeHGlobal(pDataPath);
        return res;
      }
    }

    public ServiceCallResult DeleteDatasetFromSageDriveFolder(string cloudDatasetId)
    {
      lock (_lock)
      {
        IntPtr pCloudDatasetId = Marshal.StringToHGlobalAnsi(cloudDatasetId);
        ServiceCallResult res = ToServiceCallResult(DeleteDatasetFromSageDriveFolder_V23(pCloudDatasetId));
        Marshal.FreeHGlobal(pCloudDatasetId);
        return res;
      }
    }

    /// <summary>
    /// Returns the native code unchanged. Callers can pass it to ToServiceCallResult themselves; 1
    /// means Success.
    /// </summary>
    public Int32 CreateBackupLocation(string backupLocation)
    {
      lock (_lock)
      {
        IntPtr pBackupLocation = Marshal.StringToHGlobalAnsi(backupLocation);
        Int32 res = AdminCreateBackupLocation_V23(pBackupLocation);
        Marshal.FreeHGlobal(pBackupLocation);
        return res;
      }
    }

    /// <summary>
    /// Returns the native Boolean directly. The priority level is passed through as given.
    /// </summary>
    public Boolean BecomeMainSite(string dataPath, Int32 priorityLevel)
    {
      lock (_lock)
      {
        IntPtr pDataPath = Marshal.StringToHGlobalAnsi(dataPath);
        Boolean res = AdminBecomeMainSite_v23(pDataPath, priorityLevel);
        Marshal.FreeHGlobal(pDataPath);
        return res;
      }
    }

    private void OnQueryCrashDumpsCallback([MarshalAs(UnmanagedType.LPStr)] string dumpfile)
    {
      _crashDumps.Add(dumpfile);
    }

    /// <summary>
    /// Like GetAvailableBackupLocations, the shared list is handed out even when the result is not
    /// Success.
    /// </summary>
    public ServiceCallResult QueryDumpFiles(ref List<String> dumpFiles)
    {
      _crashDumps.Clear();
      IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_QueryCrashDumpsDelegate);
      ServiceCallResult res = ToServiceCallResult(QueryCrashDumps_v23(pCallback));
      dumpFiles = _crashDumps;
      return res;      
    }

    /// <summary>
    /// A native result above zero counts as success; zero or negative returns false.
    /// </summary>
    public Boolean RegisterForDebugEvents(string host)
    {
      lock (_lock)
      {
        IntPtr pHost = Marshal.StringToHGlobalAnsi(host);
        Int32 result = RegisterDebugEventsHost_v23(pHost);
        Marshal.FreeHGlobal(pHost);
        return result > 0;
      }
    }

    /// <summary>
    /// The connection-lost delegate is passed to native code directly, so it is kept referenced
    /// here. The event delegate is stored before registration, and OnDebugEventCallback calls it.
    /// </summary>
    public void RegisterDebugEventCallback(DebugEventDelegate debugEventDelegate, DebugEventConnectionLostDelegate debugEventConnectionLostDelegate)
    {
      lock (_lock)
      {
        _DebugEventDelegate = debugEventDelegate;
        _DebugEventConnectionLostDelegate = debugEventConnectionLostDelegate;
        IntPtr pCallback = Marshal.GetFunctionPointerForDelegate(_DebugEventCallbackDelegate);
        IntPtr pLostCallback = Marshal.GetFunctionPointerForDelegate(debugEventConnectionLostDelegate);
        IntPtr pHashCallback = Marshal.GetFunctionPointerForDelegate(_HashCallbackDelegate);
        RegisterDebugEventsCallback_v23(pCallback, pLostCallback, pHashCallback);
      }
    }

    /// <summary>
    /// Builds a DebugEvent from the arguments and passes it, with the host, to the handler stored
    /// by RegisterDebugEventCallback. That method must have been called before events arrive. The
    /// host is passed alongside the event, not stored on it.
    /// </summary>
    private void OnDebugEventCallback([MarshalAs(UnmanagedType.LPStr)] string host, UInt32 debugHookType, [MarshalAs(UnmanagedType.LPStr)] string dataPath, [MarshalAs(UnmanagedType.LPStr)] string datasetId, [MarshalAs(UnmanagedType.LPStr)] string file, [MarshalAs(UnmanagedType.LPStr)] string scope, [MarshalAs(UnmanagedType.LPStr)] string syncState, [MarshalAs(UnmanagedType.LPStr)] string newSyncState, [MarshalAs(UnmanagedType.LPStr)] string description, UInt32 position, UInt32 size, UInt32 bytesWritten, UInt32 accessMode, UInt32 shareMode, UInt32 creationDisposition, UInt32 flagsAndAttributes, Boolean fFileExistsCheck)
    {
      DebugEvent de = new DebugEvent();
      de.m_DebugHookType = (eDebugHookType)debugHookType;
      de.m_DataPath = dataPath;
      de.m_DatasetId = datasetId;
      de.m_File = file;
      de.m_Scope = scope;
      de.m_SyncState = syncState;
      de.m_NewSyncState = newSyncState;
      de.m_Description = description;
      de.m_Position = position;
      de.m_Size = size;
      de.m_BytesWritten = bytesWritten;
      de.m_AccessMode = accessMode;
      de.m_ShareMode = shareMode;
      de.m_CreationDisposition = creationDisposition;
      de.m_FlagsAndAttributes = flagsAndAttributes;
      de.m_fFileExistsCheck = fFileExistsCheck;
      _DebugEventDelegate(host, de);
    }

    // op 0 with all strings empty marks end of set
    private void OnHashCallback(UInt32 op, [MarshalAs(UnmanagedType.LPStr)] string datasetId, [MarshalAs(UnmanagedType.LPStr)] string host, [MarshalAs(UnmanagedType.LPStr)] string file, [MarshalAs(UnmanagedType.LPStr)] string hash)
    {
      if(op==0 && datasetId==""&&host==""&&file==""&&hash=="")
      {
        // The same list object is cleared right after the handler returns, so a handler that keeps
        // the reference will later find it empty and must copy the entries it needs.
        if (_HashSetCompleteDelegate != null)
          _HashSetCompleteDelegate(_hashes);
        _hashes.Clear();
        return;
      }

      // Any row other than the marker is buffered. The op value is stored as a debug hook type.
      FileHash h = new FileHash();
      h.type = (eDebugHookType)op;
      h.host = host;
      h.datasetId = datasetId;
      h.file = file;
      h.hash = hash;
      _hashes.Add(h);
    }

    /// <summary>
    /// May be set or replaced at any time. OnHashCallback reads it only when an end-of-set marker
    /// arrives.
    /// </summary>
    public void SetHashSetCompleteDelegate(HashSetCompleteDelegate hashSetCompleteDelegate)
    {
      _HashSetCompleteDelegate=hashSetCompleteDelegate;
    }

    /// <summary>
    /// The four enums are cast to Int32 for the native call. Both string buffers are freed before
    /// the result is returned.
    /// </summary>
    public ServiceCallResult RaiseEvent(EventScope eventScope, EventZone eventZone, EventType eventType, EventState eventState, string dataPath, string param)
    {
      lock (_lock)
      {
        IntPtr pParam = Marshal.StringToHGlobalAnsi(param);
        IntPtr pDataPath = Marshal.StringToHGlobalAnsi(dataPath);

        ServiceCallResult res = ToServiceCallResult(AdminFireEvent_v23((Int32)eventScope, (Int32)eventZone, (Int32)eventType, (Int32)eventState, pDataPath, pParam));
        
        Marshal.FreeHGlobal(pParam);
        Marshal.FreeHGlobal(pDataPath);

        return res;
      }
    }

    /// <summary>
    /// Callback signatures that native code calls through function pointers. Each argument list
    /// must match what the native side pushes, in the same order and width. The public ones are
    /// supplied by callers, and the private ones are bound to this class's handlers in the
    /// constructor.
    /// </summary>
    public delegate void BackupRestoreNotificationDelegate(string dataPath, BackupRestoreNotification notification);
    public delegate void ConnectionClosedDelegate(ref Int64 connectionId);
    private delegate void DebugEventCallbackDelegate(string host, UInt32 debugHookType, string dataPath, string datasetId, string file, string scope, string syncState, string newSyncState, string description, UInt32 position, UInt32 size, UInt32 bytesWritten, UInt32 accessMode, UInt32 shareMode, UInt32 creationDisposition, UInt32 flagsAndAttributes, Boolean fFileExistsCheck);
    public delegate void DebugEventConnectionLostDelegate(string host);
    public delegate void DebugEventDelegate(string host, DebugEvent debugEvent);
    private delegate void GetAvailableBackupLocationsDelegate(string backupLocation);
    private delegate void GetCloudDatasetIdDelegate(string cloudDatasetId);
    private delegate void GetCompaniesExDelegate(Int32 id, string path, Boolean fBackupExclusion, string company, Int32 dataMode, Boolean fCloudEnabled, string cloudClientId, Int32 syncSettings, Int32 priorityLevel, string lastCloudActivityTime, string dataSyncState, string fileSyncState, string verbSyncState, Boolean fInitialCloudTransferComplete, Int32 fLockDown, Int32 opInProgress, Int32 dataMajorVersion, Int32 changesetsNotComplete, Int32 changesetsNotUploaded, Int32 changesetsNotCommitted, Boolean fHasLock, string lastClashOwner);
    private delegate void GetDataServiceConnectionsDelegate(UInt32 id, string ip, UInt32 connectedSecs, string user, string dataset, UInt32 type);
    private delegate void GetDataServiceInfoDelegate(string dataServiceInfo);
    private delegate void GetMemoryUsageDelegate(UInt32 workingSetSize, UInt32 privateUsage);
    private delegate void GetProxySettingsDelegate(bool useProxy, string proxyAddress, string proxyUser, string proxyPassword, string proxyDomain);
    private delegate void GetRegSettingsDelegate(bool dataServiceLoggingEnabled, bool logErrors, bool logWarnings, bool logInformation, bool logVerbose, bool logGeneral, bool logCloud, bool logHttpRequest, bool logVerbQueue, bool logBackgroundTasks, bool logFileIO, bool disableLogFileTruncation, bool controlServiceLoggingEnabled, bool disableUdp, bool disableTrafficEncryption, bool requestTimeoutEnabled, Int32 requestTimeoutMs, bool disableCrashDumps, bool disableClientNotifications, bool enableBackupLogging, bool enableRestoreLogging, bool retainSnapshots);
    private delegate void GetServerThreadStatusDelegate(UInt32 threadId, string description, bool wasStarted, UInt32 lastShutdownCheckSecs);
    private delegate void GetServiceCallCountDelegate(UInt32 requestType, UInt32 callCount);
    private delegate void GetServiceCallNameDelegate(string serviceCallName);
    private delegate void GetSettingsDelegate(bool dailyBackupEnabled, string dailyBackupTime, bool regularBackupEnabled, Int32 regularBackupIntervalHours, string regularBackupStartingAt, Int32 deleteBackupsOlderThanDays, Int32 deleteCheckDataOlderThanDays, char backupDrive, Int32 spaceLimitGB, bool limitReached, string mainBackupLocation, string backupLocationSubfolder, bool isEmailedNotificationsEnabled, UInt32 officeLicenseEntitlement);
    private delegate void GetToNotificationEmailAddressDelegate(UInt32 id, string toNotificationAddress);
    private delegate void HashCallbackDelegate(UInt32 op, string datasetId, string host, string file, string hash);
    public delegate void HashSetCompleteDelegate(List<FileHash> hashes);
    private delegate void QueryCallbackDelegate(string query, UInt32 id, UInt32 companyId, string username, string machinename, string time, string company, Boolean backupEnabled, string filename, string path, UInt32 backupStatus, Int64 sizeBytes, UInt32 errors, UInt32 warnings, UInt32 comments, string version, UInt32 splitCount, Boolean overdriveEnabled, Boolean isBackupToOneDrive, UInt32 oneDriveBackupStatus, Int32 priorityLevel);
    private delegate void QueryCrashDumpsDelegate(string dumpfile);
    private delegate void QueryFileSessionsDelegate(Int32 connectionId, string host, string file, Boolean fWritable);

  }
}
