/*
 * Tests the running-application search class, partly through its public members and partly by
 * reflection on its private static members. The first test points environment variables at a temp
 * folder, so the search finds SQLite license databases made there, and then reads their usage
 * rows. The second test swaps the private blacklist field, and the third emits small assemblies
 * with version resources to test matching on the company field. Each test restores what it changes
 * (environment variables, the static field, temp folders) in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using CheckRunningApplications;
using Xunit;

namespace WixInstallBA.Tests
{
    /// <summary>
    /// The parts of the running-application search that load under Mono. The company the search
    /// looks for is the one its class is named after.
    /// </summary>
    public class RunningApplicationsTests
    {
        /// <summary>
        /// The company name is the class name without its ApplicationSearch suffix, so renaming the
        /// class changes the company the tests expect.
        /// </summary>
        private static readonly string Company = nameof(BentleyApplicationSearch).Replace("ApplicationSearch", "");

        /// <summary>
        /// Only static non-public methods are searched; a wrong name makes GetMethod return null,
        /// and an exception thrown inside the method arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        private static object CallPrivate(string method, params object[] args) =>
            typeof(BentleyApplicationSearch).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        /// <summary>
        /// With no process ids, only a table named Other is made, so the file has no Usage table;
        /// otherwise each id becomes one Usage row, with ProductId always 1.
        /// </summary>
        private static void MakeDatabase(string file, params int[] processIds)
        {
            // The profile and user folders don't exist yet when each database is created.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var conn = new SQLiteConnection($"Data Source={file};Version=3;"))
            {
                conn.Open();
                var command = conn.CreateCommand();
                command.CommandText = processIds.Length == 0 ? "CREATE TABLE Other (Id INTEGER)" : "CREATE TABLE Usage (ProductId INTEGER, ProcessId INTEGER)";
                command.ExecuteNonQuery();
                foreach (int processId in processIds)
                {
                    // A new command for each row, so parameters added for earlier rows don't
                    // accumulate.
                    command = conn.CreateCommand();
                    command.CommandText = "INSERT INTO Usage (ProductId, ProcessId) VALUES (1, @processId)";
                    command.Parameters.AddWithValue("@processId", processId);
                    command.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void LicenseDatabasesOfTheProfilesAndTheUserAreFoundAndTheirUsageRowsRead()
        {
            // Mono maps the per-user folder to XDG_DATA_HOME; with no ProfileList in its registry
            // the profiles are read from %SystemDrive%\Users.
            string profile = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));
            // The old values are kept so the finally block can put them back for later tests.
            string systemDrive = Environment.GetEnvironmentVariable("SystemDrive"), dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The trailing separator makes %SystemDrive%\Users expand to a path inside the temp
            // folder.
            Environment.SetEnvironmentVariable("SystemDrive", profile + Path.DirectorySeparatorChar);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(profile, "data"));
            try
            {
                string profileDir = Path.Combine(Environment.ExpandEnvironmentVariables(@"%SystemDrive%\Users"), "someone", @"AppData\Local\" + Company + @"\Licensing");
                string userDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Company + @"\Licensing");
                MakeDatabase(Path.Combine(profileDir, "LicenseService.db"), 4242);
                MakeDatabase(Path.Combine(userDir, "LicenseService-001.db"), 4343, 4444);
                // Called with no ids, so this database lacks the Usage table.
                MakeDatabase(Path.Combine(userDir, "LicenseService-002.db"));

                // Sorted with an ordinal comparison, because the test checks which files are
                // found, not the order the search returns them in.
                Assert.Equal(new[] { "LicenseService-001.db", "LicenseService-002.db", "LicenseService.db" },
                    BentleyApplicationSearch.FindAllLicenseDatabaseFiles().Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal));

                // The database without a Usage table is skipped; the rows of the others are kept.
                var rows = ((IEnumerable)CallPrivate("GetProcessesRunningLicenseService")).Cast<object>();
                // The rows are of a type not visible here, so ProcessId is read by reflection; the
                // ids are sorted before comparing.
                Assert.Equal(new[] { 4242, 4343, 4444 }, rows.Select(r => (int)r.GetType().GetProperty("ProcessId").GetValue(r)).OrderBy(id => id));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SystemDrive", systemDrive);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                Directory.Delete(profile, true);
            }
        }

        [Fact]
        public void BlacklistedApplicationsAreMatchedByFileNameInAnyCase()
        {
            FieldInfo list = typeof(BentleyApplicationSearch).GetField("s_blackListedApps", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                // "Viewer.EXE" matches "viewer.exe" despite the case difference, while a null list
                // matches nothing.
                list.SetValue(null, new List<string> { "viewer.exe" });
                Assert.True(BentleyApplicationSearch.IsBlacklistedApp("Viewer.EXE"));
                Assert.False(BentleyApplicationSearch.IsBlacklistedApp("editor.exe"));
                list.SetValue(null, null);
                Assert.False(BentleyApplicationSearch.IsBlacklistedApp("viewer.exe"));
            }
            finally
            {
                // Reset to null so that later tests run with no blacklist.
                list.SetValue(null, null);
            }
        }

        [Fact]
        public void OnlyFilesWhoseVersionResourceNamesTheCompanyCount()
        {
            string folder = Path.Combine(Path.GetTempPath(), "apps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                foreach (string company in new[] { Company + " Ltd", "Other Ltd" })
                {
                    // The assembly is named after the first word of the company field, so the
                    // files are the company name followed by .exe and Other.exe.
                    var name = new AssemblyName(company.Split(' ')[0]);
                    var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
                    // The third argument is the company field of the version resource that the
                    // check reads; Save access writes the assembly to the temp folder.
                    builder.DefineVersionInfoResource("App", "1.0", company, "", "");
                    builder.DefineDynamicModule(name.Name, name.Name + ".exe");
                    builder.Save(name.Name + ".exe");
                }

                Assert.True((bool)CallPrivate("IsBentleyApp", Path.Combine(folder, Company + ".exe")));
                Assert.False((bool)CallPrivate("IsBentleyApp", Path.Combine(folder, "Other.exe")));
                // A file that does not exist gives false and no exception.
                Assert.False((bool)CallPrivate("IsBentleyApp", Path.Combine(folder, "missing.exe")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
