/*
 * Holds lower-case key-name constants and computes a file identifier. GetSha256Hash hashes the
 * file's bytes with SHA-256 and adds a four-digit counter, read from an environment variable named
 * after the file, giving "hash.counter".
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Bentley.InstallFramework.Common
{
    internal class Util
    {
        public const string ArchitectureName = "architecture";
        public const string LanguageName = "language";
        public const string LanguageNameWithPostfix = "languagename";
        public const string VersionName = "version";
        public const string ProductName = "productname";
        public const string ProductIdName = "productid";
        public const string UpgradeCodeName = "upgradecode";
        /// <summary>
        /// Reads SHA256_COLLISION_COUNTER_&lt;FILENAME&gt; with the file name upper-cased; unset
        /// gives "0000", and 7 gives "0007".
        /// </summary>
        private static string Sha256CollisionCounter(string filePath)
        {
            string name = Path.GetFileName(filePath).ToUpper();
            string counterText = Environment.GetEnvironmentVariable("SHA256_COLLISION_COUNTER_" + name);

            // An unset or empty variable leaves 0. A non-numeric or negative value makes
            // Convert.ToUInt32 throw.
            uint count = 0;
            if (!string.IsNullOrEmpty(counterText))
                count = Convert.ToUInt32(counterText);
            
            // Pads only up to four digits, so 12345 stays five characters long.
            return count.ToString().PadLeft(4, '0');
        }

        public static string GetSha256Hash(string filePath)
        {
            // A missing file throws here, before the counter variable is read.
            using (var stream = File.OpenRead(filePath))
            {
                using (SHA256Managed sha = new SHA256Managed())
                {
                    // Produces 64 upper-case hex characters with the dashes removed.
                    string hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                    // Example result: "<64 hex chars>.0000".
                    return hash + "." + Sha256CollisionCounter(filePath);
                }
            }
        }
    }
}
