/*
 * Describes a chained payload that is itself a WiX bundle, opening it with a BundleUnbinder to
 * read its manifest for an ID and attributes. Two environment variables choose how the ID is made.
 * A global strategy name or a per-file list selects a GUID from GuidUtility.Create over the file
 * path; otherwise the manifest provider key is used. When extraction fails, or the provider key is
 * empty, the constructor returns early, leaving ID as Guid.Empty and no attributes. BundleMain
 * relies on that empty ID to treat the file as a plain EXE. An exception ends the whole process
 * with Environment.Exit(-1).
 */
using System;
using System.IO;
using System.Collections.Generic;
using Bentley.InstallFramework.Common;
using WixToolset.Dtf.WindowsInstaller;
using System.Runtime.Serialization.Json;
using WixBundleExtractor;
using System.Xml.Serialization;
using ExtractPayloadInfo.BundleData;
using WixToolset.Data;
using Logos.Utility;
using System.Linq;

namespace ExtractPayloadInfo
{
    class BundlePayloadInfo : IPayloadInfo
    {
        /// <summary>
        /// Global strategy switch; accepted values are "providerKey" and "contentHashGuid" in any
        /// letter case.
        /// </summary>
        private const string PayloadIdStrategyVariableName = "BB_PAYLOAD_ID_STRATEGY";

        /// <summary>
        /// Semicolon-separated list of payload file names that use the content GUID strategy even
        /// when the global setting does not.
        /// </summary>
        private const string PayloadIdContentGuidStrategyFilesVariableName = "PAYLOAD_ID_CONTENT_GUID_STRATEGY_FILES";

        #region Member Variables
        private readonly List<Attribute> _attributes = new List<Attribute>();
        #endregion

        #region Properties
        /// <summary>
        /// Stays Guid.Empty after either early return in the constructor.
        /// </summary>
        public Guid ID { get; }

        public string SHA256 => Util.GetSha256Hash(FilePath);

        public string FileName { get; }
        public string FilePath { get; }

        public ContainerType ContainerType => ContainerType.WixBundle;

        public PayloadType PayloadType { get; }

        public IEnumerable<Attribute> Attributes => _attributes;
        #endregion

        #region Constructor(s)

        public BundlePayloadInfo(string bundleFilePath, PayloadType payloadType, string fileName = default)
        {
            FilePath = bundleFilePath;
            PayloadType = payloadType;
            // An explicit name wins over the path, so the payload's bundle-relative name is what
            // the per-file list is matched against; a blank name falls back, e.g.
            // "C:\out\tool.exe" gives "tool.exe".
            FileName = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(FilePath) : fileName;

            try
            {

                using (var bundleUnbinder = new BundleUnbinder(bundleFilePath))
                {
                    // The using block disposes the unbinder on this early return as well.
                    if (!bundleUnbinder.Extract())
                    {
                        return;
                    }
                    var manifest = bundleUnbinder.GetManifest();

                    // Either setting is enough to select the content GUID; both are read from the
                    // environment on each construction.
                    if (GetPayloadIdStrategy() == PayloadIdStrategy.ContentHashGuid
                        || GetPayloadIdStrategyForFile(FileName) == PayloadIdStrategy.ContentHashGuid)
                    {
                        ID = GuidUtility.Create(FilePath);
                        ConsoleLogger.Logger.Write($"Payload '{FileName}' exporting payload ID '{ID}' using '{PayloadIdStrategy.ContentHashGuid}' strategy.");
                    }
                    else
                    {
                        ID = manifest.ProviderKey;
                        // Returning here skips the attributes, so an empty provider key yields a
                        // payload with no ID and no attributes.
                        if (ID == Guid.Empty)
                        {
                            ConsoleLogger.Logger.Write($"Payload '{FileName}' cannot use '{PayloadIdStrategy.ProviderKey}' strategy because manifest ProviderKey is missing.");
                            return;
                        }

                        ConsoleLogger.Logger.Write($"Payload '{FileName}' exporting payload ID '{ID}' using '{PayloadIdStrategy.ProviderKey}' strategy.");
                    }

                    _attributes.Add(new Attribute { Name = Util.ArchitectureName, Value = manifest.Tag.IsWin64 ? "X64" : "X86" });
                    _attributes.Add(new Attribute { Name = Util.LanguageName, Value = manifest.Tag.Language.ToString() });
                    _attributes.Add(new Attribute { Name = Util.VersionName, Value = manifest.Version.ToString() });
                    _attributes.Add(new Attribute { Name = Util.ProductName, Value = manifest.ProductName });
                    _attributes.ForEach(attribute =>
                    {
                        ConsoleLogger.Logger.Write($"Payload '{FileName}' found attribute {attribute}");
                    });
                }
            }
            catch (Exception ex)
            {
                ConsoleLogger.Logger.Write($"Bundle payload '{bundleFilePath}' info failed to load", ex);
                // Ends the process at once with code -1, unlike the MSI and MSP readers, which
                // only set ExitCode.
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Matches the whole file name, ignoring case, against each listed entry. For example,
        /// "a.exe;;B.EXE" splits to "a.exe" and "B.EXE", so FileName "b.exe" selects
        /// ContentHashGuid. Entries are not trimmed, so "a.exe; b.exe" never matches "b.exe".
        /// </summary>
        private static PayloadIdStrategy GetPayloadIdStrategyForFile(string fileName)
        {
            string payloadIdStrategyFilesRaw = Environment.GetEnvironmentVariable(PayloadIdContentGuidStrategyFilesVariableName);

            if (string.IsNullOrWhiteSpace(payloadIdStrategyFilesRaw))
            {
                return PayloadIdStrategy.ProviderKey;
            }

            var payloadIdStrategyFileNames = payloadIdStrategyFilesRaw.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Catches values made only of separators, e.g. ";;", which pass the blank check but
            // split to nothing.
            if (payloadIdStrategyFileNames.Length == 0)
            {
                return PayloadIdStrategy.ProviderKey;
            }

            bool shouldUseContentGuid = payloadIdStrategyFileNames.Any(f =>
                string.Equals(f, fileName, StringComparison.InvariantCultureIgnoreCase));

            return shouldUseContentGuid ? PayloadIdStrategy.ContentHashGuid : PayloadIdStrategy.ProviderKey;
        }

        /// <summary>
        /// An unset or blank value means ProviderKey. The value is compared without trimming, so "
        /// providerKey" is invalid: it logs a warning and falls back to ProviderKey.
        /// </summary>
        private static PayloadIdStrategy GetPayloadIdStrategy()
        {
            string payloadIdStrategyRaw = Environment.GetEnvironmentVariable(PayloadIdStrategyVariableName);

            if (string.IsNullOrWhiteSpace(payloadIdStrategyRaw))
            {
                return PayloadIdStrategy.ProviderKey;
            }

            if (string.Equals(payloadIdStrategyRaw, "providerKey", StringComparison.InvariantCultureIgnoreCase))
            {
                return PayloadIdStrategy.ProviderKey;
            }

            if (string.Equals(payloadIdStrategyRaw, "contentHashGuid", StringComparison.InvariantCultureIgnoreCase))
            {
                return PayloadIdStrategy.ContentHashGuid;
            }

            ConsoleLogger.Logger.Write(LogLevel.Warn, $"Invalid {PayloadIdStrategyVariableName} value '{payloadIdStrategyRaw}'. Falling back to '{PayloadIdStrategy.ProviderKey}'. Expected one of: providerKey, contentHashGuid.");
            return PayloadIdStrategy.ProviderKey;
        }

        #endregion

    }
}
