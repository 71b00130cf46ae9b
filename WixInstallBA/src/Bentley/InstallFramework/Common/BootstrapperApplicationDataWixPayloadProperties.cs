using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Bentley.InstallFramework.Common
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://wixtoolset.org/schemas/v4/BootstrapperExtensionData")]
    public class BootstrapperApplicationDataWixPayloadProperties
    {
        private string payloadField;

        private string packageField;

        private string containerField;

        private string nameField;

        private long sizeField;

        private string layoutOnlyField;

        private string downloadUrlField;

        [XmlAttribute]
        public string Payload
        {
            get
            {
                return this.payloadField;
            }
            set
            {
                this.payloadField = value;
            }
        }

        [XmlAttribute]
        public string Package
        {
            get
            {
                return this.packageField;
            }
            set
            {
                this.packageField = value;
            }
        }

        [XmlAttribute]
        public string Container
        {
            get
            {
                return this.containerField;
            }
            set
            {
                this.containerField = value;
            }
        }

        [XmlAttribute]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlAttribute]
        public long Size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }

        [XmlAttribute]
        public string LayoutOnly
        {
            get
            {
                return this.layoutOnlyField;
            }
            set
            {
                this.layoutOnlyField = value;
            }
        }

        [XmlAttribute]
        public string DownloadUrl
        {
            get
            {
                return this.downloadUrlField;
            }
            set
            {
                this.downloadUrlField = value;
            }
        }
    }
}
