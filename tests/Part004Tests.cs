/*
 * Tests the admin client's data calls: connecting to a chosen version, proxy settings, typed
 * queries with sorting, filtering and paging, deletes, settings, backup options, email
 * notifications, result-code mapping and fallback names. Query<T> reads up to 100 rows of one
 * type. Most checks compare joined id strings or tuples, so a mismatch shows every value at once.
 * The class shares the Part004 collection with the service tests, so the two never run in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using teldaLix;
using Xunit;
using C = teldaLix.QueryColumn;
using Op = teldaLix.FilterOperator;
using R = teldaLix.ServiceCallResult;

namespace Tests
{
    // One native state per library for the whole run; each connect reloads the sample data.
    [Collection("Part004")]
    public class Part004Tests
    {
        private static AdminClient _keptClient;
        private readonly AdminClient _client = new AdminClient();

        private void Connect(int version = 23)
        {
            _client.SilenceUi();
            Ok(_client.Connect_Raw("localhost", version, "tests", ClientType.Admin));
        }

        /// <summary>
        /// Reads rows 0 to 99 of T with no sort or filter and discards the total.
        /// </summary>
        private List<T> Query<T>()
        {
            var items = new List<T>();
            uint total = 0;
            Ok(_client.QueryData(0, 100, ref items, ref total, null, null));
            return items;
        }

        private static void Ok(R result)
        {
            Assert.Equal(R.Success, result);
        }

        private static string Ids(IEnumerable<uint> ids)
        {
            return string.Join(",", ids);
        }

        // Sets each bool field alone and checks that it alone comes back set.
        private static void EachFlagInItsOwnPlace<T>(Func<T, R> set, Func<T> get) where T : struct
        {
            FieldInfo[] flags = typeof(T).GetFields().Where(f => f.FieldType == typeof(bool)).ToArray();
            foreach (FieldInfo flag in flags)
            {
                // Boxed into object first, so that FieldInfo.SetValue changes the box that is
                // later unboxed. Set on an unboxed struct, it would change only a temporary copy.
                object value = new T();
                flag.SetValue(value, true);
                Ok(set((T)value));
                T back = get();
                // Every bool field must read back false except the one just set.
                Assert.All(flags, f => Assert.Equal(f == flag, (bool)f.GetValue(back)));
            }
        }

        [Theory]
        [InlineData(21, R.Success)]
        [InlineData(22, R.Success)]
        [InlineData(23, R.Success)]
        [InlineData(24, R.UnknownVersion)]
        public void ConnectRaw_ReachesThatVersionsLibrary(int version, R expected)
        {
            // Version 23 is reached through this machine's DNS name and the others through
            // localhost. For version 24 both the connect and the proxy call give UnknownVersion,
            // and none of the checks reports connected.
            string host = version == 23 ? Dns.GetHostName() : "localhost";
            Assert.Equal(expected, _client.Connect_Raw(host, version, "tests", ClientType.Admin));
            Assert.Equal(expected == R.Success, _client.IsConnected() && _client.IsConnectedToDataService() && _client.IsConnectedToControlService());
            Assert.Equal(expected, _client.SetProxySettings(new ProxySettings()));

            _client.Disconnect();

            // After Disconnect none of the three connection checks may be true, whatever the
            // connect returned.
            Assert.False(_client.IsConnected() || _client.IsConnectedToDataService() || _client.IsConnectedToControlService());
        }

        [Fact]
        public void FailedConnect_KeepsVersion_AndProxyGoesThroughIt()
        {
            Connect(22);
            // A failed connect to another host leaves the earlier version-22 connection standing
            // for IsConnected and for proxy settings, while GetTotalBackupBytes reports
            // NotConnected.
            Assert.Equal(R.ConnectionError, _client.Connect_Raw("elsewhere.invalid", 23, "tests", ClientType.Admin));
            Assert.True(_client.IsConnected());
            long bytes = 0;
            Assert.Equal(R.NotConnected, _client.GetTotalBackupBytes(ref bytes));

            var proxy = new ProxySettings { UseProxy = true, ProxyAddress = "proxy.local:8080", UserName = "alice", Password = "pw", Domain = "CORP" };
            Ok(_client.SetProxySettings(proxy));
            var back = new ProxySettings();
            Ok(_client.GetProxySettings(ref back));
            // The whole proxy value, credentials included, must come back equal.
            Assert.Equal(proxy, back);
        }

        [Fact]
        public void Connect_GoesToV23AndRecordsNoVersion()
        {
            // Connecting without a version fails for an unknown host and succeeds on localhost,
            // where queries then work even though IsConnected stays false.
            Assert.Equal(R.ConnectionError, _client.Connect("elsewhere.invalid", "tests", ClientType.Admin));
            Ok(_client.Connect("localhost", "tests", ClientType.Admin));

            Assert.False(_client.IsConnected());
            Assert.Equal(3, Query<Company>().Count);
        }

        [Fact]
        public void Disconnect_CallsConnectionClosedCallbackWithId()
        {
            // Static: the native side keeps its callback.
            _keptClient = _keptClient ?? new AdminClient();
            long closed = 0;
            _keptClient.SetConnectionClosedCallback((ref long id) => { closed = id; });
            Ok(_keptClient.Connect_Raw("localhost", 23, "tests", ClientType.Admin));
            _keptClient.Disconnect();
            // The callback gets the connection id by reference, and closed starts at 0, so a
            // positive value shows that it ran for this disconnect.
            Assert.True(closed > 0);
        }

        [Fact]
        public void QueryData_GivesDataFileRowsWithEveryField()
        {
            Connect();
            // Rows are compared field by field with the sample data. A type with no table, string,
            // gives an empty list with Success.
            Company c = Query<Company>()[1];
            Assert.Equal((2u, "/srv/accounts/bolt", false, "Bolt and Sons", "28.1", true, true, 2),
                (c.Id, c.Path, c.BackupEnabled, c.CompanyName, c.DataVersion, c.OverDriveEnabled, c.IsOneDriveBackupEnabled, c.PriorityLevel));
            User u = Query<User>()[1];
            Assert.Equal((2u, "CLERK", "OFFICE-PC2", "2024-05-02 10:40", "Bolt and Sons", ""), (u.Id, u.UserName, u.Client, u.LoginTime, u.CompanyName, u.DataVersion));
            Backup b = Query<Backup>()[0];
            Assert.Equal((1u, 1u, "Acme Ltd", "/srv/backups/acme_0501.001", "2024-05-01 22:00", BackupState.Succeeded, 2147483648L, "29.0", OneDriveBackupStatus.Uploaded),
                (b.Id, b.CompanyId, b.CompanyName, b.BackupPath, b.Time, b.BackupStatus, b.SizeBytes, b.DataVersion, b.OneDriveBackupStatus));
            CheckDataResult r = Query<CheckDataResult>()[1];
            Assert.Equal((2u, 2u, "Bolt and Sons", "2024-05-02 21:30", 3u, 0u, 4u, "28.1", 2u),
                (r.Id, r.CompanyId, r.CompanyName, r.Time, r.Errors, r.Warnings, r.Comments, r.DataVersion, r.SplitCount));
            Assert.Empty(Query<string>());
        }

        [Theory]
        [InlineData(C.SizeBytes, true, null, Op.Equal, null, 0u, 9u, "3,1,2", 3u)]
        [InlineData(C.Id, true, C.CompanyId, Op.Equal, "1", 0u, 9u, "2,1", 2u)]
        [InlineData(C.Id, false, C.Company, Op.Contains, "bolt", 0u, 9u, "3", 1u)]
        [InlineData(C.Id, false, C.BackupStatus, Op.NotEqual, "1", 0u, 9u, "2", 1u)]
        [InlineData(C.Id, false, C.SizeBytes, Op.LessThan, "10000000000", 0u, 9u, "1,2,3", 3u)]
        [InlineData(C.Time, true, C.Time, Op.GreaterThan, "2024-05-02", 0u, 9u, "3,2", 2u)]
        [InlineData(C.Id, false, null, Op.Equal, null, 1u, 1u, "2", 3u)]
        public void QueryData_SortsFiltersAndPages(C sortBy, bool descending, C? filterBy, Op op, string value, uint start, uint count, string ids, uint total)
        {
            // Among backups 1 to 3, sorting by size descending gives 3,1,2, and company 1 owns
            // backups 1 and 2. A size bound above the int range still filters, keeping all three,
            // and a date string filters on Time. The last row pages from index 1 with count 1, yet
            // total is 3, because the total counts matches before paging.
            Connect();
            var sorts = new List<SortCriterion> { new SortCriterion { Column = sortBy, Descending = descending } };
            List<FilterCriterion> filters = filterBy == null ? null : new List<FilterCriterion> { new FilterCriterion { Column = filterBy.Value, Operator = op, Value = value } };
            var items = new List<Backup>();
            uint counted = 0, matched = 0;

            Ok(_client.QueryData(start, count, ref items, ref matched, sorts, filters));
            // GetCount with the same filters must equal the QueryData total.
            Ok(_client.GetCount<Backup>(filters, ref counted));

            Assert.Equal(ids, Ids(items.Select(b => b.Id)));
            Assert.Equal((total, total), (matched, counted));
        }

        [Theory]
        [InlineData(true, "2")]
        [InlineData(false, "1,3")]
        public void DeleteData_RemovesListedIdsOrAllButThem(bool idsSelected, string remaining)
        {
            Connect();
            // With idsSelected true, ids 1 and 3 are deleted, leaving 2; with false, every user
            // except 1 and 3 is deleted.
            Ok(_client.DeleteData<User>(new List<uint> { 1, 3 }, idsSelected));
            Assert.Equal(remaining, Ids(Query<User>().Select(u => u.Id)));
        }

        [Fact]
        public void Settings_RoundTrip_LimitReachedFollowsBackups()
        {
            Connect();
            var settings = new Settings
            {
                DailyBackupEnabled = false, DailyBackupTime = "23:15", RegularBackupEnabled = true, RegularBackupIntervalHours = 3,
                RegularBackupStartingAt = "07:30", DeleteBackupsOlderThanDays = 14, DeleteCheckDataOlderThanDays = 21, BackupDrive = 'E',
                SpaceLimitGB = 6, LimitReached = true, MainBackupLocation = "/mnt/b", BackupLocationSubfolder = "sub", IsEmailNotificationEnabled = true
            };
            var back = new Settings();
            Ok(_client.SetSettings(settings));
            Ok(_client.GetSettings(ref back));
            // The settings must round-trip exactly, and OfficeLicenseEntitlement, never set, reads
            // back None.
            Assert.Equal(settings, back);
            Assert.Equal(OfficeLicenseEntitlement.None, back.OfficeLicenseEntitlement);

            // Once backup 3 is deleted LimitReached reads false, although true was stored, so its
            // value follows the backups that remain.
            _client.DeleteData<Backup>(new List<uint> { 3 }, true);
            _client.GetSettings(ref back);
            Assert.False(back.LimitReached);
        }

        [Fact]
        public void BackupTypes_TotalBytes_AndDrives()
        {
            Connect();
            // Each backup file type flag must be stored in its own slot, not shifted onto a
            // neighbour.
            EachFlagInItsOwnPlace<BackupFileTypes>(_client.SetBackupTypeSettings, () =>
            {
                var types = new BackupFileTypes();
                _client.GetBackupTypeSettings(ref types);
                return types;
            });

            long bytes = 0;
            Ok(_client.GetTotalBackupBytes(ref bytes));
            // The total bytes equal the sum of SizeBytes over every backup row.
            Assert.Equal(Query<Backup>().Sum(b => b.SizeBytes), bytes);
            // The list is pre-filled with Z:, which the call must replace, not add to.
            var drives = new List<string> { "Z:" };
            Ok(_client.GetServerFixedDrives(ref drives));
            Assert.Equal(new[] { "C:", "D:" }, drives);
        }

        [Fact]
        public void SetBackupEnabledAndOneDrive_ChangeTheirOwnFlag()
        {
            Connect();
            // Renders each company as BackupEnabled/IsOneDriveBackupEnabled.
            Func<List<Company>, string> flags = l => string.Join(",", l.Select(c => c.BackupEnabled + "/" + c.IsOneDriveBackupEnabled));
            List<Company> companies = Query<Company>();
            Assert.Equal("True/False,False/True,True/False", flags(companies));
            companies.ForEach(c => c.BackupEnabled = !c.BackupEnabled);
            Ok(_client.SetBackupEnabled(companies));
            companies.ForEach(c => c.IsOneDriveBackupEnabled = !c.IsOneDriveBackupEnabled);
            // Every company's OneDrive flag is flipped locally, but only the first company is
            // sent. The end state has BackupEnabled flipped for all and OneDrive flipped only for
            // the first, so each setter changes only its own flag and only for the rows it gets.
            Ok(_client.SetOneDriveBackupEnabled(companies.Take(1).ToList()));

            Assert.Equal("False/True,True/True,False/False", flags(Query<Company>()));
        }

        [Fact]
        public void CreateBackupLocation_ThenAvailable()
        {
            Connect();
            string root = Path.Combine(Path.GetTempPath(), "p004-" + Guid.NewGuid().ToString("N"));
            string location = Path.Combine(root, "backups");
            List<string> available = null;
            // The call returns 1 here, and the location exists afterwards even though its parent
            // folder did not; it is then listed as available.
            Assert.Equal(1, _client.CreateBackupLocation(location));
            Ok(_client.GetAvailableBackupLocations(ref available));
            Assert.True(Directory.Exists(location));
            Assert.Contains(location, available);
            Directory.Delete(root, true);
        }

        [Fact]
        public void EmailNotifications_AreAppendedToCallersList()
        {
            Connect();
            var set = new List<EmailNotification> { new EmailNotification { Id = 4, Email = "a@x" }, new EmailNotification { Id = 5, Email = "b@x" } };
            Ok(_client.SetEmailNotifications(set, true));
            var items = new List<EmailNotification> { new EmailNotification { Id = 9, Email = "kept" } };
            uint total = 0;
            // Fetched entries are appended after the caller's existing item, and total counts only
            // the two stored entries.
            Ok(_client.GetToNotificationEmailAddress(0, 10, ref items, ref total, null, null));
            Assert.Equal("9 kept,4 a@x,5 b@x", string.Join(",", items.Select(e => e.Id + " " + e.Email)));
            Assert.Equal(2u, total);
        }

        [Fact]
        public void DataServiceRegSettings_EachValueInItsOwnPlace()
        {
            Connect();
            // back is reused for every read, so each Get must overwrite every field; a flag left
            // over from the previous round would fail the check.
            var back = new DataServiceRegSettings();
            EachFlagInItsOwnPlace<DataServiceRegSettings>(_client.SetDataServiceRegSettings, () =>
            {
                _client.GetDataServiceRegSettings(ref back);
                return back;
            });
            // A timeout set alone must read back unchanged in its own field.
            Ok(_client.SetDataServiceRegSettings(new DataServiceRegSettings { m_RequestTimeoutMs = 4321 }));
            _client.GetDataServiceRegSettings(ref back);
            Assert.Equal(4321, back.m_RequestTimeoutMs);
        }

        [Theory]
        [InlineData(1, R.Success)]
        [InlineData(2, R.ConnectionError)]
        [InlineData(3, R.AccessDenied)]
        [InlineData(4, R.DatabaseError)]
        [InlineData(5, R.NotConnected)]
        [InlineData(6, R.NotFound)]
        [InlineData(7, R.SettingsError)]
        [InlineData(8, R.ServiceError)]
        [InlineData(9, R.UnknownVersion)]
        [InlineData(10, R.DriveError)]
        [InlineData(0, R.Unsupported)]
        [InlineData(-1, R.Unsupported)]
        [InlineData(11, R.Unsupported)]
        public void ToServiceCallResult_MapsNativeCodes(int code, R expected)
        {
            // Native codes 1 to 10 map in order to the listed results. 0, -1 and 11, outside that
            // range, give Unsupported.
            Assert.Equal(expected, AdminClient.ToServiceCallResult(code));
        }

        [Fact]
        public void HookTypeAndClientTypeNames_FallBackForUnknownNumbers()
        {
            // Every defined hook type prints its own enum name; the undefined 15 gives
            // Dbg_Unknown, and the undefined client type 77 gives Unknown.
            foreach (eDebugHookType t in Enum.GetValues(typeof(eDebugHookType)))
                Assert.Equal(t.ToString(), AdminClient.DebugHookTypeToString(t));
            Assert.Equal("Dbg_Unknown", AdminClient.DebugHookTypeToString((eDebugHookType)15));
            Assert.Equal("Unknown", ClientTypeHelper.ToString((ClientType)77));
        }
    }
}
