/*
 * Hooks Bentley running-application checks into the WiX bootstrapper's detect phase. Register
 * wires up handlers only for certain display modes and points the search class's messages at the
 * engine log. When detection begins, the names of running licensed Bentley applications are stored
 * in a bundle variable. When a related upgrade bundle is found during an uninstall, a flag
 * variable is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WixToolset.BootstrapperApplicationApi;
using WixInstallBA;

namespace CheckRunningApplications
{
    public class CheckRunningApplications : IBeBootstrapperApplication
    {
        #region Properties

        /// <summary>
        /// Stays null until Register runs, so LogMessage writes nothing before that.
        /// </summary>
        private IEngine m_engine = null;

        private IDefaultBootstrapperApplication Application { get; set; }
        #endregion

        public void LogMessage(string message)
        {
            if (m_engine is not null)
            {
                m_engine.Log(LogLevel.Standard, message);
            }
        }

        public static List<string> GetBlacklistedApplicationNames()
        {
            var result = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(BENTLEY_BLACKLISTED_APP_PROPERTY);

            if (!string.IsNullOrEmpty(result))
            {
                // The list is lowercased here because IsBlacklistedApp lowercases the file name it
                // checks, which makes matching case-insensitive; empty entries are kept, so
                // "a.exe;;b.exe" gives a, an empty string, and b.
                return result.ToLowerInvariant().Split(';').ToList();
            }
            // A null result is allowed: GetBentleyRunningApplications logs it as an empty join,
            // and IsBlacklistedApp then treats every app as not blacklisted.
            return null;
        }

        #region IBootstrapperApplication Methods

        public void Register(IDefaultBootstrapperApplication baApplication)
        {
            // Passive, None and Full are the only display values accepted; with any other value no
            // handler is attached and no running-app check happens.
            if (WixInstallBA.WixInstallBA.SetupModel.Command.Display == Display.Passive
                    || WixInstallBA.WixInstallBA.SetupModel.Command.Display == Display.None
                    || WixInstallBA.WixInstallBA.SetupModel.Command.Display == Display.Full // If we are displaying the bootstrapper UI, check for running apps
                )
            {
                Application = baApplication;
                m_engine = WixInstallBA.WixInstallBA.SetupModel.Engine;
                baApplication.DetectBegin += new EventHandler<DetectBeginEventArgs>(baApplication_DetectBegin);
                baApplication.DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(baApplication_DetectRelatedBundle);
                // RaiseMessageEvent is a static delegate field, so each Register call that passes
                // the check adds one more handler.
                BentleyApplicationSearch.RaiseMessageEvent += LogMessage;

                LogMessage(@"** Registered CheckRunningApplications for WiX Installer **");
            }

        }

        /// <summary>
        /// Adapter with the EventHandler&lt;MessageEventArgs&gt; signature, so search messages
        /// reach the engine log.
        /// </summary>
        private void LogMessage(object sender, MessageEventArgs e)
        {
            LogMessage(e.Message);
        }

        static readonly string BENTLEY_BLACKLISTED_APP_PROPERTY = "LicensingServiceBlacklistedApps";

        private void baApplication_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            LogMessage(string.Format("baApplication_DetectRelatedBundle: RelationType={0}, Operation={1}, PerMachine={2}, ProductCode={3}, Result={4}, Version={5}, Action={6}",
                e.RelationType, e.Operation, e.PerMachine, e.ProductCode, e.Result, e.Version, WixInstallBA.WixInstallBA.SetupModel.Command.Action));

            if (e.RelationType == RelationType.Upgrade)
            {
                // Set current product installer as "upgraded" if there is an upgrade related bundle
                // that is installed and the installer was launched with the uninstall action
                if (WixInstallBA.WixInstallBA.SetupModel.Command.Action == LaunchAction.Uninstall)
                {
                    LogMessage(string.Format("baApplication_DetectRelatedBundle: Setting BeCurrentPackageIsUpgraded=1 for RelationType={0}, Operation={1}, PerMachine={2}, ProductCode={3}, Result={4}, Version={5}, Action={6}",
                        e.RelationType, e.Operation, e.PerMachine, e.ProductCode, e.Result, e.Version, WixInstallBA.WixInstallBA.SetupModel.Command.Action));

                    // The last argument false stores "1" as a literal string, without formatting.
                    m_engine.SetVariableString("BeCurrentPackageIsUpgraded", "1", false);
                }
            }
        }

        private void baApplication_DetectBegin(object sender, DetectBeginEventArgs e)
        {
            LogMessage(string.Format("baApplication_DetectBegin: Installed = {0}, PackageCount = {1}, Result = {2}",
                e.Installed, e.PackageCount, e.Result));

            // Runs the whole process, WMI and license-database scan inside the detect-begin
            // callback.
            var runningProcessNames = BentleyApplicationSearch.GetBentleyRunningApplications();

            if (runningProcessNames.Any())
            {
                var runningProcesses = string.Join(";", runningProcessNames.ToArray());
                // Names are joined with ';', so ["MicroStation", "x.exe"] becomes
                // "MicroStation;x.exe"; when nothing is found, the variable is left untouched.
                m_engine.SetVariableString(PromptCloseApplication.RunningApplicationsVariable, runningProcesses, false);
                LogMessage($"Setting WiX variable LCSBentleyRunningApps to '{runningProcesses}'");

                // In silent mode this handler only writes a log line.
                if (WixInstallBA.WixInstallBA.SetupModel.Command.Display == Display.None)
                {
                    LogMessage("The installer will be stopped because running Bentley applications were found.");
                }
            }
        }
        #endregion

    }
}
