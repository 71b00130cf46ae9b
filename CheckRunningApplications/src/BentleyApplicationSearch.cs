using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace CheckRunningApplications
{
    /// <summary>
    /// Finds running company processes that hold a license, by joining the Usage tables of the
    /// license databases against the live process list.
    /// </summary>
    public static class BentleyApplicationSearch
    {
        /// <summary>
        /// Lowercased names from the installer variable; stays null when the variable is empty,
        /// which means nothing is blacklisted.
        /// </summary>
        private static List<string> s_blackListedApps = null;

        public static EventHandler<MessageEventArgs> RaiseMessageEvent;

        /// <summary>
        /// The match is exact and by file name only, so the list entries must be bare exe names
        /// like "app.exe", not paths.
        /// </summary>
        public static bool IsBlacklistedApp(string appName)
        {
            try
            {
                if (s_blackListedApps == null)
                    return false;

                // The list was lowercased when it was built, so lowering here makes the match
                // case-insensitive.
                return s_blackListedApps.Contains(appName.ToLowerInvariant());
            }
            catch (Exception ex)
            {
                // Any failure counts as not blacklisted, so the process still goes on to the other
                // checks.
                SendMessage("Failed to use blacklisted app list with error {0}", ex);
            }
            return false;
        }

        /// <summary>
        /// Takes a full file path. A missing CompanyName or unreadable file ends up in the catch
        /// and counts as not a match.
        /// </summary>
        internal static bool IsBentleyApp(string filePath)
        {
            try
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(filePath);
                // This is a case-sensitive substring test on the version resource's company field.
                return versionInfo.CompanyName.Contains("Bentley");
            }
            catch (Exception ex)
            {
                SendMessage($"Exception thrown in IsBentleyApp method: {ex}");
            }
            return false;
        }

        /// <summary>
        /// Logging must never break detection, so formatting errors and handler errors are
        /// swallowed. A message with literal braces and no args would throw in string.Format and be
        /// dropped.
        /// </summary>
        static void SendMessage(string message, params object[] args)
        {
            if (RaiseMessageEvent is not null)
            {
                try
                {
                    RaiseMessageEvent(null, new MessageEventArgs(string.Format(message, args)));
                }
                catch
                {
                    {
                        // do nothing
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no row matches the process id or the path is not readable, which
        /// callers treat as "skip this process".
        /// </summary>
        internal static string GetProcessPath(Process process)
        {
            try
            {
                //  NOTE: SInce we have to run GetProcessPath on all running processes in the machine, we must be very efficient and do so
                //        as quickly as possible.  That is why we are not using the InvokeMethod to get this information, that would require many WMI 
                //        calls instead we are using a single WMI query to access a their pre-gathered data of running processes for this machine.
                //
                string qry = "SELECT ExecutablePath, ProcessID FROM Win32_Process";

                using var searcher = new ManagementObjectSearcher(qry);
                using var results = searcher.Get();
                foreach (var item in results)
                {
                    var processObject = (ManagementObject)item;

                    var processId = processObject["ProcessID"];
                    var executablePath = processObject["ExecutablePath"];

                    // ExecutablePath comes back null for processes this account cannot inspect.
                    if (executablePath is not null)
                    {
                        // The two ids are compared as strings because WMI boxes ProcessID as uint
                        // while Process.Id is int.
                        if (processId.ToString() == process.Id.ToString())
                        {
                            return executablePath.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SendMessage("Cannot find process path using WMI. Error {0}", ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns display names, never null. On any failure the list is empty or partial, so
        /// failures read as "nothing running".
        /// </summary>
        public static IEnumerable<string> GetBentleyRunningApplications()
        {
            // Any non-empty value, even "0", turns the whole check off.
            var skipRunningAppCheck = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("SkipRunningAppCheck");

            if (!string.IsNullOrEmpty(skipRunningAppCheck))
            {
                // Skip check... assume nothing running.
                SendMessage($"Skipping check for running Bentley applications. Proceed at your own risk!");
                return new List<string>();
            }

            var blackListedAppNames = CheckRunningApplications.GetBlacklistedApplicationNames();

            SendMessage(@"GetBentleyRunningApplications:  blackListedAppNames = '{0}'", string.Join("|", blackListedAppNames?.ToArray() ?? new string[0]));

            List<string> foundRunningProcesses = new List<string>();

            // This is set before the loop because IsBlacklistedApp reads the static field and not
            // the local list.
            s_blackListedApps = blackListedAppNames;

            SendMessage(@"GetBentleyRunningApplications:  Calling GetProcessesRunningLicenseService");

            var lsRunningProcesses = GetProcessesRunningLicenseService();

            // Without any license usage rows, nothing can qualify, so the WMI and process scan is
            // skipped.
            if (!lsRunningProcesses.Any())
            {
                SendMessage(@"GetBentleyRunningApplications:  No running processes found.");
                return foundRunningProcesses;
            }

            try
            {
                var processes = Process.GetProcesses();

                SendMessage("Iterating through all processes for any running LC apps");

                foreach (var process in processes)
                {
                    // This try is per process, so a process that exits or denies access skips only
                    // itself.
                    try
                    {
                        var processFile = GetProcessPath(process);

                        if (string.IsNullOrEmpty(processFile))
                            continue;

                        SendMessage("Checking process, file = {0}", processFile);

                        // blacklisted applications are the ones that are not OSM based and we don't
                        // know the recommended way to shutdown, since they do not have a mainwindow handle
                        //
                        if (IsBlacklistedApp(System.IO.Path.GetFileName(processFile)))
                        {
                            SendMessage("Process '{0}' has been blacklisted, ignoring it.", processFile);
                            continue;
                        }

                        // this is how the OSM suggests to find an OSM based Bentley apps. Note that the
                        // msdn documentation indicates that you confirm the process by also checking the
                        // existence of ProductVersion here, but that does not appear to be necessary
                        if (!IsBentleyApp(processFile))
                        {
                            SendMessage("Process '{0}' is not a Bentley application, ignoring it.", processFile);
                            continue;
                        }

                        SendMessage("Checking for matching process Id in LC running apps list");

                        // now lets see if this app is in the list of connections to the Licensing Service
                        if (lsRunningProcesses.Any(rpi => rpi.ProcessId == process.Id))
                        {
                            SendMessage("Process {0} with processId = {1} is running the License Service. Adding...", processFile, process.Id);


                            // This app is actively using the License Service. 
                            // If the process has a main window use that title, otherwise use exe name
                            //
                            string friendlyName = process.MainWindowTitle;
                            if (string.IsNullOrEmpty(friendlyName))
                            {
                                 friendlyName = Path.GetFileName(processFile);
                            }
                            else
                            {
                                friendlyName = friendlyName.Trim();
                                if (string.IsNullOrEmpty(friendlyName))
                                {
                                    friendlyName = Path.GetFileName(processFile);
                                }
                            }

                            SendMessage("Adding '{0}' to list of running LC applications", friendlyName);

                            foundRunningProcesses.Add(friendlyName);
                        }
                    }

                    catch (Exception x)
                    {
                        SendMessage("Cannot check the process. Error {0}", x.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                SendMessage("Failed to check processes with error {0}", ex.ToString());
            }

            return foundRunningProcesses;
        }

        /// <summary>
        /// Collects license databases from every profile folder, the machine-wide folder and the
        /// current user's folder. Missing folders are skipped.
        /// </summary>
        public static List<FileSystemInfo> FindAllLicenseDatabaseFiles()
        {
            var licDbFiles = new List<FileSystemInfo>();
            DirectoryInfo thisUserLicDir;
            Regex reg;

            try
            {
                // Find the userlicensing users directories

                // first get the profile directory via registry
                string profilesDirectory = null;
                // ProfileList can be absent or unreadable. In that case the fallback is
                // %SystemDrive%\Users.
                try
                {
                    using Microsoft.Win32.RegistryKey pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList");
                    profilesDirectory = pKey?.GetValue(@"ProfilesDirectory")?.ToString();
                }
                catch
                {
                    profilesDirectory = null;
                }

                // ProfilesDirectory is stored with environment variables like %SystemDrive%, so it
                // has to be expanded.
                var usersRootDir = profilesDirectory != null ? new DirectoryInfo(Environment.ExpandEnvironmentVariables(profilesDirectory)) : new DirectoryInfo(Environment.ExpandEnvironmentVariables(@"%SystemDrive%\Users"));

                var licenseDbDirs = new List<DirectoryInfo>();
                // Every subfolder is tried, including shared ones like Public. Those simply fail
                // the Exists check later.
                licenseDbDirs.AddRange(usersRootDir.GetDirectories("*").Select(d => new DirectoryInfo(Path.Combine(d.FullName, @"AppData\Local\Bentley\Licensing"))));

                // Find the common licensing directories
                licenseDbDirs.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Bentley\Licensing")));
                thisUserLicDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Bentley\Licensing"));

                SendMessage($"User[{Environment.ExpandEnvironmentVariables(@"%USERNAME%")}]'s lic dir: {thisUserLicDir}");

                //Check if Environment.GetFolderPath is interpreting the system as 32 bit emulation of %AppData%\bentley\licensing, or if it really does work like how this code assumes it must.
                if (!licenseDbDirs.Any(uld => uld.FullName == thisUserLicDir.FullName))
                    licenseDbDirs.Add(thisUserLicDir);


                // The pattern is unanchored, and the dot matches any character. So names like
                // "LicenseService.db" and "LicenseService-001.db" match, but so does anything
                // containing "LicenseService" followed by a character and "db".
                reg = new Regex(@"LicenseService(-[0-9][0-9][0-9])*.db");

                licenseDbDirs.ForEach((licDir) => 
                {
                    if (licDir.Exists)
                    licDbFiles.AddRange(licDir.GetFiles("LicenseService*.db").Where(f => reg.IsMatch(f.Name)));
                });
            }
            catch (Exception ex)
            {
                SendMessage("Error searching for license database files. Error {0}", ex.ToString());
            }

            return licDbFiles;
        }

        /// <summary>
        /// Databases that cannot be opened or lack the expected columns are logged and skipped.
        /// Rows read before a failure are kept.
        /// </summary>
        private static List<RunningProductInfo> GetProcessesRunningLicenseService()
        {
            SendMessage("GetProcessesRunningLicenseService:  Entered method");

            List<RunningProductInfo> runningProcesses = new List<RunningProductInfo>();


            var licDbFiles = FindAllLicenseDatabaseFiles();

            foreach (var licDbFile in licDbFiles)
            {
                var connectionString = string.Format(@"Data Source={0};Version=3;", licDbFile.FullName);

                using (var conn = new SQLiteConnection(connectionString))
                {
                    try
                    {
                        SendMessage("Opening LicenseService database, connectionString = '{0}'", connectionString);
                        conn.Open();
                        SendMessage("Opened LicenseService database successfully");

                        var command = conn.CreateCommand();
                        command.CommandText = @"SELECT * FROM Usage";

                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            var usage = new RunningProductInfo();
                            // SQLite gives INTEGER columns as Int64; a value that is not a number
                            // or does not fit in Int32 throws and ends reading for that file.
                            usage.ProductId = Convert.ToInt32(reader["ProductId"]);
                            usage.ProcessId = Convert.ToInt32(reader["ProcessId"]);

                            runningProcesses.Add(usage);
                            SendMessage("Found product with ProductId = {0}, ProcessId = {1} which is running the License Service", usage.ProductId, usage.ProcessId);
                        }
                    }
                    catch (Exception ex)
                    {
                        SendMessage("Error occured with SQLite database with connectionString = {0}\n  Exception = {1}", connectionString, ex);
                    }
                }
            }
            return runningProcesses;

        }
    }
}
