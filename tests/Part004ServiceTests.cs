/*
 * Tests the admin client's service calls against a service that runs inside this test process.
 * They cover file transfer, thread and connection lists, companies and file sessions, memory and
 * call statistics, authentication, cloud dataset calls, backup and restore notifications, and
 * debug events. The class shares the Part004 collection with the data tests, so xUnit runs the two
 * classes one after the other, never at once. Most tests connect through Connect, which silences
 * the client's UI and connects to localhost at version 23, and each works in its own temporary
 * folder, removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using teldaLix;
using Xunit;
using R = teldaLix.ServiceCallResult;

namespace Tests
{
    [Collection("Part004")]
    public class Part004ServiceTests : IDisposable
    {
        // Static: the native side keeps the debug callbacks.
        private static readonly AdminClient _debugClient = new AdminClient();
        /// <summary>
        /// _onLost stores the host of a lost connection in _lost; the debug-event test clears _lost
        /// and reads it after disconnecting.
        /// </summary>
        private static readonly AdminClient.DebugEventConnectionLostDelegate _onLost = host => _lost = host;
        private static string _lost;
        private readonly AdminClient _client = new AdminClient();
        /// <summary>
        /// A new folder per test instance, so short file names such as a, b and c never clash
        /// between tests.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("p004-").FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private void Connect()
        {
            _client.SilenceUi();
            Ok(_client.Connect_Raw("localhost", 23, "tests", ClientType.Admin));
        }

        private static void Ok(R result)
        {
            Assert.Equal(R.Success, result);
        }

        /// <summary>
        /// Used to show that the service's thread runs in this process and ends on disconnect.
        /// </summary>
        private static bool ProcessHasThread(uint id)
        {
            return Process.GetCurrentProcess().Threads.Cast<ProcessThread>().Any(t => t.Id == id);
        }

        [Fact]
        public void UploadAndDownload_CopyFiles_MissingSourceIsNotFound()
        {
            Connect();
            // a is written locally, uploaded as b and downloaded as c. d never exists, so it
            // drives the NotFound path in both directions.
            string local = Path.Combine(_dir, "a"), server = Path.Combine(_dir, "b"), back = Path.Combine(_dir, "c"), none = Path.Combine(_dir, "d");
            File.WriteAllText(local, "ledger");
            Ok(_client.UploadFile(local, server));
            Ok(_client.DownloadFile(server, back));
            Assert.Equal("ledger", File.ReadAllText(back));
            Assert.Equal(R.NotFound, _client.UploadFile(none, server));
            Assert.Equal(R.NotFound, _client.DownloadFile(none, back));
        }

        [Fact]
        public void ThreadsAndConnections_AreTheStandInsOwn()
        {
            Connect();
            var threads = new List<ServerThread>();
            Ok(_client.GetServerThreadStatus(ref threads));
            // Exactly one server thread: started, checked for shutdown within the last 5 seconds,
            // and running in this process.
            ServerThread thread = Assert.Single(threads);
            Assert.True(thread.m_wasStarted && thread.m_LastShutdownCheckSecs < 5 && ProcessHasThread(thread.m_dwThreadId));

            var connections = new List<DataServiceConnection>();
            // Each call queries the list again, checks that every connection is under 5 seconds
            // old, and renders it as ip,user,dataset,type entries joined by ';'.
            Func<string> list = () =>
            {
                Ok(_client.GetDataServiceConnectionList(ref connections));
                Assert.True(connections.All(c => c.m_ConnectedSecs < 5));
                return string.Join(";", connections.Select(c => c.m_Ip + "," + c.m_User + "," + c.m_Dataset + "," + c.m_Type));
            };
            // This client comes first, from localhost under the current user with no dataset; the
            // second entry is a fixed one from the service's data.
            Assert.Equal("localhost," + Environment.UserName + ",,Admin tool;OFFICE-PC1,MANAGER,/srv/accounts/acme,Accounts program", list());
            // Changing the client type through the v23 entry point changes how this client's own
            // connection is listed.
            AdminClient.AdminSetClientType_v23((int)ClientType.Accounts);
            Assert.StartsWith("localhost," + Environment.UserName + ",,Accounts program;", list());

            // Selecting an id other than this client's leaves it not connected, and selecting its
            // own id connects it again. Disconnect then ends the server thread seen above.
            AdminClient.SelectConnection_v23((int)connections[0].m_Id + 1);
            Assert.False(_client.IsConnected());
            AdminClient.SelectConnection_v23((int)connections[0].m_Id);
            Assert.True(_client.IsConnected());
            _client.Disconnect();
            Assert.False(ProcessHasThread(thread.m_dwThreadId));
        }

        [Fact]
        public void CompanyExAndFileSessions_ComeFromTheDataFile()
        {
            Connect();
            var companies = new List<CompanyEx>();
            Ok(_client.GetCompanyExList(ref companies));
            CompanyEx c = companies[0];
            // Every CompanyEx field of the first company is compared as one tuple, so a single
            // mismatch shows all the values.
            Assert.Equal((1, "/srv/accounts/acme", true, "Acme Ltd", 2, true, "client-acme", 3, 1, "2024-05-02 18:00", "Synced", "Uploading", "Idle", true),
                (c.m_Id, c.m_Path, c.m_fBackupExclusion, c.m_Company, c.m_DataMode, c.m_fCloudEnabled, c.m_CloudClientId, c.m_SyncSettings, c.m_PriorityLevel,
                c.m_LastCloudActivityTime, c.m_DataSyncState, c.m_FileSyncState, c.m_VerbSyncState, c.m_fInitialCloudTransferComplete));
            Assert.Equal((0, 4, 29, 1, 2, 3, true, "CLERK"), (c.m_fLockDown, c.m_OpInProgress, c.m_DataMajorVersion, c.m_ChangesetsNotComplete,
                c.m_ChangesetsNotUploaded, c.m_ChangesetsNotCommitted, c.m_HasLock, c.m_LastClashOwner));

            var sessions = new List<FileSession>();
            Ok(_client.GetFileSessions(ref sessions));
            // Both sessions belong to connection 7 on the same host; they differ only in the file
            // and in whether it is writable.
            Assert.Equal(new[] { (7, "OFFICE-PC1", "/srv/accounts/acme/ACCDATA/SALES.DTA", true), (7, "OFFICE-PC1", "/srv/accounts/acme/ACCDATA/SETUP.DTA", false) },
                sessions.Select(s => (s.m_ConnectionId, s.m_Host, s.m_File, s.m_fWritable)));
        }

        [Fact]
        public void MemoryCallStatsInfoAndDumpFiles()
        {
            Connect();
            var memory = new List<MemUsage>();
            Ok(_client.QueryMemoryUsage(ref memory));
            MemUsage m = Assert.Single(memory);
            long workingSet = Process.GetCurrentProcess().WorkingSet64;
            // The reported working set must be within a factor of two of this process's own, and
            // private usage must lie between 1 and the working set.
            Assert.InRange((long)m.m_WorkingSetSize, workingSet / 2, workingSet * 2);
            Assert.InRange(m.m_PrivateUsage, 1u, m.m_WorkingSetSize);

            var stats = new List<ServiceCallStat>();
            // Maps each call's name to its count, so counts can be compared by name before and
            // after.
            Func<Dictionary<string, uint>> calls = () =>
            {
                Ok(_client.QueryServiceCallStats(ref stats));
                return stats.ToDictionary(s => _client.GetServiceCallName(s.m_RequestType), s => s.m_CallCount);
            };
            Dictionary<string, uint> before = calls();
            uint count = 0;
            for (int i = 0; i < 3; i++)
                _client.GetCount<User>(null, ref count);
            Assert.Equal(R.UnknownVersion, _client.Connect_Raw("localhost", 20, "tests", ClientType.Admin));
            Dictionary<string, uint> after = calls();
            // The three GetCount calls must add exactly 3; GetValueOrDefault covers AdminGetCount
            // being absent before any such call. The Connect_Raw for version 20 returned
            // UnknownVersion and must leave AdminConnect_Raw's count as it was.
            Assert.Equal(before.GetValueOrDefault("AdminGetCount") + 3, after["AdminGetCount"]);
            Assert.Equal(before["AdminConnect_Raw"], after["AdminConnect_Raw"]);

            // The service info names version 23, the data file and its count of three companies.
            Assert.Matches("v23.*sg50admin_data.txt; 3 companies", _client.GetServiceInfo());

            // With no dumps folder under the base directory the query gives NotFound. Files
            // written as b and then a come back sorted by name.
            string dumps = Path.Combine(AppContext.BaseDirectory, "dumps");
            var files = new List<string>();
            Assert.Equal(R.NotFound, _client.QueryDumpFiles(ref files));
            Directory.CreateDirectory(dumps);
            File.WriteAllText(Path.Combine(dumps, "b.dmp"), "");
            File.WriteAllText(Path.Combine(dumps, "a.dmp"), "");
            R result = _client.QueryDumpFiles(ref files);
            // Deleted before the result is checked, so a failed assertion cannot leave the folder
            // behind.
            Directory.Delete(dumps, true);
            Ok(result);
            Assert.Equal(new[] { "a.dmp", "b.dmp" }, files.Select(Path.GetFileName));
        }

        [Theory]
        [InlineData(AuthScheme.Windows, "manager", "office1", "office", R.Success)]
        [InlineData(AuthScheme.Basic, "admin", "letmein", "", R.Success)]
        [InlineData(AuthScheme.Basic, "admin", "LETMEIN", "", R.AccessDenied)]
        [InlineData(AuthScheme.Windows, "admin", "letmein", "", R.AccessDenied)]
        [InlineData(AuthScheme.Windows, "MANAGER", "office1", "ELSEWHERE", R.AccessDenied)]
        public void Authenticate_OnlyListedCredentials(AuthScheme scheme, string user, string password, string domain, R expected)
        {
            Connect();
            // Only exact listed credentials pass. The Basic password is case-sensitive, admin is
            // refused under Windows, and the Windows manager entry fails when given in upper case
            // with domain ELSEWHERE.
            Assert.Equal(expected, _client.Authenticate(scheme, user, password, domain));
        }

        [Fact]
        public void CloudDatasets_FindUnlinkCollaborateAndMainSite()
        {
            Connect();
            // The known path gives its dataset id, and an unknown path with false as the second
            // argument gives the same id.
            Assert.Equal("ds-acme-0001", _client.GetCloudDatasetId("/srv/accounts/acme", true));
            Assert.Equal("ds-acme-0001", _client.GetCloudDatasetId("/srv/unknown", false));
            // Each delete succeeds once and gives NotFound when repeated, whether the dataset is
            // named by path or by id.
            Ok(_client.DeleteDatasetFromSageDrive("/srv/accounts/acme"));
            Assert.Equal(R.NotFound, _client.DeleteDatasetFromSageDrive("/srv/accounts/acme"));
            Ok(_client.DeleteDatasetFromSageDriveFolder("ds-cobb-0003"));
            Assert.Equal(R.NotFound, _client.DeleteDatasetFromSageDriveFolder("ds-cobb-0003"));

            Directory.CreateDirectory(Path.Combine(_dir, "Collaborate", "x"));
            // With true, the call reports NotFound even though _dir/Collaborate exists. With false
            // it deletes that folder, and a second call finds nothing.
            Assert.Equal(R.NotFound, _client.DeleteCollaborateFolder(_dir, true));
            Ok(_client.DeleteCollaborateFolder(_dir, false));
            Assert.False(Directory.Exists(Path.Combine(_dir, "Collaborate")));
            Assert.Equal(R.NotFound, _client.DeleteCollaborateFolder(_dir, false));

            // BecomeMainSite succeeds only for a known path, and the query after it shows the
            // third company's priority level now equal to the 5 passed.
            Assert.True(_client.BecomeMainSite("/srv/accounts/cobb", 5));
            Assert.False(_client.BecomeMainSite("/srv/unknown", 5));
            var companies = new List<Company>();
            uint total = 0;
            Ok(_client.QueryData(0, 9, ref companies, ref total, null, null));
            Assert.Equal("1,2,5", string.Join(",", companies.Select(x => x.PriorityLevel)));
        }

        [Fact]
        public void BackupRestoreNotifications_ReachObserversUntilUnregistered()
        {
            Connect();
            var heard = new List<string>();
            uint id = 0;
            // The observer is created inside Register, so after a forced collection it can only
            // still be alive because the client holds it.
            WeakReference observer = Register(heard, ref id);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.True(observer.IsAlive);
            // The restore event is heard as "path RestoreCompleted". The backup event raised after
            // unregistering is not heard, and unregistering the same id again gives NotFound.
            Ok(_client.RaiseEvent(EventScope.Dataset, EventZone.Local, EventType.Restore, EventState.Completed, "/srv/accounts/acme", ""));
            Ok(_client.UnregisterBackupRestoreNotifications(id));
            Ok(_client.RaiseEvent(EventScope.Dataset, EventZone.Local, EventType.Backup, EventState.Started, "/srv/accounts/acme", ""));

            Assert.Equal(new[] { "/srv/accounts/acme RestoreCompleted" }, heard);
            Assert.Equal(R.NotFound, _client.UnregisterBackupRestoreNotifications(id));
        }

        // In its own method, so that only the client keeps the observer alive.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WeakReference Register(List<string> heard, ref uint id)
        {
            AdminClient.BackupRestoreNotificationDelegate observer = (path, n) => heard.Add(path + " " + n);
            Ok(_client.RegisterBackupRestoreNotifications(observer, ref id));
            return new WeakReference(observer);
        }

        [Fact]
        public void DebugEvents_ReportFileOperationsHashSetAndLostConnection()
        {
            // An empty host is refused and localhost is accepted.
            Assert.False(_client.RegisterForDebugEvents(""));
            Assert.True(_client.RegisterForDebugEvents("localhost"));
            var events = new List<string>();
            List<FileHash> hashes = null;
            // Events and the hash set are reported through the static _debugClient, yet they
            // describe the upload made by _client.
            _debugClient.RegisterDebugEventCallback((host, e) => events.Add(host + " " + AdminClient.DebugHookTypeToString(e.m_DebugHookType) + " " + e.m_BytesWritten), _onLost);
            _debugClient.SetHashSetCompleteDelegate(set => hashes = set.ToList());
            Connect();
            string local = Path.Combine(_dir, "d.txt"), server = Path.Combine(_dir, "s.txt");
            File.WriteAllText(local, "abc");

            Ok(_client.UploadFile(local, server));

            // A three-byte upload yields an open, one write of 3 bytes and a close, each tagged
            // with the host.
            Assert.Equal(new[] { "localhost Dbg_FileOpen 0", "localhost Dbg_FileWrite 3", "localhost Dbg_FileClose 0" }, events);
            // The expected hash is 64-bit FNV-1a over the file's bytes. The service must report it
            // as 16 lower-case hex digits, for the written server file, with an empty dataset id.
            ulong fnv = 14695981039346656037;
            foreach (byte b in Encoding.ASCII.GetBytes("abc"))
                fnv = (fnv ^ b) * 1099511628211;
            FileHash hash = Assert.Single(hashes);
            Assert.Equal((eDebugHookType.Dbg_FileWrite, "localhost", "", server, fnv.ToString("x16")), (hash.type, hash.host, hash.datasetId, hash.file, hash.hash));
            // Cleared first, so the assertion shows that this Disconnect reported the lost
            // connection, not an earlier one.
            _lost = null;
            _client.Disconnect();
            Assert.Equal("localhost", _lost);
        }
    }
}
