/*
 * Exercises AdminClient in order: connect, two record queries, a settings read, then disconnect.
 * The same QueryData call is used first with a Company list and then with a Backup list, the
 * second with a newest-first sort. A single total variable receives the count from each query in
 * turn.
 */
using System;
using System.Collections.Generic;
using teldaLix;

namespace Example
{
    public static class Part004Example
    {
        // Connects to the data service on this machine (the stand-in, with its sample data), lists
        // the companies and backups and prints the backup settings.
        public static void Run()
        {
            Console.WriteLine("Part 004: data service admin client");
            AdminClient client = new AdminClient();
            client.SilenceUi();
            // On any result other than Success the run returns before querying, and so never calls
            // Disconnect.
            ServiceCallResult result = client.Connect_Raw("localhost", 23, "Example", ClientType.Admin);
            Console.WriteLine("  connect: " + result);
            if (result != ServiceCallResult.Success)
                return;

            // Reused by both queries, so after the second call it holds the backup count.
            uint total = 0;
            List<Company> companies = new List<Company>();
            // Null sort and filter lists leave ordering and selection unspecified.
            client.QueryData(0, 100, ref companies, ref total, null, null);
            Console.WriteLine("  companies (" + total + "):");
            foreach (Company c in companies)
                Console.WriteLine("    " + c.Id + " " + c.CompanyName + " at " + c.Path + ", version " + c.DataVersion + ", backup " + (c.BackupEnabled ? "on" : "off"));

            List<Backup> backups = new List<Backup>();
            // Sorts on the Time column, descending.
            List<SortCriterion> newestFirst = new List<SortCriterion> { new SortCriterion { Column = QueryColumn.Time, Descending = true } };
            client.QueryData(0, 100, ref backups, ref total, newestFirst, null);
            Console.WriteLine("  backups (" + total + "), newest first:");
            foreach (Backup b in backups)
                Console.WriteLine("    " + b.Time + " " + b.CompanyName + " " + b.BackupPath + " " + b.SizeBytes + " bytes, " + b.BackupStatus);

            // A zeroed struct, passed by ref so that GetSettings can write into this copy.
            Settings settings = new Settings();
            client.GetSettings(ref settings);
            // The daily time is printed only when daily backup is on, while the regular schedule
            // is always printed, with " (off)" appended when it is disabled.
            Console.WriteLine("  settings: daily backup " + (settings.DailyBackupEnabled ? "at " + settings.DailyBackupTime : "off")
                + ", regular every " + settings.RegularBackupIntervalHours + " h from " + settings.RegularBackupStartingAt
                + (settings.RegularBackupEnabled ? "" : " (off)") + ", drive " + settings.BackupDrive + ", location " + settings.MainBackupLocation + "/" + settings.BackupLocationSubfolder);
            Console.WriteLine("  keep backups " + settings.DeleteBackupsOlderThanDays + " days, check data " + settings.DeleteCheckDataOlderThanDays
                + " days, space limit " + settings.SpaceLimitGB + " GB" + (settings.LimitReached ? " (reached)" : "")
                + ", e-mail notifications " + (settings.IsEmailNotificationEnabled ? "on" : "off") + ", office licence " + settings.OfficeLicenseEntitlement);
            client.Disconnect();
        }
    }
}
