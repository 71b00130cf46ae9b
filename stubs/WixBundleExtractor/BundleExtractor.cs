// STAND-IN for the bundle extractor, with only the members this project calls. It finds the
// bootstrapper-application (UX) container of a Burn bundle through the .wixburn section (see
// BurnSection.cs for the layout read), copies it out as a cabinet and hands it to Debian's
// cabextract, which also reads the LZX compression Burn cabinets use.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WixToolset.BundleExtractor;

namespace WixBundleExtractor
{
    /// <summary>
    /// How an extraction ended: the exit code of cabextract, 0 when it succeeded.
    /// </summary>
    public class BundleExtractionResult
    {
        public BundleExtractionResult(int exitCode)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; }
        public bool Success => ExitCode == 0;
    }

    public static class BundleExtractor
    {
        /// <summary>
        /// Unpacks the UX container of the bundle into <paramref name="destinationFolder"/>,
        /// created if missing. Burn stores the bundle manifest in that cabinet as the file "0" and
        /// each UX payload under its SourcePath (u0, u1, ...); as unbinders do, "0" is renamed
        /// manifest.xml and each payload listed as &lt;UX&gt;&lt;Payload FilePath SourcePath&gt;
        /// in it is moved to its FilePath, so the folder holds manifest.xml,
        /// BootstrapperApplicationData.xml and the BA's own files. A cabinet that holds these
        /// names already is left as it is. The cabinet is copied to
        /// <paramref name="tempFolder"/>, created if missing, and deleted from it afterwards.
        /// A file that is not a bundle throws WixException 339.
        /// </summary>
        public static BundleExtractionResult ExtractBAContainer(string bundlePath, string destinationFolder, string tempFolder)
        {
            var section = BurnSection.Read(bundlePath);

            Directory.CreateDirectory(destinationFolder);
            Directory.CreateDirectory(tempFolder);
            string cabinet = Path.Combine(tempFolder, "ux.cab");
            try
            {
                using (var source = File.OpenRead(bundlePath))
                using (var target = File.Create(cabinet))
                {
                    source.Position = section.UXContainerOffset;
                    var buffer = new byte[81920];
                    for (long left = section.UXContainerSize; left > 0;)
                    {
                        int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                        if (read == 0) throw new EndOfStreamException();
                        target.Write(buffer, 0, read);
                        left -= read;
                    }
                }

                int exitCode = RunCabextract(cabinet, destinationFolder);
                if (exitCode == 0)
                    NamePayloads(destinationFolder);
                return new BundleExtractionResult(exitCode);
            }
            finally
            {
                File.Delete(cabinet);
            }
        }

        private static void NamePayloads(string folder)
        {
            string manifest = Path.Combine(folder, "manifest.xml");
            string stored = Path.Combine(folder, "0");
            if (File.Exists(stored) && !File.Exists(manifest))
                File.Move(stored, manifest);
            if (!File.Exists(manifest))
                return;

            var payloads = XDocument.Load(manifest).Descendants()
                .Where(e => e.Name.LocalName == "Payload" && e.Parent?.Name.LocalName == "UX");
            foreach (var payload in payloads)
            {
                string from = (string)payload.Attribute("SourcePath"), to = (string)payload.Attribute("FilePath");
                if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
                    continue;
                from = Path.GetFullPath(Path.Combine(folder, from.Replace('\\', Path.DirectorySeparatorChar)));
                to = Path.GetFullPath(Path.Combine(folder, to.Replace('\\', Path.DirectorySeparatorChar)));
                if (from == to || !File.Exists(from))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Delete(to);
                File.Move(from, to);
            }
        }

        private static int RunCabextract(string cabinet, string folder)
        {
            var start = new ProcessStartInfo("cabextract", $"-q -d {Quote(folder)} {Quote(cabinet)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Process process;
            try
            {
                process = Process.Start(start);
            }
            catch (Win32Exception ex)
            {
                throw new InvalidOperationException("cabextract was not found; install the Debian package cabextract.", ex);
            }
            using (process)
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                error.Wait();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Quotes one argument for Mono on Linux, which splits the command line by POSIX shell
        /// rules: inside single quotes every character is literal.
        /// </summary>
        private static string Quote(string arg) => "'" + arg.Replace("'", "'\\''") + "'";
    }

    public static class WixBundleExtractorUtils
    {
        /// <summary>
        /// Whether a payload with this download URL is fetched by the bundle at install time:
        /// true for any non-blank URL.
        /// </summary>
        public static bool IsBBPackage(string url) => !string.IsNullOrWhiteSpace(url);
    }
}
