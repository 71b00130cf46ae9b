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
    public class BootstrapperApplicationDataWixPackageProperties
    {
        private string packageField;

        private string vitalField;

        private string displayNameField;

        private string descriptionField;

        private long downloadSizeField;

        private long packageSizeField;

        private long installedSizeField;

        private string packageTypeField;

        private string permanentField;

        private string logPathVariableField;

        private string rollbackLogPathVariableField;

        private string compressedField;

        private string displayInternalUIField;

        private string upgradeCodeField;

        private string productCodeField;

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
        public string Vital
        {
            get
            {
                return this.vitalField;
            }
            set
            {
                this.vitalField = value;
            }
        }

        [XmlAttribute]
        public string DisplayName
        {
            get
            {
                return this.displayNameField;
            }
            set
            {
                this.displayNameField = value;
            }
        }

        [XmlAttribute]
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        [XmlAttribute]
        public long DownloadSize
        {
            get
            {
                return this.downloadSizeField;
            }
            set
            {
                this.downloadSizeField = value;
            }
        }

        [XmlAttribute]
        public long PackageSize
        {
            get
            {
                return this.packageSizeField;
            }
            set
            {
                this.packageSizeField = value;
            }
        }

        [XmlAttribute]
        public long InstalledSize
        {
            get
            {
                return this.installedSizeField;
            }
            set
            {
                this.installedSizeField = value;
            }
        }

        [XmlAttribute]
        public string PackageType
        {
            get
            {
                return this.packageTypeField;
            }
            set
            {
                this.packageTypeField = value;
            }
        }

        [XmlAttribute]
        public string Permanent
        {
            get
            {
                return this.permanentField;
            }
            set
            {
                this.permanentField = value;
            }
        }

        [XmlAttribute]
        public string LogPathVariable
        {
            get
            {
                return this.logPathVariableField;
            }
            set
            {
                this.logPathVariableField = value;
            }
        }

        [XmlAttribute]
        public string RollbackLogPathVariable
        {
            get
            {
                return this.rollbackLogPathVariableField;
            }
            set
            {
                this.rollbackLogPathVariableField = value;
            }
        }

        [XmlAttribute]
        public string Compressed
        {
            get
            {
                return this.compressedField;
            }
            set
            {
                this.compressedField = value;
            }
        }

        [XmlAttribute]
        public string DisplayInternalUI
        {
            get
            {
                return this.displayInternalUIField;
            }
            set
            {
                this.displayInternalUIField = value;
            }
        }

        [XmlAttribute]
        public string ProductCode
        {
            get
            {
                return this.productCodeField;
            }
            set
            {
                this.productCodeField = value;
            }
        }

        [XmlAttribute]
        public string UpgradeCode
        {
            get
            {
                return this.upgradeCodeField;
            }
            set
            {
                this.upgradeCodeField = value;
            }
        }
    }
}
