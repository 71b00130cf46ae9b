using System.Net;

namespace WixInstallBA
{
    /// <summary>
    /// Keeps the proxy credentials the user gave for this run, in memory only.
    /// </summary>
    public static class ProxyCredentialsStore
    {
        private static NetworkCredential s_credentials;

        /// <summary>
        /// The credentials given so far, or null.
        /// </summary>
        public static NetworkCredential LoadCredentials() => s_credentials;

        public static void SaveCredentials(NetworkCredential credentials) => s_credentials = credentials;
    }
}
