namespace System.Security.Authentication
{
    /// <summary>
    /// Enums for `System.Security.Authentication.SslProtocols` which was introduced in .NET Framework 4.7. For .NET Framework under v4.7, use the extension methods instead of this enum.
    /// </summary>
    /// <remarks>
    /// This should not be constructed. On .NET 2.0 it's not possible to construct `System.Security.Authentication.SslProtocols` implicitely because it's an enum.
    /// </remarks>
    public static class SslProtocolsExtensions
    {
        /// <summary>
        /// Specifies the TLS 1.2 security protocol.  The TLS 1.2 protocol is defined in IETF RFC 5246.
        /// </summary>
        public const SslProtocols Tls12 = (SslProtocols)0xC00;

        /// <summary>
        /// Specifies the TLS 1.1 security protocol. The TLS 1.1 protocol is defined in IETF RFC 4346.
        /// </summary>
        public const SslProtocols Tls11 = (SslProtocols)0x300;
    }
}
