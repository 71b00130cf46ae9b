/*
 * Unpacks a WiX bundle's bootstrapper container into a per-instance temporary folder and reads the
 * files found in its UX subfolder: the manifest, the application data XML, an optional layout file
 * and a name-to-Guid mapping file. Extract must run and succeed before any getter, since every
 * path is built under the UX folder it fills. The manifest is parsed once and cached; the other
 * getters re-read their file on each call. Dispose removes both temporary folders, so an instance
 * belongs in a using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Bentley.InstallFramework.Common;
using WixBundleExtractor;
using WixInstallBA;

namespace ExtractPayloadInfo
{
    class BundleUnbinder : IDisposable
    {
        /// <summary>
        /// Code for a file without a container; it is checked both as the returned exit code and as
        /// the id of a thrown WixException.
        /// </summary>
        private const int ErrorFileHasNoContainer = 339;

        private readonly string _bundleFilePath;
        private readonly string _outFolder;
        private readonly string _outTempFolder;

        private BundleManifest _manifest;

        public BundleUnbinder(string bundleFilePath)
        {
            _bundleFilePath = bundleFilePath;
            // A fresh Guid per instance keeps separate unbinders from writing into the same
            // folders, which Dispose later deletes recursively.
            _outFolder = Path.Combine(Path.GetTempPath(), "BE", Guid.NewGuid().ToString());
            _outTempFolder = Path.Combine(Path.GetTempPath(), "BA", Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Calls BundleExtractor to extract the bundle Attached Container
        /// </summary>
        /// <returns>true if successful, false if failed</returns>
        public bool Extract()
        {
            try
            {
                ConsoleLogger.Logger.Write($"Extracting bundle file '{Path.GetFileName(_bundleFilePath)}'");
                // Extraction targets the UX subfolder because every Get*FilePath method builds its
                // path under it.
                var extractionResponse = BundleExtractor.ExtractBAContainer(_bundleFilePath,
                    Path.Combine(_outFolder, "UX"), Path.Combine(_outTempFolder, "UX"));
                if (extractionResponse.ExitCode == 0)
                {
                    ConsoleLogger.Logger.Write($"Extracted bundle into directory '{_outFolder}'");
                }
                else if (extractionResponse.ExitCode == ErrorFileHasNoContainer)
                {
                    ConsoleLogger.Logger.Write($"File '{Path.GetFileName(_bundleFilePath)}' does not represent a WiX bundle");
                }

                // Non-zero exit codes other than ErrorFileHasNoContainer are not logged here; the
                // caller only sees the Success flag.
                return extractionResponse.Success;
            }
            catch (WixToolset.Data.WixException we)
            {
                // A file without a container is reported as not being a bundle and returns false
                // rather than logging a full stack trace.
                if (we.Error.Id == ErrorFileHasNoContainer)
                {
                    ConsoleLogger.Logger.Write($"File '{Path.GetFileName(_bundleFilePath)}' does not represent a WiX bundle");
                    return false;
                }

                ConsoleLogger.Logger.Write($"Bundle unbind failed for file '{_bundleFilePath}' with WiX exception", we);
                return false;
            }
            catch (Exception e)
            {
                ConsoleLogger.Logger.Write($"Bundle unbind failed for file '{_bundleFilePath}' with general exception", e);
                return false;
            }

        }

        /// <summary>
        /// Paths are joined with a literal backslash, so they assume Windows path separators.
        /// </summary>
        public string GetManifestFilePath() => $@"{_outFolder}\UX\manifest.xml";

        /// <summary>
        /// Returns the file path for the App Data(Wix specific data) file after unbinding/extracting the bundle.
        /// </summary>
        public string GetAppDataFilePath() => $@"{_outFolder}\UX\BootstrapperApplicationData.xml";

        /// <summary>
        /// Returns the file path for the Layout file after unbinding/extracting the bundle.
        /// </summary>
        public string GetLayoutFilePath()
        {
            var layoutPath = $@"{_outFolder}\UX\Setup.lyt";
            // The layout file is optional; null tells GetLayout that no layout exists.
            return File.Exists(layoutPath) ? layoutPath : null;
        }

        public string GetPackageKeyMappingFilePath() => $@"{_outFolder}\UX\extRes.bin";

        public BundleManifest GetManifest()
        {
            // The manifest is parsed on first use and reused on later calls.
            return _manifest ?? (_manifest = new BundleManifest(GetManifestFilePath()));
        }

        public BootstrapperApplicationData GetAppData()
        {
            var filePath = GetAppDataFilePath();

            ConsoleLogger.Logger.Write($"Serializing AppData file '{filePath}'");

            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                using (var reader = XmlReader.Create(fs))
                {
                    //Wix uses Namespaces for the serialized xml file, so we want to keep the property names to match Wix but we pass the namespace
                    reader.MoveToContent();
                    // MoveToContent positions the reader on the root element, so this is the
                    // root's namespace; giving the root override that namespace lets the file
                    // deserialize whatever namespace it declares.
                    var namespaceUri = reader.NamespaceURI;
                    var xOver = new XmlAttributeOverrides();
                    var xRoot = new XmlAttributes { XmlRoot = new XmlRootAttribute("BootstrapperApplicationData") { Namespace = namespaceUri } };
                    xOver.Add(typeof(BootstrapperApplicationData), xRoot);

                    var ser = new XmlSerializer(typeof(BootstrapperApplicationData), xOver);
                    return (BootstrapperApplicationData)ser.Deserialize(reader);
                }
            }
        }

        public LayoutSettings GetLayout()
        {
            var filePath = GetLayoutFilePath();

            // No layout file means null is returned instead of throwing on a missing path.
            if (string.IsNullOrEmpty(filePath))
                return null;

            ConsoleLogger.Logger.Write($"Serializing Layout file '{filePath}'");

            var ser = new XmlSerializer(typeof(LayoutSettings));

            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                using (var reader = XmlReader.Create(fs))
                {
                    return (LayoutSettings)ser.Deserialize(reader);
                }
            }
        }

        public System.Collections.Generic.Dictionary<string, Guid> GetPackageKeyMapping()
        {
            var file = GetPackageKeyMappingFilePath();
            var dict = new System.Collections.Generic.Dictionary<string, Guid>();
            foreach (var line in File.ReadLines(file))
            {
                // Lines without '=' are skipped. For "PkgA = {guid}" the key is "PkgA"; a
                // malformed Guid makes Guid.Parse throw, and a repeated key makes Dictionary.Add
                // throw.
                if (!line.Contains('=')) continue;
                var bits = line.Trim().Split('=');
                var key = bits[0].Trim();
                var val = Guid.Parse(bits[1]);
                dict.Add(key, val);
            }
            return dict;
        }

        public void Dispose()
        {
            // The Exists checks let Dispose run even when Extract never created the folders.
            if (Directory.Exists(_outFolder))
            {
                Directory.Delete(_outFolder, true);
            }
            if (Directory.Exists(_outTempFolder))
            {
                Directory.Delete(_outTempFolder, true);
            }
        }
    }
}
