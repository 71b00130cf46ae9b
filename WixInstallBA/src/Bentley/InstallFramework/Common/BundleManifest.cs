using System;
using System.Xml;

namespace Bentley.InstallFramework.Common
{
    /// <summary>
    /// A Bundle Manifest is an XML file containing information required to describe and install a bundle.
    /// </summary>
    internal class BundleManifest
    {
        /// <summary>
        /// The unique identifier that can be used to detect that a bundle is already installed.
        /// </summary>
        public Guid ProviderKey { get; }

        /// <summary>
        /// Contains information about the Product/Bundle
        /// </summary>
        public BundleTag Tag { get; }

        public Version Version { get; }

        public string ProductName { get; }

        public BundleManifest(string bundleManifestFilePath)
        {
            // Loads the whole file into memory; a missing or malformed manifest throws here rather
            // than returning an empty instance.
            XmlDocument doc = new XmlDocument();
            ConsoleLogger.Logger.Write($"Loading manifest file '{bundleManifestFilePath}'");
            doc.Load(bundleManifestFilePath);
            // Without a Registration element every property keeps its default: empty ProviderKey,
            // null Tag, Version and ProductName.
            if (doc.GetElementsByTagName("Registration")[0] is not XmlElement manifestCoreNode)
                return;

            // An unparsable ProviderKey leaves Guid.Empty instead of throwing.
            if (Guid.TryParse(manifestCoreNode.GetAttribute("ProviderKey"), out var providerKey))
                ProviderKey = providerKey;

            Tag = new BundleTag(manifestCoreNode.GetAttribute("Tag"));

            if (manifestCoreNode.GetElementsByTagName("Arp")[0] is not XmlElement manifestArpNode)
                return;

            ProductName = manifestArpNode.GetAttribute("DisplayName");
            // Throws if DisplayVersion is missing or not a dotted version, because Version's
            // constructor is used rather than TryParse.
            Version = new Version(manifestArpNode.GetAttribute("DisplayVersion"));
        }
    }
}
