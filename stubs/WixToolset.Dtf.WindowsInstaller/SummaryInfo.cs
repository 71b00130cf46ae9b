// STAND-IN for the summary-information reader of the Windows Installer API, with only the
// members this project reads. The stream is read by "msiinfo suminfo" (Debian's msitools).
using System;
using System.IO;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// The summary information of an .msi or .msp file, read once when constructed.
    /// </summary>
    public class SummaryInfo : IDisposable
    {
        /// <summary>
        /// Reads the summary information of the package at <paramref name="path"/>. Writing is not
        /// supported, so <paramref name="enableWrite"/> must be false. A file that is missing or is
        /// not an installer package throws.
        /// </summary>
        public SummaryInfo(string path, bool enableWrite)
        {
            if (enableWrite)
                throw new NotSupportedException("This stand-in reads summary information only.");
            if (!File.Exists(path))
                throw new FileNotFoundException("Installer package not found.", path);

            // msiinfo prints one "Label: value" line per property present, and exits 0 with no
            // output when it cannot open the file.
            string output = Msiinfo.Run("suminfo", path.Replace('\\', Path.DirectorySeparatorChar));
            if (output.Trim().Length == 0)
                throw new InvalidDataException($"'{path}' is not an installer package.");

            foreach (var line in output.Split('\n'))
            {
                int colon = line.IndexOf(": ", StringComparison.Ordinal);
                if (colon < 0) continue;
                string label = line.Substring(0, colon), value = line.Substring(colon + 2).TrimEnd('\r');
                if (label == "Template" && Template == "") Template = value;
                else if (label == "Revision number (UUID)" && RevisionNumber == "") RevisionNumber = value;
            }
        }

        /// <summary>
        /// PID_REVNUMBER: the package code GUID of an .msi; for an .msp, the patch code GUID,
        /// possibly followed by more GUIDs. Empty when the property is absent.
        /// </summary>
        public string RevisionNumber { get; } = "";

        /// <summary>
        /// PID_TEMPLATE: "platform;languages", e.g. "x64;1033". Empty when absent.
        /// </summary>
        public string Template { get; } = "";

        public void Dispose() { }
    }
}
