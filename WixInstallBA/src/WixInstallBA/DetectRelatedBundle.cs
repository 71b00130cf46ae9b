/*
 * Holds one related bundle found during detection. Its product code, relation type, bundle tag and
 * version are set once by the constructor and can only be read from outside.
 */
using System;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    public class DetectRelatedBundle
    {

        public DetectRelatedBundle(string productCode, RelationType relationType, string bundleTag, Version version)
        {
            ProductCode = productCode;
            RelationType = relationType;
            BundleTag = bundleTag;
            Version = version;
        }

        public string BundleTag { get; private set; }

        public RelationType RelationType { get; private set; }

        public string ProductCode { get; private set; }

        public Version Version { get; private set; }
    }
}
