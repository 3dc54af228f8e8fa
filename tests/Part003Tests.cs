/*
 * Tests the launcher that stores adapter configuration, links datasets, runs sync, reset and
 * backup jobs, and reports job states and backups, plus the sign-in result. Each test instance
 * points EngineSettings.StateFolderVariable at its own new temporary folder before calling
 * Initialise. Dispose clears that setting and the sign-in account setting, then deletes the
 * folder. Job state is looked up by dataset and job type together, and the tests check that the
 * most recent matching entry is the one returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sage.Accounts.Office.Adapter.Launcher;
using Sage.Core.Common.Client.Security.OAuth;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.Resource;
using Xunit;

namespace Tests
{
    public class Part003Tests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "part003-" + Guid.NewGuid().ToString("N"));
        private readonly Launcher _launcher = new Launcher();

        public Part003Tests()
        {
            // Set before Initialise, so the launcher starts from this empty folder.
            Environment.SetEnvironmentVariable(EngineSettings.StateFolderVariable, _folder);
            _launcher.Initialise();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(EngineSettings.StateFolderVariable, null);
            Environment.SetEnvironmentVariable(AuthenticationHelper.AccountVariable, null);
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConfigRoundTripsUnderItsOwnAdapterOnly(bool app)
        {
            // A new launcher has neither config, and setting one must not make the other appear.
            Assert.Null(_launcher.GetAppAdapterConfig());
            Assert.Null(_launcher.GetConnectivityAdapterConfig());
            if (app)
            {
                _launcher.SetAppAdapterConfig(new Config());
            }
            else
            {
                _launcher.SetConnectivityAdapterConfig(new Config());
            }
            Assert.Equal(app, _launcher.GetAppAdapterConfig() != null);
            Assert.Equal(!app, _launcher.GetConnectivityAdapterConfig() != null);
        }

        [Fact]
        public void SyncOfLinkedDatasetGivesStateForThatDatasetAndJobTypeOnly()
        {
            // A successful sync is found only under dataset A and DataSync. Another dataset or job
            // type gives null, not a failed state.
            _launcher.LinkDataset("A");
            _launcher.RunSync("A");
            Assert.True(_launcher.GetJobStatusState("A", AdapterJobType.DataSync).Succeeded);
            Assert.Null(_launcher.GetJobStatusState("B", AdapterJobType.DataSync));
            Assert.Null(_launcher.GetJobStatusState("A", AdapterJobType.ResetDataSync));
        }

        [Fact]
        public void ResetAndSyncAfterItAreRecorded()
        {
            _launcher.LinkDataset("A");
            // A reset is recorded as ResetDataSync and does not count as a DataSync; a sync run
            // after it is recorded separately.
            _launcher.ResetSync("A");
            Assert.True(_launcher.GetJobStatusState("A", AdapterJobType.ResetDataSync).Succeeded);
            Assert.Null(_launcher.GetJobStatusState("A", AdapterJobType.DataSync));
            _launcher.RunSync("A");
            Assert.True(_launcher.GetJobStatusState("A", AdapterJobType.DataSync).Succeeded);
        }

        [Fact]
        public void JobStatusIsTheMostRecentMatchingEntry()
        {
            // Syncing before linking records a failure. After linking, a second sync succeeds, and
            // a backup in between does not hide it, so the lookup takes the latest entry of the
            // matching type.
            _launcher.RunSync("A");
            Assert.False(_launcher.GetJobStatusState("A", AdapterJobType.DataSync).Succeeded);
            _launcher.LinkDataset("A");
            _launcher.RunSync("A");
            _launcher.RunBackup("A");
            Assert.True(_launcher.GetJobStatusState("A", AdapterJobType.DataSync).Succeeded);
        }

        [Fact]
        public void TwoBackupsAreListedForTheirDatasetOnly()
        {
            // Two backups of A get different ids and appear only in A's list. B is linked but
            // never backed up, so it lists none.
            _launcher.LinkDataset("A");
            _launcher.LinkDataset("B");
            _launcher.RunBackup("A");
            _launcher.RunBackup("A");
            IList<BackupStatus> backups = _launcher.ListBackup("A");
            Assert.Equal(2, backups.Count);
            Assert.All(backups, b => Assert.Equal("A", b.Dataset));
            Assert.NotEqual(backups[0].BackupId, backups[1].BackupId);
            Assert.Empty(_launcher.ListBackup("B"));
        }

        [Fact]
        public void SyncAndBackupOfUnlinkedDatasetAreRecordedFailed()
        {
            // Jobs for an unlinked dataset are still recorded, as failures whose message contains
            // "not linked". A failed backup adds nothing to the backup list.
            _launcher.LinkDataset("A");
            _launcher.RunSync("B");
            _launcher.RunBackup("B");
            PersistentScheduledTaskState sync = _launcher.GetJobStatusState("B", AdapterJobType.DataSync);
            Assert.False(sync.Succeeded);
            Assert.Contains("not linked", sync.Message);
            Assert.False(_launcher.GetJobStatusState("B", AdapterJobType.Backup).Succeeded);
            Assert.Empty(_launcher.ListBackup("B"));
        }

        [Fact]
        public void SignInGivesTheTenantAndTokenCacheOfTheAccountSet()
        {
            // The tenant is the part after the last '@' of the account, and the token cache text
            // contains the whole account.
            Environment.SetEnvironmentVariable(AuthenticationHelper.AccountVariable, "alice@contoso.test");
            Auth.Result result = new Auth().GetAuthResult();
            Assert.Equal("contoso.test", result.TenantId);
            Assert.Contains("alice@contoso.test", result.TokenCache);
        }

        [Fact]
        public void SignInFailsWithNoAccountSet()
        {
            Environment.SetEnvironmentVariable(AuthenticationHelper.AccountVariable, null);
            // With no account, GetTokenForUser returns a faulted task, and GetAuthResult must
            // surface that as an exception of some type.
            Assert.ThrowsAny<Exception>(() => new Auth().GetAuthResult());
        }
    }
}
