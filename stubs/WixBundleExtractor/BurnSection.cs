// STAND-IN: the reader of a Burn bundle's ".wixburn" PE section, which tells where the
// bootstrapper-application (UX) container sits in the bundle .exe. This is the layout read here,
// every number little-endian, offsets in bytes:
//
//   PE file
//     0x00          "MZ"
//     0x3C          int32  e_lfanew: offset of the PE signature
//     e_lfanew      "PE\0\0", then the 20-byte COFF header:
//       e_lfanew+6    uint16 NumberOfSections
//       e_lfanew+20   uint16 SizeOfOptionalHeader
//     section table at e_lfanew + 24 + SizeOfOptionalHeader, 40 bytes per section:
//       +0  8-byte name, NUL-padded (".wixburn" fills all 8)
//       +20 uint32 PointerToRawData  (file offset of the section's data)
//   .wixburn section data (52 bytes; the fields not listed are not read)
//     +0  uint32 magic 0x00F14300
//     +24 uint32 engine size: file offset where the UX container starts
//     +44 uint32 container count (the UX container, then attached containers)
//     +48 uint32 UX container size
//   UX container: the file's bytes [engine size, engine size + UX container size), a Microsoft
//   cabinet.
//
// A minimal test file: a 64-byte DOS header ("MZ", e_lfanew = 64), "PE\0\0" and a COFF header
// with NumberOfSections = 1 and SizeOfOptionalHeader = 0, one 40-byte section header
// ".wixburn" (PointerToRawData 128), zero padding to 128, the 52 bytes above (engine size
// 180 = 128 + 52), then the cabinet.
using System.IO;
using System.Text;
using WixToolset.Data;

namespace WixToolset.BundleExtractor
{
    internal class BurnSection
    {
        public const int ErrorNotABundle = 339;

        private const uint Magic = 0x00F14300;

        /// <summary>File offset of the UX container.</summary>
        public long UXContainerOffset { get; private set; }

        /// <summary>Size in bytes of the UX container.</summary>
        public long UXContainerSize { get; private set; }

        /// <summary>
        /// Reads the .wixburn section of the bundle. A file that is not a PE image, has no
        /// .wixburn section, no Burn magic in it or no container throws WixException 339.
        /// </summary>
        public static BurnSection Read(string bundlePath)
        {
            using (var stream = File.OpenRead(bundlePath))
            using (var reader = new BinaryReader(stream))
            {
                long length = stream.Length;
                if (length < 64 || reader.ReadUInt16() != 0x5A4D)
                    throw NotABundle(bundlePath, "it is not a PE file");
                stream.Position = 0x3C;
                long peOffset = reader.ReadUInt32();
                if (peOffset + 24 > length)
                    throw NotABundle(bundlePath, "it is not a PE file");
                stream.Position = peOffset;
                if (reader.ReadUInt32() != 0x00004550)
                    throw NotABundle(bundlePath, "it is not a PE file");

                stream.Position = peOffset + 6;
                int sectionCount = reader.ReadUInt16();
                stream.Position = peOffset + 20;
                long sectionTable = peOffset + 24 + reader.ReadUInt16();

                for (int i = 0; i < sectionCount && sectionTable + 40 * (i + 1) <= length; i++)
                {
                    stream.Position = sectionTable + 40 * i;
                    if (Encoding.ASCII.GetString(reader.ReadBytes(8)) != ".wixburn")
                        continue;
                    stream.Position += 12;
                    long rawOffset = reader.ReadUInt32();
                    return ReadSection(bundlePath, stream, reader, rawOffset);
                }
                throw NotABundle(bundlePath, "it has no .wixburn section");
            }
        }

        private static BurnSection ReadSection(string bundlePath, Stream stream, BinaryReader reader, long offset)
        {
            stream.Position = offset;
            if (reader.ReadUInt32() != Magic)
                throw NotABundle(bundlePath, "its .wixburn section has no Burn signature");

            stream.Position = offset + 24;
            long engineSize = reader.ReadUInt32();
            stream.Position = offset + 44;
            uint containerCount = reader.ReadUInt32();
            long uxSize = reader.ReadUInt32();

            if (containerCount == 0)
                throw NotABundle(bundlePath, "it has no attached container");

            return new BurnSection { UXContainerOffset = engineSize, UXContainerSize = uxSize };
        }

        private static WixException NotABundle(string path, string why) =>
            new WixException(new WixError(ErrorNotABundle, $"'{path}' is not a WiX bundle: {why}."));
    }
}
