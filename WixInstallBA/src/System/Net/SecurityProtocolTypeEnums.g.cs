namespace System.Net
{
    /// <summary>
    /// Enums for `System.Net.SecurityProtocolType` which was introduced in .NET Framework 4.0. For .NET Framework under v4.0, use the extension methods instead of this enum.
    /// </summary>
    /// <remarks>
    /// This should not be constructed. On .NET 2.0 it's not possible to construct `System.Net.SecurityProtocolType` implicitely because it's an enum.
    /// </remarks>
    public static class SecurityProtocolTypeExtensions
    {
        /// <summary>
        /// Security Protocol Tls 1.2
        /// </summary>
        public const SecurityProtocolType Tls12 = (SecurityProtocolType)0xC00;

        /// <summary>
        /// Security Protocol Tls 1.1
        /// </summary>
        public const SecurityProtocolType Tls11 = (SecurityProtocolType)0x300;

        /// <summary>
        /// Specifies that the system should use .NET defaults.
        /// </summary>
        public const SecurityProtocolType SystemDefault = (SecurityProtocolType)0;
    }
}
