/*
 * Works out which Windows hotfixes the machine lacks and reports them to the setup. GetRequiredKb
 * downloads an HTML page, ParseTable turns its element with id KBList into rows of OS version,
 * build revision and KB ids, and rows matching the machine's OS version from WMI and its UBR from
 * the registry give the required ids. MissingKbOnMachine keeps those that IsKbInstalled cannot
 * find in Win32_QuickFixEngineering. CheckKbStatus and KbCheckWarningInLayoutMode store the
 * missing ids in the BeKBNotFound bundle variable and show a failure or a layout warning through
 * the shared setup model and view models.
 */
namespace WixInstallBA
{
	using WixToolset.BootstrapperApplicationApi;
    using System;
    using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using HtmlAgilityPack;
	using System.Data;
	using System.Management;
	using global::WixInstallBA.Properties;
	using Microsoft.Win32;

	class KbCheck : SetupNotifyPropertyChanged
    {
        internal const String BeSkipKbCheckProperty = "BeSkipKBCheck";
        /// <summary>
        /// Bundle variable that receives the missing KB ids joined with semicolons.
        /// </summary>
        internal const String BeKbNotFoundProperty = "BeKBNotFound";
        private static SetupModel SetupModel => WixInstallBA.SetupModel;
        private static SetupViewModel SetupViewModel => WixInstallBA.SetupViewModel;

        /// <summary>
        /// Compares kb case-insensitively as a substring of each HotFixID and returns true at the
        /// first match, false after the whole collection. If the query or enumeration throws, the
        /// outer catch falls through to return true, so MissingKbOnMachine then treats the KB as
        /// present.
        /// </summary>
        internal static bool IsKbInstalled(String kb)
        {
            try
            {
                SetupModel.Engine.Log(LogLevel.Standard, "IsKBInstalled: Checking ManagementObjectSearcher with query=SELECT HotFixID FROM Win32_QuickFixEngineering.");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HotFixID FROM Win32_QuickFixEngineering"))
                {
                    ManagementObjectCollection result = searcher.Get();
                    SetupModel.Engine.Log(LogLevel.Standard, "IsKBInstalled: Got the collection of object with count=" + result.Count.ToString() + ".");
                    foreach (ManagementObject obj in result)
                    {
                        // A failure on one object, such as a missing HotFixID making ToString
                        // throw, is logged by the inner catch and the scan moves on to the next
                        // object.
                        if (obj != null)
                        {
                            try
                            {
                                String title = obj["HotFixID"].ToString();
                                if (!String.IsNullOrEmpty(title))
                                {
                                    SetupModel.Engine.Log(LogLevel.Standard, "IsKBInstalled: Checking for KB=" + kb + ", in Title=" + title + ".");
                                    if (title.ToLower().Contains(kb.ToLower()))
                                    {
                                        SetupModel.Engine.Log(LogLevel.Standard, "IsKBInstalled: KB=" + kb + " exist in Title=" + title + ".");
                                        return true;
                                    }
                                    SetupModel.Engine.Log(LogLevel.Standard, "IsKBInstalled: KB=" + kb + " does not exist in Title=" + title + ".");
                                }
                            }
                            catch (Exception ex)
                            {
                                SetupModel.Engine.Log(LogLevel.Standard, String.Format("IsKBInstalled: Failed to check for hotfix={0}, Error={1}.", obj, ex));
                            }
                        }
                    }
                    SetupModel.Engine.Log(LogLevel.Standard, "IsKBInstalled: Kb=" + kb + " not found in complete collection.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Standard, String.Format("IsKBInstalled: Failed to check for Windows Updates with error {0}", ex));
            }
            SetupModel.Engine.Log(LogLevel.Standard, "IsKBInstalled: KB = " + kb + " is not found");
            return true;
        }

        /// <summary>
        /// The missing list is fetched for any action but only acted on in Layout. There the ids go
        /// into BeKBNotFound and a warning limited to the Layout action is raised with a Continue
        /// result. Any exception, including a failed download, is logged and swallowed.
        /// </summary>
        internal void KbCheckWarningInLayoutMode()
        {
            try
            {
                var remoteKbUrl = SetupModel.KbRequirementUrl;
                List<String> missingKBs = MissingKbOnMachine(remoteKbUrl);
                if (SetupModel.Command.Action == LaunchAction.Layout && missingKBs.Count > 0)
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "KBDetect: Absent KB count is " + missingKBs.Count.ToString() + ", hence, setting the property BeKBNotFound");
                    SetupModel.SetStringVariable(KbCheck.BeKbNotFoundProperty, String.Join(";", missingKBs.ToArray()));
                    SetupModel.Engine.Log(LogLevel.Standard, String.Format("Show warning message to user, as current execution mode is layout.", SetupModel.PlannedAction));
                       
                    WarningViewModel.SetWarningMessage(string.Format(
                                   Resources.warnKbRequiredForInstallDeploymentImage,
                                   string.Join(", ",missingKBs.ToArray())),
                                   false,
                                   true,
                                   false,
                                   new List<LaunchAction>() { LaunchAction.Layout },
                                   WixToolset.BootstrapperApplicationApi.Result.Continue);

                }
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Standard, String.Format("KBCheckWarningInLayoutMode(): Failed to check for Windows Updates with error {0}", ex));
            }
        }

