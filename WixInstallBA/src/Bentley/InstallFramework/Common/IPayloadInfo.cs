/*
 * Declares the enums and the read-only payload description used by the install framework. Each
 * payload exposes an ID, a SHA256 string, a file name and path, container and payload kinds, and
 * attributes.
 */
namespace Bentley.InstallFramework.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Collections.Generic;
    using System.Security.Authentication;

    internal enum BootStrapperType
    {
        Product,
        LanguagePack,
        Addon
    }

    public enum LogLevel
    {
        Info,
        Warn,
        Error
    }

    internal interface IPayloadInfo
    {
        Guid ID { get; }

        string SHA256 { get; }

        string FileName { get; }

        string FilePath { get; }

        ContainerType ContainerType { get; }

        PayloadType PayloadType { get; }

        IEnumerable<Attribute> Attributes { get; }
    }

    /// <summary>
    /// Under DataContract serialization, each member is written and read as its EnumMember string
    /// (for example WIX_BUNDLE for WixBundle), not as its C# name, so changing a Value breaks
    /// existing data.
    /// </summary>
    [DataContract]
    internal enum ContainerType
    {
        [EnumMember(Value = "MSI")] Msi,
        [EnumMember(Value = "WIX_BUNDLE")] WixBundle,
        [EnumMember(Value = "EXE")] Exe,
        [EnumMember(Value = "MSP")] Msp,
        [EnumMember(Value = "CAB")] Cab
    }

    [DataContract]
    internal enum PayloadType
    {
        [EnumMember(Value = "COMPRESSED")] Compressed,
        [EnumMember(Value = "EXTERNAL_PREREQ")] ExternalPrereq,
        [EnumMember(Value = "EXTERNAL_ONDEMAND")] ExternalOndemand,
        [EnumMember(Value = "BOOTSTRAPPER")] Bootstrapper
    }
}
