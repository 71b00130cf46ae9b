/*
 * Data-contract record of one product: its bootstrapper and upgrade identifiers, name, version,
 * architecture, language and payloads. The private setters leave deserialization as the way to
 * fill it.
 */
using System;
using System.Runtime.Serialization;

namespace Bentley.InstallFramework.Common
{
    [DataContract]
    internal class ProductInfo
    {
        [DataMember]
        public Guid BootStrapperId { get; private set; }

        [DataMember]
        public Guid UpgradeCode { get; private set; }

        [DataMember]
        public string ProductName { get; private set; }

        [DataMember]
        public Version ProductVersion { get; private set; }

        [DataMember]
        public string Architecture { get; private set; }

        [DataMember]
        public uint Language { get; private set; }

        [DataMember]
        public Payloads Payloads { get; private set; }

        [DataMember]
        public BootStrapperType BootStrapperType { get; private set; }
    }
}
