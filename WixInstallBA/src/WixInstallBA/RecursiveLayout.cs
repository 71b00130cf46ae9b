/*
 * Downloads each payload that a bundle's package map links to an id into the folder holding that
 * bundle, then repeats the process for any payload that itself reads as a bundle.
 * DownloadBundleDependencies reads the payload list and the package-id map, asks
 * ResolveExternalPayload for each URL, and fetches missing files through one shared WebClient. It
 * skips payloads that lack an id, resolve outside the folder or have no URL. GetBundleInfo decides
 * whether to recurse, and IsInsideFolder keeps every target path under the layout folder. Files
 * already on disk are not fetched again but are still checked for recursion.
 */
using Bentley.InstallFramework;
using Bentley.InstallFramework.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using WixToolset.BundleExtractor;

namespace WixInstallBA
{
    /// <summary>
    /// Helper functions to add recursively download payloads
    /// </summary>
    internal static class RecursiveLayout
    {
        /// <summary>
        /// Marker property that is used to disable recursive download
        /// </summary>
        public const string DisableRecursiveLayoutProperty = "DisableRecursiveLayout";

        /// <summary>
        /// Recursively download payload URLs and update manifest files
        /// </summary>
        /// <param name="bundleFilePath">Bundle file path</param>
        /// <param name="progressCallback">Status callback</param>
        public static void DownloadBundleDependencies(string bundleFilePath, Action<int, string> progressCallback = null)
        {
            // Payloads are placed next to the bundle file, in a folder that is created here if it
            // is absent.
            string bundleLayoutFolder = Path.GetDirectoryName(bundleFilePath);

            if (!Directory.Exists(bundleLayoutFolder))
                Directory.CreateDirectory(bundleLayoutFolder);

            using (ExtractPayloadInfo.BundleMain bundle = new ExtractPayloadInfo.BundleMain(bundleFilePath))
            {

                // The map goes from payload key to package id. A null map ends the call with only
                // a log entry.
                Dictionary<string, Guid> dictPackageIds = bundle.PackageKeyMapping;

                if (dictPackageIds == null)
                {
                    WixInstallBA.SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard,
                        $"Bundle '{bundle.FileName}' is not a Bentley bundle.");
                    return;
                }

                int index = 0, totalCount = bundle.ApplicationData.WixPayloadProperties.Length;
                foreach (var packageDependency in bundle.ApplicationData.WixPayloadProperties)
                {
                    WixInstallBA.SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard,
                        $"Processing bundle '{bundle.FileName}' dependency '{packageDependency.Name}' for recursive payload download.");

                    if (progressCallback != null)
                        progressCallback((int)(((double)index++ / totalCount) * 100), packageDependency.Name);

                    // A payload with no entry in the map has no id from which to resolve a URL.
                    if (!dictPackageIds.ContainsKey(packageDependency.Payload))
                    {
                        WixInstallBA.SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard,
                            $"Bundle '{bundle.FileName}' dependency '{packageDependency.Name}' doesn't have Id, it will not be downloaded separately.");
                        continue;
                    }

                    Guid packageId = dictPackageIds[packageDependency.Payload];

                    // The URL is resolved even for payloads already on disk, because this lookup
                    // runs before the existence check.
                    string payloadURL = ResolveExternalPayload.Instance.GetPayloadUrl(packageId);
                    string payloadPath = Path.Combine(bundleLayoutFolder, packageDependency.Name);

                    // A payload name that is rooted or climbs with .. could put payloadPath
                    // outside the layout folder, so such entries are skipped.
                    if (!IsInsideFolder(bundleLayoutFolder, payloadPath))
                    {
                        WixInstallBA.SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard,
                            $"Bundle '{bundle.FileName}' dependency '{packageDependency.Name}' resolves outside the layout folder, it will not be downloaded.");
                        continue;
                    }

                    if (!File.Exists(payloadPath))
                    {
                        // Without internet, or when the resolver has no link, there is no URL.
                        if (string.IsNullOrEmpty(payloadURL))
                        {
                            WixInstallBA.SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard,
                                $"Bundle '{bundle.FileName}' dependency '{packageDependency.Name}' has no download URL, it will not be downloaded.");
                            continue;
                        }

                        // DriveInfo takes only a drive, so a network share's free space is not checked.
                        string root = Path.GetPathRoot(payloadPath);
                        if (!string.IsNullOrEmpty(root) && !root.StartsWith(@"\\") && packageDependency.Size > new DriveInfo(root).AvailableFreeSpace)
                        {
                            // 0x80070070 is the HRESULT form of the Windows disk-full error.
                            // Nothing here catches the exception, so it also stops any parent
                            // bundle's loop.
                            throw new IOException($"Insufficient disk space for recursive payload '{packageDependency.Name}'.", unchecked((int)0x80070070));
                        }

                        // Ensure that path is created
                        if (!Directory.Exists(Path.GetDirectoryName(payloadPath)))
                            Directory.CreateDirectory(Path.GetDirectoryName(payloadPath));

                        // DownloadFile blocks until the file is written and throws on failure,
                        // which ends the whole recursive download.
                        s_webClient.DownloadFile(payloadURL, payloadPath);
                    }

                    //recurse down, download dependencies
                    if (GetBundleInfo(payloadPath) != null)
                    {
                        // A nested bundle lays out into its own directory, which is this folder or
                        // a subfolder of it, and gets no progress callback.
                        DownloadBundleDependencies(payloadPath);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a non-.exe path, for a file that cannot be read as a bootstrapper, or
        /// for a bundle whose ID is empty.
        /// </summary>
        public static ExtractPayloadInfo.BundlePayloadInfo GetBundleInfo(string bundleFilePath)
        {
            if (!bundleFilePath.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                return null;
            try
            {
                var bundle = new ExtractPayloadInfo.BundlePayloadInfo(bundleFilePath, PayloadType.Bootstrapper);
                return bundle.ID == Guid.Empty ? null : bundle;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling such as C:\Layout2 from matching the base
            // C:\Layout. Case is ignored, as it is in Windows paths.
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A single client serves every download, nested bundles included.
        /// </summary>
        private static readonly WebClient s_webClient = new WebClient();
    }
}
