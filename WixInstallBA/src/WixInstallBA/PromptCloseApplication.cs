using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WixInstallBA
{
    /// <summary>
    /// Checks again which of the running applications that the running-applications extension
    /// published at detect are still running.
    /// </summary>
    public static class PromptCloseApplication
    {
        /// <summary>
        /// Window titles or executable names, separated by ';', as the extension lists them.
        /// </summary>
        public const string RunningApplicationsVariable = "LCSBentleyRunningApps";

        /// <summary>
        /// The listed applications that a running process still matches, by its main window
        /// title or its executable name (case-insensitive), one a line; empty when none.
        /// </summary>
        public static string GetRunningProcess()
        {
            string runningApplications = WixInstallBA.SetupModel.SafeStringVariable(RunningApplicationsVariable);
            var running = new List<string>();
            Process[] processes = Process.GetProcesses();
            foreach (string application in runningApplications.Split(';').Where(name => name.Length > 0))
            {
                if (processes.Any(process => IsApplication(process, application)))
                {
                    running.Add(application);
                }
            }
            return string.Join(Environment.NewLine, running);
        }

        private static bool IsApplication(Process process, string application)
        {
            try
            {
                string executable = application.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? application.Substring(0, application.Length - 4) : application;
                return string.Equals(process.ProcessName, executable, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(process.MainWindowTitle.Trim(), application, StringComparison.OrdinalIgnoreCase);
            }
            catch (InvalidOperationException)
            {
                // The process has exited meanwhile.
                return false;
            }
        }
    }
}
