using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace WixInstallBA.Tests
{
    /// <summary>
    /// A temp folder of the files the payload readers read, made here: Burn bundles (a PE image
    /// whose .wixburn section points at a UX cabinet made by gcab), MSI and MSP databases made by
    /// msibuild, and cabinets.
    /// </summary>
    internal sealed class PayloadFolder : IDisposable
    {
        public PayloadFolder()
        {
            Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "payloads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        public string Path(string name) => System.IO.Path.Combine(Folder, name);

        /// <summary>
        /// A bundle whose UX container holds its manifest, BootstrapperApplicationData.xml with
        /// the given WixPayloadProperties elements, and the extRes.bin and Setup.lyt given.
        /// </summary>
        public string Bundle(string name, Guid providerKey, string tag, string payloadProperties = "", string extRes = null, string layout = null)
        {
            string ux = Path(name + ".ux");
            Directory.CreateDirectory(ux);
            File.WriteAllText(System.IO.Path.Combine(ux, "0"), "<BurnManifest xmlns=\"http://wixtoolset.org/schemas/v4/2008/Burn\">" +
                $"<Registration ProviderKey=\"{providerKey:B}\" Tag=\"{tag}\"><Arp DisplayName=\"{name}\" DisplayVersion=\"1.2.3.4\"/></Registration></BurnManifest>");
            File.WriteAllText(System.IO.Path.Combine(ux, "BootstrapperApplicationData.xml"),
                $"<BootstrapperApplicationData xmlns=\"http://wixtoolset.org/schemas/v4/BootstrapperApplicationData\">{payloadProperties}</BootstrapperApplicationData>");
            if (extRes != null) File.WriteAllText(System.IO.Path.Combine(ux, "extRes.bin"), extRes);
            if (layout != null) File.WriteAllText(System.IO.Path.Combine(ux, "Setup.lyt"), layout);
            string cabinet = Cabinet(name + ".cab", Directory.GetFiles(ux));
            Directory.Delete(ux, true);

            byte[] container = File.ReadAllBytes(cabinet);
            File.Delete(cabinet);
            using (var writer = new BinaryWriter(File.Create(Path(name))))
            {
                writer.Write(Encoding.ASCII.GetBytes("MZ"));
                writer.Write(new byte[58]);
                writer.Write(64);                               // e_lfanew
                writer.Write(Encoding.ASCII.GetBytes("PE\0\0"));
                writer.Write((ushort)0x14C);
                writer.Write((ushort)1);                        // NumberOfSections
                writer.Write(new byte[12]);
                writer.Write((ushort)0);                        // SizeOfOptionalHeader
                writer.Write((ushort)0);
                writer.Write(Encoding.ASCII.GetBytes(".wixburn"));
                writer.Write(new byte[8]);
                writer.Write(52);                               // SizeOfRawData
                writer.Write(128);                              // PointerToRawData
                writer.Write(new byte[16]);
                writer.Write(0x00F14300);
                writer.Write(2);
                writer.Write(providerKey.ToByteArray());
                writer.Write(180);                              // engine size: the UX container's offset
                writer.Write(new byte[12]);
                writer.Write(1);                                // cabinet format
                writer.Write(1);                                // container count
                writer.Write(container.Length);
                writer.Write(container);
            }
            return Path(name);
        }

        /// <summary>
        /// An installer database whose summary has the revision number and template given,
        /// with the table created and filled by the queries given.
        /// </summary>
        public string Database(string name, string revision, string template, params string[] queries)
        {
            Run("msibuild", queries.SelectMany(q => new[] { "-q", q }).Prepend(Path(name))
                .Concat(new[] { "-s", name, "Tests", template, revision }).ToArray());
            return Path(name);
        }

        /// <summary>
        /// An MSI whose Property table holds the Name=Value pairs given.
        /// </summary>
        public string Msi(string name, string revision, string template, params string[] properties) => Database(name, revision, template,
            properties.Select(p => p.Split('=')).Select(p => $"INSERT INTO `Property` (`Property`, `Value`) VALUES ('{p[0]}', '{p[1]}')")
                .Prepend("CREATE TABLE `Property` (`Property` CHAR(72) NOT NULL, `Value` LONGCHAR NOT NULL PRIMARY KEY `Property`)").ToArray());

        public string Cabinet(string name, params string[] files)
        {
            Run("gcab", files.Prepend(Path(name)).Prepend("-n").Prepend("-c").ToArray());
            return Path(name);
        }

        private static void Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "'" + a.Replace("'", "'\\''") + "'")))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException($"{program} failed: {error}");
            }
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