        internal void CheckKbStatus()
		{
            try
            {
                // Only Install, UpdateReplace and Unknown actions are checked; every other action
                // returns before any download.
                if (!new List<LaunchAction> { LaunchAction.Install,  LaunchAction.UpdateReplace,  LaunchAction.Unknown }.Contains(SetupModel.Command.Action))
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "KBDetect: Skip checking for KB for as LaunchAction=" + SetupModel.Command.Action.ToString() );
                    return;
                }

                SetupModel.Engine.Log(LogLevel.Standard, "KBDetect: Current action is allowed to executed for KB check. ActionName=" + SetupModel.Command.Action.ToString());
                var remoteKbUrl = SetupModel.KbRequirementUrl;

                List<String> missingKBs = MissingKbOnMachine(remoteKbUrl);

                if (missingKBs.Count > 0)
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "KBDetect: Absent KB count is " + missingKBs.Count.ToString() + ", hence, setting hte property BeKBNotFound");
                    SetupModel.SetStringVariable(KbCheck.BeKbNotFoundProperty, String.Join(";", missingKBs.ToArray()));

                    // In silent mode (Display None) only the bundle variable is set. Otherwise the
                    // view model is put into a failed state with code -2 and a message naming the
                    // missing ids and the bundle.
                    if (SetupModel.Command.Display == Display.None)
                    {
                        SetupModel.Engine.Log(LogLevel.Standard, "ShowMessageBoxForSilentInstallation: Do not show message, as Display is not None. Current Display=" + SetupModel.Command.Display.ToString());
                    }
                    else
                    {
                        string warnMessage = string.Format(Resources.warnKbRequiredForInstall, String.Join(", ", missingKBs.ToArray()), SetupModel.SafeStringVariable("WixBundleName"));
                        if (!string.IsNullOrEmpty(warnMessage))
                        {
                            SetupViewModel.SetInstallFailedWithMessage(-2, warnMessage);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Standard, "Failed to check for Windows Updates with error " + ex.Message);
            }
        }

        /// <summary>
        /// Splits the semicolon-joined list from GetRequiredKb and keeps the ids not found on the
        /// machine. For example, "KB1;KB2" with only KB1 installed gives [KB2]. An empty
        /// requirement gives an empty list, and exceptions from GetRequiredKb reach the caller.
        /// </summary>
        internal List<String> MissingKbOnMachine(string kbUrl)
        {
            List<String> missingKbs = new List<String>();
            string currentkbrequirement = this.GetRequiredKb(kbUrl);
            if (!String.IsNullOrEmpty(currentkbrequirement))
            {
                String[] kbsFromUrl = currentkbrequirement.Split(';');
                foreach (String kbId in kbsFromUrl)
                {                    
                    if (!IsKbInstalled(kbId))
                    {
                        missingKbs.Add(kbId);
                    }
                }
            }
            return missingKbs;
        }
        /// <summary>
        /// Downloads the page synchronously and needs an element with id KBList in it. Rows are
        /// filtered by the machine's version, then by its update build revision.
        /// </summary>
        internal string GetRequiredKb(string kbUrl)
        {
            Stream objStream = WebRequest.Create(kbUrl).GetResponse().GetResponseStream();
            string responseEntity = null;
            if (objStream != null)
            {
                using (StreamReader objReader = new StreamReader(objStream))
                {
                    responseEntity = objReader.ReadToEnd();
                }
            }
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            htmlDoc.LoadHtml(responseEntity);
            HtmlNode KBtable = htmlDoc.GetElementbyId("KBList");
            using (DataTable dt = this.ParseTable(KBtable))
            {
                var osCaptionAndVersion = GetOsVersionAndCaption();

                // Retrieving OS major.minor version and UBR 
                List<string> osVersions = new List<string>();
                // Keeps the first two parts of the WMI version, so "10.0.19045" gives "10.0". If
                // GetOsVersionAndCaption returned its default pair, Value is null and this line
                // throws into the caller's catch.
                string majorMinorOsVersion = osCaptionAndVersion.Value.Split('.')[0] + "." + osCaptionAndVersion.Value.Split('.')[1];
                string osVersion = osCaptionAndVersion.Value;
                // This is 0 when the registry value is absent and -1 when reading it failed.
                long osBuildNumber = Get_UBR();
                // Both the major.minor form and the full version are looked up, so rows keyed
                // either way apply. For "10.0.19045", rows for "10.0" and for "10.0.19045" both
                // match.
                osVersions.Add(majorMinorOsVersion);
                osVersions.Add(osVersion);

                List<string> kbIds = new List<string>();

                foreach (string ver in osVersions)
                {
                    var osVersionWise = dt.AsEnumerable().Where(dr => dr.Field<string>("OS_Ver") == ver);
                    foreach (DataRow os in osVersionWise)
                    {
                        string osVersionFromDB = os["OS_Ver"].ToString().Trim();
                        string osBuildNumberFromDB = os["OS_UBR"].ToString().Trim();

                        if (osVersionFromDB.Contains(ver))
                        {
                            // A row with no build revision applies to every build of that version,
                            // so all of its KB ids are required.
                            if (osBuildNumberFromDB == String.Empty)
                            {
                                // Line breaks are removed before splitting on spaces. ParseTable
                                // has already put a space before each "KB", so "KB1KB2" becomes
                                // "KB1 KB2".
                                foreach (string kb in os["KB"].ToString().Trim().Replace("\r\n", String.Empty).Split(' '))
                                {
                                    kbIds.Add(kb.Trim());
                                }
                            }
                            else
                            {
                                // A row with a build revision requires its KBs only when the
                                // machine's UBR is lower. For example, a UBR of 1000 against a row
                                // value of 2000 requires them. An unreadable UBR (-1) skips these
                                // rows, and a non-numeric row value is ignored by the empty catch.
                                if (osBuildNumber != -1)
                                {
                                    try
                                    {
                                        if (osBuildNumber < Convert.ToInt64(osBuildNumberFromDB))
                                        {
                                            foreach (string kb in os["KB"].ToString().Trim().Replace("\r\n", String.Empty).Split(' '))
                                            {
                                                kbIds.Add(kb.Trim());
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
                // Distinct drops ids listed by both the major.minor and the full-version rows. The
                // semicolon join matches the split in MissingKbOnMachine.
                return string.Join(";", kbIds.Distinct().ToArray());
            }
        }
       
        /// <summary>
        /// Builds a three-column table from every tr. Its td values are added in order and fill
        /// OS_Ver, OS_UBR and KB from left to right, so a row needs a version cell, which gives two
        /// values, followed by a KB cell.
        /// </summary>
        internal DataTable ParseTable(HtmlNode table)
        {
            DataTable dt = new DataTable();
            var rows = table.Descendants("tr");
            dt.Columns.Add(new DataColumn("OS_Ver", typeof(string)));
            dt.Columns.Add(new DataColumn("OS_UBR", typeof(string)));
            dt.Columns.Add(new DataColumn("KB", typeof(string)));
            foreach (var row in rows)
            {
                List<string> datarow = new List<string>();
                foreach (var tdcol in row.Descendants("td"))
                {
                    string datacol = tdcol.InnerText;
                    // A cell holding parentheses, or failing that square brackets, counts as a
                    // version cell, and the text inside the first pair on its first non-empty line
                    // is used. "10.0.19045.2000" splits into version "10.0.19045" and UBR "2000".
                    // Any other shape is kept whole with an empty UBR.
                    if (datacol.Contains("(") && datacol.Contains(")"))
                    {
                        var firstLine = tdcol.InnerText.Split('\n').Where(p => !string.IsNullOrEmpty(p)).ToList()[0];
                        string OSVersion = firstLine.Split('(')[1].Split(')')[0].Trim();
                        string[] osVer = OSVersion.Split('.');
                        if (osVer.Length == 4)
                        {
                            datarow.Add(osVer[0] + "." + osVer[1] + "." + osVer[2]);
                            datarow.Add(osVer[3]);
                        }
                        else
                        {
                            datarow.Add(OSVersion);
                            datarow.Add(string.Empty);
                        }
                    }
                    else if (datacol.Contains("[") && datacol.Contains("]"))
                    {
                        var firstLine = tdcol.InnerText.Split('\n').Where(p => !string.IsNullOrEmpty(p)).ToList()[0];
                        string OSVersion = firstLine.Split('[')[1].Split(']')[0].Trim();
                        string[] osVer = OSVersion.Split('.');
                        if (osVer.Length == 4)
                        {
                            datarow.Add(osVer[0] + "." + osVer[1] + "." + osVer[2]);
                            datarow.Add(osVer[3]);
                        }
                        else
                        {
                            datarow.Add(OSVersion);
                            datarow.Add(string.Empty);
                        }
                    }
                    else
                    {
                        // Putting a space before each "KB" lets GetRequiredKb split ids that were
                        // run together in the page text.
                        datacol = datacol.Replace("KB", " KB");
                        datarow.Add(datacol.Trim());
                    }
                }
                dt.Rows.Add(datarow.ToArray());
            }

            return dt;
        }

        /// <summary>
        /// Returns the OS caption as Key and the version as Value. If several objects are returned,
        /// the last one wins. Any exception leaves the default pair, whose key and value are null.
        /// </summary>
        internal static KeyValuePair<string, string> GetOsVersionAndCaption()
        {
            KeyValuePair<string, string> captionAndVersion = new KeyValuePair<string, string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
            {
                try
                {
                    foreach (var os in searcher.Get())
                    {
                        string versionVal = os["Version"].ToString();
                        string captionVal = os["Caption"].ToString();
                        captionAndVersion = new KeyValuePair<string, string>(captionVal, versionVal);
                    }
                }
                catch
                {
                    //Not handling any exception explicitly 
                }
                return captionAndVersion;
            }
        }
        /// <summary>
        /// Reads the update build revision: 0 if the key or value is absent, -1 if opening, reading
        /// or converting throws.
        /// </summary>
        static long Get_UBR()
        {
            long nResult = 0;
            try
            {
                using (RegistryKey localkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (localkey != null)
                    {
                        var regVal = localkey.GetValue("UBR");
                        if (regVal != null)
                        {
                            nResult = Convert.ToInt64(regVal.ToString());
                        }
                    }
                }
            }

            catch
            {
                nResult = -1;
            }
            return nResult;
        }

        /// <summary>
        /// True when major and minor match, whatever the build and revision; 10.0.19045 against
        /// 10.0.22621 gives true.
        /// </summary>
        internal bool CompareWindowsVersions(Version osVersion, Version compareToVersion)
        {
            if (osVersion.Major == compareToVersion.Major && osVersion.Minor == compareToVersion.Minor)
            { return true; }
            return false;
        }

        /// <summary>
        /// True when major or minor differ, the opposite of CompareWindowsVersions; 10.0 against
        /// 6.3 gives true.
        /// </summary>
        internal bool CompareKbVersion(Version osVersion, Version compareToVersion)
        {
            if (osVersion.Major > compareToVersion.Major || osVersion.Major < compareToVersion.Major)
                return true;
            if (osVersion.Minor > compareToVersion.Minor || osVersion.Minor < compareToVersion.Minor)
                return true;
            return false;
        }

        /// <summary>
        /// Shows a WinForms error box only in silent mode (Display None) and only when the list is
        /// non-empty. The bundle name is used as the box title.
        /// </summary>
        internal void ShowMessageBoxForSilentInstallation(string missingKbs)
        {
            if (string.IsNullOrEmpty(missingKbs))
            {
                SetupModel.Engine.Log(LogLevel.Standard, "ShowMessageBoxForSilentInstallation: Do not show message, as, missing KB count is 0");
                return;
            }

            if (SetupModel.Command.Display != Display.None)
            {
                SetupModel.Engine.Log(LogLevel.Standard, "ShowMessageBoxForSilentInstallation: Do not show message, as Display is not None. Current Display=" + SetupModel.Command.Display.ToString());
                return;
            }

            SetupModel.Engine.Log(LogLevel.Standard, "ShowMessageBoxForSilentInstallation: Display=" + SetupModel.Command.Display.ToString() + ", Missing Kb=" + missingKbs);
            string message = "Install " + missingKbs + " before continuing the installation.";

            _ = System.Windows.Forms.MessageBox.Show(message,
                    SetupModel.SafeStringVariable("WixBundleName"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
        }
    }
}
