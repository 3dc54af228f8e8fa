/*
 * Drives the office adapter launcher through initialise, link, sync and two backups for one
 * dataset, then prints that dataset's sync status and its backups. Afterwards it signs in and
 * prints the tenant and the token cache length. Both stages read environment variables, and the
 * run sets each one only when it is empty. It deletes the state folder only when it created that
 * folder itself.
 */
using System;
using System.IO;
using Sage.Accounts.Office.Adapter.Launcher;
using Sage.Core.Common.Client.Security.OAuth;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.Resource;

namespace Example
{
    public static class Part003Example
    {
        public static void Run()
        {
            Console.WriteLine("Part 003: the office adapter's launcher and sign-in");
            // The engine stand-in keeps its state in a folder: this run takes a new one unless one is set.
            string folder = null;
            // folder stays null when the variable is already set, so the delete below never
            // touches a folder the caller chose.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(EngineSettings.StateFolderVariable)))
            {
                // A new GUID in "N" form, 32 hex digits, keeps each run's folder separate.
                folder = Path.Combine(Path.GetTempPath(), "part003-example-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable(EngineSettings.StateFolderVariable, folder);
            }
            Launcher launcher = new Launcher();
            launcher.Initialise();
            launcher.LinkDataset("company-1");
            launcher.RunSync("company-1");
            launcher.RunBackup("company-1");
            launcher.RunBackup("company-1");
            PersistentScheduledTaskState sync = launcher.GetJobStatusState("company-1", AdapterJobType.DataSync);
            // The "u" format gives universal sortable text such as 2024-06-30 12:00:00Z.
            Console.WriteLine("  sync of company-1: " + (sync.Succeeded ? "succeeded" : "failed") + " at " + sync.LastRun.ToString("u"));
            foreach (BackupStatus backup in launcher.ListBackup("company-1"))
            {
                Console.WriteLine("  backup " + backup.BackupId + " of " + backup.Dataset + " at " + backup.Created.ToString("u"));
            }
            if (folder != null)
            {
                // Recursive, so the state files inside are removed as well.
                Directory.Delete(folder, true);
            }

            // The sign-in stand-in reads the account at each sign-in: this run names one unless one is set.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(AuthenticationHelper.AccountVariable)))
            {
                // Set only when empty, so an account already named in the environment wins.
                Environment.SetEnvironmentVariable(AuthenticationHelper.AccountVariable, "demo.user@example-tenant.test");
            }
            Auth.Result result = new Auth().GetAuthResult();
            Console.WriteLine("  signed in to tenant " + result.TenantId + ", token cache of " + result.TokenCache.Length + " characters");
        }
    }
}
