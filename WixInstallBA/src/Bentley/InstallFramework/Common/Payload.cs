/*
 * Data contracts describing a bundle's payloads: a Payloads object groups the child payloads under
 * a bootstrapper id, and each Payload carries its file identity, hash, container and payload kinds
 * plus free-form name/value Attribute entries. The private setters mean values are filled by
 * data-contract deserialization rather than by other code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Bentley.InstallFramework.Common
{
    [DataContract]
    internal class Attribute
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }

        public override string ToString()
        {
            // Gives a readable form such as "Name=Arch, Value=x64" for logs and debugging.
            return "Name=" + Name + ", Value=" + Value;
        }
    }

    [DataContract]
    internal class Payloads
    {
        [DataMember]
        public System.Guid BootStrapperId { get; private set; }

        /// <summary>
        /// chained msi or packages which has single file
        /// </summary>
        [DataMember]
        public List<Payload> ChildPayloads { get; private set; }
    }

    [DataContract]
    internal class Payload
    {
        [DataMember]
        public System.Guid ID { get; private set; }

        [DataMember]
        public string FileName { get; private set; }

        /// <summary>
        /// Relative path inside the installation package.
        /// </summary>
        [DataMember]
        public string FilePath { get; private set; }

        [DataMember]
        public string SHA256 { get; private set; }

        [DataMember]
        public ContainerType ContainerType { get; private set; }

        [DataMember]
        public PayloadType PayloadType { get; private set; }

        /// <summary>
        /// Extra name/value metadata that has no dedicated member on Payload.
        /// </summary>
        [DataMember]
        public List<Attribute> Attributes { get; private set; }
    }
}
