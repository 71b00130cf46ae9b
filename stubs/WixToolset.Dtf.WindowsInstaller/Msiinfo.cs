// STAND-IN helper: runs Debian's msiinfo (package msitools), which reads .msi and .msp files
// on Linux, in place of the Windows Installer service.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace WixToolset.Dtf.WindowsInstaller
{
    internal static class Msiinfo
    {
        /// <summary>
        /// Runs "msiinfo ARGS..." and returns its standard output, read as UTF-8. A nonzero exit
        /// throws with what msiinfo wrote to standard error.
        /// </summary>
        public static string Run(params string[] args)
        {
            var start = new ProcessStartInfo("msiinfo", string.Join(" ", Array.ConvertAll(args, Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            Process process;
            try
            {
                process = Process.Start(start);
            }
            catch (Win32Exception ex)
            {
                throw new InvalidOperationException("msiinfo was not found; install the Debian package msitools.", ex);
            }
            using (process)
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException($"msiinfo {string.Join(" ", args)} failed ({process.ExitCode}): {Collapse(error.Result)}");
                return output;
            }
        }

        private static string Collapse(string text) =>
            string.Join(" ", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length != 0));

        /// <summary>
        /// Quotes one argument for Mono on Linux, which splits the command line by POSIX shell
        /// rules: inside single quotes every character is literal.
        /// </summary>
        private static string Quote(string arg) => "'" + arg.Replace("'", "'\\''") + "'";
    }
}
