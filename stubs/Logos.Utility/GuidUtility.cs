// STAND-IN for a name-based GUID helper, with only the member this project calls. It makes
// RFC 4122 version 5 (SHA-1) GUIDs, so the same name always gives the same GUID.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Logos.Utility
{
    public static class GuidUtility
    {
        /// <summary>
        /// The namespace every name is hashed in: RFC 4122's URL namespace,
        /// 6ba7b811-9dad-11d1-80b4-00c04fd430c8, so that Python's
        /// uuid.uuid5(uuid.NAMESPACE_URL, name) gives the same value.
        /// </summary>
        public static readonly Guid Namespace = new Guid("6ba7b811-9dad-11d1-80b4-00c04fd430c8");

        /// <summary>
        /// The version 5 GUID of <paramref name="name"/>, encoded as UTF-8, in <see cref="Namespace"/>.
        /// </summary>
        public static Guid Create(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            byte[] namespaceBytes = Namespace.ToByteArray();
            SwapByteOrder(namespaceBytes);
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);

            byte[] hash;
            using (var sha1 = SHA1.Create())
            {
                sha1.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
                sha1.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = sha1.Hash;
            }

            var guid = new byte[16];
            Array.Copy(hash, guid, 16);
            guid[6] = (byte)((guid[6] & 0x0F) | 0x50); // version 5
            guid[8] = (byte)((guid[8] & 0x3F) | 0x80); // RFC 4122 variant
            SwapByteOrder(guid);
            return new Guid(guid);
        }

        /// <summary>
        /// Converts between Guid.ToByteArray's order, where the first three fields are
        /// little-endian, and RFC 4122's network (big-endian) order.
        /// </summary>
        private static void SwapByteOrder(byte[] guid)
        {
            Array.Reverse(guid, 0, 4);
            Array.Reverse(guid, 4, 2);
            Array.Reverse(guid, 6, 2);
        }
    }
}
