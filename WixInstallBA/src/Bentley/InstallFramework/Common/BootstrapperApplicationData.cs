using System;
using System.Xml.Serialization;

namespace Bentley.InstallFramework.Common
{
    /// <summary>
    /// The root of BootstrapperApplicationData.xml, which the engine writes beside the
    /// application: the bundle's packages and payloads.
    /// </summary>
    [Serializable]
    [XmlRoot("BootstrapperApplicationData", Namespace = "http://wixtoolset.org/schemas/v4/BootstrapperApplicationData")]
    public class BootstrapperApplicationData
    {
        [XmlElement("WixPackageProperties")]
        public BootstrapperApplicationDataWixPackageProperties[] WixPackageProperties { get; set; }

        [XmlElement("WixPayloadProperties")]
        public BootstrapperApplicationDataWixPayloadProperties[] WixPayloadProperties { get; set; }
    }
}
