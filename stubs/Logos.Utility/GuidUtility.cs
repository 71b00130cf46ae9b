// STAND-IN for a GUID helper, with only the member this project calls. Its callers pass a
// payload's file path and take the result as the payload's content-hash id (see
// PayloadIdStrategy.ContentHashGuid): the SHA-256 hash of the file's content, in Guid format,
// so the same file gives the same id wherever it lies.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Logos.Utility
{
    public static class GuidUtility
    {
        /// <summary>
        /// The first 16 bytes of the SHA-256 hash of the file at <paramref name="filePath"/>.
        /// </summary>
        public static Guid Create(string filePath)
        {
            using (var sha256 = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                byte[] hash = sha256.ComputeHash(stream);
                Array.Resize(ref hash, 16);
                return new Guid(hash);
            }
        }
    }
}
