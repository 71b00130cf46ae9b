/*
 * Reads a WiX bundle executable through a BundleUnbinder and exposes the bundle's identity, hash
 * and attributes, then builds payload descriptions for the packages it chains. The constructor
 * must run first. It extracts the bundle and fills the application data, layout, manifest and
 * package key mapping that GetPayloads and the prerequisite check later read. GetPayloads walks
 * the application data's payload list and keeps only external on-demand payloads found beside the
 * bundle file. It turns each one into an MSI, MSP, bundle, EXE or CAB description chosen by file
 * extension. Failures are logged and mark the run failed through Environment.ExitCode instead of
 * propagating, and Dispose releases the unbinder held since construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using WixBundleExtractor;
using Bentley.InstallFramework.Common;
using System.Xml.Serialization;
using ExtractPayloadInfo.BundleData;
using WixToolset.Data;
using WixToolset.Dtf.WindowsInstaller;
using Logos.Utility;
using WixInstallBA;
using Util = Bentley.InstallFramework.Common.Util;

namespace ExtractPayloadInfo
{
    class BundleMain : IPayloadInfo, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Filled once in the constructor, in a fixed order (architecture, language, version,
        /// product name, product id), and only read afterwards through Attributes.
        /// </summary>
        private readonly List<Attribute> _attributes = new List<Attribute>();
        /// <summary>
        /// Kept alive for the whole object lifetime and released in Dispose; stays null if the
        /// constructor throws before creating it.
        /// </summary>
        private readonly BundleUnbinder _bundleUnbinder;

        #endregion

        #region Properties

        public LayoutSettings LayoutSettings { get; }

        public BootstrapperApplicationData ApplicationData { get; }

        public BundleManifest Manifest { get; }

        public BundleTag BundleTag { get; }
        public Dictionary<string, Guid> PackageKeyMapping { get; }

        public Guid ID => Manifest.ProviderKey;
        /// <summary>
        /// Recomputed from the file on every access, so each read hashes the whole bundle again.
        /// </summary>
        public string SHA256 => Util.GetSha256Hash(FilePath);

        public string FileName => Path.GetFileName(FilePath);

        public string FilePath { get; }

        public ContainerType ContainerType => ContainerType.WixBundle;
        public PayloadType PayloadType => PayloadType.Bootstrapper;

        public IEnumerable<Attribute> Attributes => _attributes;

        #endregion

        #region Constructor(s)

        public BundleMain(string bundleFilePath)
        {
            FilePath = bundleFilePath;

            try
            {
                _bundleUnbinder = new BundleUnbinder(bundleFilePath);
                // Extraction runs before the getters below, which read from this unbinder.
                _bundleUnbinder.Extract();
                ApplicationData = _bundleUnbinder.GetAppData();
                LayoutSettings = _bundleUnbinder.GetLayout();
                Manifest = _bundleUnbinder.GetManifest();
                PackageKeyMapping = _bundleUnbinder.GetPackageKeyMapping();

                // Loaded manifest
                BundleTag = Manifest.Tag;

                // A zero product id is reported and marks the run failed, but construction
                // continues, so the attribute list below still records the id as "0".
                if (BundleTag.ProductId == 0)
                {
                    ConsoleLogger.Logger.Write(LogLevel.Error, $"Product Id for bundle '{Path.GetFileName(bundleFilePath)}' is 0. Add tag 'PID=ProductID' to the 'Bundle' element in the bundle build.");
                    Environment.ExitCode = -1;
                }

                // IsWin64 true gives "X64"; anything else, including an ARM bundle, is reported as
                // "X86".
                _attributes.Add(new Attribute { Name = Util.ArchitectureName, Value = BundleTag.IsWin64 ? "X64" : "X86" });
                _attributes.Add(new Attribute { Name = Util.LanguageName, Value = BundleTag.Language.ToString() });
                _attributes.Add(new Attribute { Name = Util.VersionName, Value = Manifest.Version.ToString() });
                _attributes.Add(new Attribute { Name = Util.ProductName, Value = Manifest.ProductName });
                _attributes.Add(new Attribute { Name = Util.ProductIdName, Value = BundleTag.ProductId.ToString() });

                ConsoleLogger.Logger.Write($"Main bundle Provider Key is {Manifest.ProviderKey}");

                _attributes.ForEach(attribute =>
                {
                    ConsoleLogger.Logger.Write($"Payload '{FileName}' found attribute {attribute}");
                });
            }
            catch (Exception ex)
            {
                // Any failure from unbinding or reading the manifest lands here, so properties not
                // yet assigned keep their defaults and the attribute list may hold only some
                // entries.
                ConsoleLogger.Logger.Write($"Main bundle '{bundleFilePath}' info failed to load", ex);
                Environment.ExitCode = -1;
            }
        }
        #endregion

        #region Public Method(s)
        /// <summary>
        /// Requires ApplicationData loaded by the constructor. Returns only payloads that are
        /// external on demand, are not downloaded at install time and have a known extension;
        /// unknown extensions are left out and set the exit code to -1 while the loop continues.
        /// </summary>
        public List<IPayloadInfo> GetPayloads()
        {
            var payloads = new List<IPayloadInfo>();

            foreach (var payloadProperties in ApplicationData.WixPayloadProperties)
            {
                ConsoleLogger.Logger.Write($"Found payload '{payloadProperties.Name}'");

                // Only ExternalOndemand passes; payloads inside a container (Compressed) and
                // prerequisite packages (ExternalPrereq) are skipped here.
                var payloadType = GetPayloadType(payloadProperties);
                if (payloadType != PayloadType.ExternalOndemand)
                {
                    ConsoleLogger.Logger.Write($"Skipping not on demand payload '{payloadProperties.Name}' of type '{payloadType}'");
                    continue;
                }

                // Payload names resolve against the bundle's folder, e.g. bundle
                // "C:\out\setup.exe" and payload "pkg\a.msi" give "C:\out\pkg\a.msi".
                var payloadFilePath = Path.Combine(GetPayloadDirectory(), payloadProperties.Name);

                ConsoleLogger.Logger.Write($"Found external payload full file path: '{payloadFilePath}'");

                // Checked before the extension so a payload that is downloaded at install time is
                // skipped before any file is opened.
                if (WixBundleExtractorUtils.IsBBPackage(payloadProperties.DownloadUrl) )
                {
                    ConsoleLogger.Logger.Write($"Payload '{payloadProperties.Name}' is set to download at install time");
                    continue;
                }
                // Extension tests ignore case, so "Setup.MSI" takes the MSI branch; each branch
                // ends with continue, so a name matches at most one type.
                if (payloadProperties.Name.EndsWith(".msi", StringComparison.InvariantCultureIgnoreCase))
                {
                    ConsoleLogger.Logger.Write($"External payload '{payloadProperties.Name}' detected as MSI type");
                    payloads.Add(new MsiPayloadInfo(payloadFilePath, payloadType, payloadProperties.Name));
                    continue;
                }

                if (payloadProperties.Name.EndsWith(".msp", StringComparison.InvariantCultureIgnoreCase))
                {
                    ConsoleLogger.Logger.Write($"External payload '{payloadProperties.Name}' detected as MSP type");
                    payloads.Add(new MspPayloadInfo(payloadFilePath, payloadType, payloadProperties.Name));
                    continue;
                }

                if (payloadProperties.Name.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    ConsoleLogger.Logger.Write($"External payload '{payloadProperties.Name}' detected as EXE type");

                    // Each EXE is first read as a bundle. BundlePayloadInfo leaves ID empty when
                    // extraction returns false, or when the provider-key strategy finds no key,
                    // and that empty ID routes the file to ExePayloadInfo. An exception while
                    // reading it ends the process through Environment.Exit.
                    var exePayload = new BundlePayloadInfo(payloadFilePath, payloadType, payloadProperties.Name);
                    if (exePayload.ID == Guid.Empty)
                    {
                        // These EXE payloads happen to be regular native exes (not an MSI chainer)
                        ConsoleLogger.Logger.Write($"Payload '{payloadProperties.Name}' is not a WiX bundle");
                        payloads.Add(new ExePayloadInfo(payloadFilePath, payloadType, payloadProperties.Name));
                    }
                    else
                    {
                        ConsoleLogger.Logger.Write($"External payload '{payloadProperties.Name}' detected as WiX bundle EXE type");
                        payloads.Add(exePayload);
                    }
                    continue;
                }

                if (payloadProperties.Name.EndsWith(".cab", StringComparison.InvariantCultureIgnoreCase))
                {
                    ConsoleLogger.Logger.Write($"External payload '{payloadProperties.Name}' detected as CAB type");
                    payloads.Add(new CabPayloadInfo(payloadFilePath, payloadType, payloadProperties.Name));
                    continue;
                }

                // Reached only when no extension matched; the payload is not added, and the run is
                // marked failed.
                ConsoleLogger.Logger.Write(LogLevel.Error, $"Unknown file format for external payload '{payloadFilePath}'");
                Environment.ExitCode = -1;
            }

            return payloads;
        }

        /// <summary>
        /// Payload directory.
        /// </summary>
        public string GetPayloadDirectory()
        {
            // Folder of the bundle file; all external payload paths are built from it.
            return Path.GetDirectoryName(FilePath);
        }

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Container membership wins first: any payload with a non-empty Container is Compressed,
        /// whatever its package. Otherwise the layout decides between prerequisite and on-demand.
        /// </summary>
        private PayloadType GetPayloadType(BootstrapperApplicationDataWixPayloadProperties payloadProperties)
        {
            if (!string.IsNullOrEmpty(payloadProperties.Container))
            {
                return PayloadType.Compressed;
            }

            if (!IsPrerequisitePackage(payloadProperties.Package))
            {
                return PayloadType.ExternalOndemand;
            }

            return PayloadType.ExternalPrereq;
        }

        /// <summary>
        /// True when some layout feature has the same Id as the package (case-insensitive, current
        /// culture) and a non-empty ReferenceId. For example, feature Id "VCRedist" with
        /// ReferenceId set matches package "vcredist". Without layout settings, no package counts
        /// as a prerequisite.
        /// </summary>
        bool IsPrerequisitePackage(string packageId)
        {
            if (LayoutSettings == null)
            {
                return false;
            }

            return LayoutSettings.Features.Any(feature =>
                string.Equals(feature.Id, packageId, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(feature.ReferenceId)
            );
        }

        #endregion

        public void Dispose()
        {
            // Null-conditional because the constructor catches failures that can leave the
            // unbinder unassigned.
            _bundleUnbinder?.Dispose();
        }
    }
}
