/*
 * Builds payload files in a temporary PayloadFolder and reads them back through BundleMain,
 * MsiPayloadInfo and RecursiveLayout, comparing each result with a one-line text form made by
 * Describe. LayOutProduct writes every external payload first and the product bundle last, so the
 * files named in the bundle's payload list already exist when the bundle is read.
 * Environment.ExitCode is the state these tests share with the readers: a failed read sets it to
 * -1. The constructor and Dispose reset it to 0, so each test sees only its own failures.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Bentley.InstallFramework.Common;
using ExtractPayloadInfo;
using Xunit;

namespace WixInstallBA.Tests
{
    /// <summary>
    /// The payload readers on files made here, and the rules layout recursion rests on.
    /// </summary>
    public class PayloadTests : IDisposable
    {
        /// <summary>
        /// New keys on each run, so the asserts compare against these fields and never against
        /// fixed values; being static, they are shared by every test instance of the class.
        /// </summary>
        private static readonly Guid s_productKey = Guid.NewGuid(), s_nestedKey = Guid.NewGuid(), s_appId = Guid.NewGuid(), s_fixId = Guid.NewGuid(), s_appMapping = Guid.NewGuid();
        private readonly PayloadFolder _folder = new PayloadFolder();

        public PayloadTests()
        {
            // ExitCode is process-wide, and tests assert on it, so a -1 left by an earlier test
            // must not be carried over; this holds only because tests in this assembly run one at
            // a time.
            Environment.ExitCode = 0;
        }

        public void Dispose()
        {
            _folder.Dispose();
            Environment.ExitCode = 0;
        }

        /// <summary>
        /// Payload and Package both take the id, and more is inserted as extra attributes; for
        /// example, Payload("Fix", "Fix.msp") gives &lt;WixPayloadProperties Payload="Fix"
        /// Package="Fix" Name="Fix.msp" /&gt;.
        /// </summary>
        private static string Payload(string id, string name, string more = "") => $"<WixPayloadProperties Payload=\"{id}\" Package=\"{id}\" Name=\"{name}\" {more}/>";

        /// <summary>
        /// Product.exe and, beside it, its external payloads: an MSI, an MSP, a plain EXE, a
        /// cabinet and a nested bundle, the MSI and the EXE in a subfolder. Its data also lists a
        /// compressed payload, a prerequisite (a layout feature with a ReferenceId) and one the
        /// bundle downloads.
        /// </summary>
        private string LayOutProduct()
        {
            // The folder must exist before App.msi and Tool.exe are written into it; the payload
            // list names them with a backslash, as sub\App.msi.
            Directory.CreateDirectory(_folder.Path("sub"));
            // The second argument comes back as the payload's ID, and "x64;1033" shows up as
            // architecture=X64 in the expected description.
            _folder.Msi("sub/App.msi", s_appId.ToString("B"), "x64;1033", "ProductName=App", "ProductVersion=2.0.0", "UpgradeCode={00000000-0000-0000-0000-0000000000A1}", "ProductLanguage=1033");
            // The DisplayName and Classification rows of MsiPatchMetadata are expected back as
            // productname=Fix and classification=Update.
            _folder.Database("Fix.msp", s_fixId.ToString("B"), "Intel;1033",
                "CREATE TABLE `MsiPatchMetadata` (`Company` CHAR(72), `Property` CHAR(72) NOT NULL, `Value` LONGCHAR NOT NULL PRIMARY KEY `Company`, `Property`)",
                "INSERT INTO `MsiPatchMetadata` (`Property`, `Value`) VALUES ('DisplayName', 'Fix')",
                "INSERT INTO `MsiPatchMetadata` (`Property`, `Value`) VALUES ('Classification', 'Update')");
            // Only the bytes M and Z and two zeros, with no version resource, so productname,
            // version and languagename are expected to be empty.
            File.WriteAllBytes(_folder.Path("sub/Tool.exe"), new byte[] { (byte)'M', (byte)'Z', 0, 0 });
            _folder.Cabinet("Data.cab", _folder.Path("sub/Tool.exe"));
            // LCID=1031 is expected as language=1031; without WIN64, the architecture is X86,
            // while the product's WIN64 gives X64.
            _folder.Bundle("Nested.exe", s_nestedKey, "LCID=1031");
            return _folder.Bundle("Product.exe", s_productKey, "PID=42;WIN64;LANGUAGE=1033",
                Payload("Ux", "Ux.msi", "Container=\"WixAttachedContainer\"") + Payload("Vcrt", "vcredist.exe") + Payload("Online", "Online.msi", "DownloadUrl=\"http://127.0.0.1/Online.msi\"") +
                Payload("App", @"sub\App.msi") + Payload("Fix", "Fix.msp") + Payload("Tool", @"sub\Tool.exe") + Payload("Data", "Data.cab") + Payload("Nested", "Nested.exe"),
                $"App={s_appMapping}\nNested={s_nestedKey}\n",
                "<LayoutSettings><Features><FeatureNodeLayout><Id>Vcrt</Id><ReferenceId>VCRT-14</ReferenceId></FeatureNodeLayout></Features></LayoutSettings>");
        }

        /// <summary>
        /// The id of a file's content, the same in any folder: its SHA-256 hash in Guid form.
        /// </summary>
        private static Guid ContentId(string path)
        {
            // The 32-byte hash is cut to its first 16 bytes, the size of a Guid.
            using (var sha = SHA256.Create())
            {
                return new Guid(sha.ComputeHash(File.ReadAllBytes(path)).Take(16).ToArray());
            }
        }

        /// <summary>
        /// Attributes are joined in order after a space, so a payload with none ends in a trailing
        /// space, as in the expected "Data.cab Cab {id} ".
        /// </summary>
        private static string Describe(IPayloadInfo payload) =>
            $"{payload.FileName} {payload.ContainerType} {payload.ID} " + string.Join(" ", payload.Attributes.Select(a => a.Name + "=" + a.Value));

        [Fact]
        public void ABundleGivesItsManifestAndItsOnDemandPayloads()
        {
            string product = LayOutProduct();
            using (var bundle = new BundleMain(product))
            {
                // productid=42 comes from PID=42, architecture=X64 from WIN64 and language=1033
                // from LANGUAGE=1033.
                Assert.Equal($"Product.exe WixBundle {s_productKey} architecture=X64 language=1033 version=1.2.3.4 productname=Product.exe productid=42", Describe(bundle));
                using (var sha = SHA256.Create())
                {
                    // Expected form: the file's hash as uppercase hex with BitConverter's dashes
                    // removed, followed by ".0000".
                    Assert.Equal(BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(product))).Replace("-", "") + ".0000", bundle.SHA256);
                }

                var payloads = bundle.GetPayloads();
                // The order follows the payload list, without Ux (attached container), Vcrt
                // (prerequisite) and Online (download URL), which have no file beside the bundle.
                Assert.Equal(new[]
                {
                    $@"sub\App.msi Msi {s_appId} architecture=X64 productname=App version=2.0.0 upgradecode={{00000000-0000-0000-0000-0000000000A1}} language=1033",
                    $"Fix.msp Msp {s_fixId} productname=Fix classification=Update",
                    $@"sub\Tool.exe Exe {ContentId(_folder.Path("sub/Tool.exe"))} productname= version= languagename=",
                    $"Data.cab Cab {ContentId(_folder.Path("Data.cab"))} ",
                    $"Nested.exe WixBundle {s_nestedKey} architecture=X86 language=1031 version=1.2.3.4 productname=Nested.exe",
                }, payloads.Select(Describe));
                Assert.All(payloads, p => Assert.Equal(PayloadType.ExternalOndemand, p.PayloadType));
            }
            // A read with no failures leaves ExitCode at 0.
            Assert.Equal(0, Environment.ExitCode);
        }

        /// <summary>
        /// What the nested layout rests on: the payloads extRes.bin maps to an id (the ones
        /// DownloadBundleDependencies resolves) and which payloads GetBundleInfo finds to be
        /// bundles (the ones it recurses into).
        /// </summary>
        [Fact]
        public void LayoutFindsTheMappedPayloadsAndOnlyNestedBundlesToRecurseInto()
        {
            using (var bundle = new BundleMain(LayOutProduct()))
            {
                // The entries come back in the order they are written in the mapping text.
                Assert.Equal(new[] { $"App={s_appMapping}", $"Nested={s_nestedKey}" }, bundle.PackageKeyMapping.Select(m => m.Key + "=" + m.Value));
            }
            Assert.Equal(s_nestedKey, RecursiveLayout.GetBundleInfo(_folder.Path("Nested.exe")).ID);
            // A plain executable and an MSI both give null, so the layout does not recurse into
            // them.
            Assert.Null(RecursiveLayout.GetBundleInfo(_folder.Path("sub/Tool.exe")));
            Assert.Null(RecursiveLayout.GetBundleInfo(_folder.Path("sub/App.msi")));
        }

        [Fact]
        public void AnUnknownPayloadFormatFailsTheRunButTheOthersAreStillRead()
        {
            // Bundle returns the path of the file it writes, so the cabinet here holds the nested
            // bundle.
            _folder.Cabinet("Data.cab", _folder.Bundle("Nested.exe", s_nestedKey, ""));
            // Notes.txt is never written and has a format the readers don't handle; Data.cab is
            // still returned, but ExitCode becomes -1.
            string product = _folder.Bundle("Product.exe", s_productKey, "PID=42", Payload("Notes", "Notes.txt") + Payload("Data", "Data.cab"), "");
            using (var bundle = new BundleMain(product))
            {
                Assert.Equal(new[] { "Data.cab" }, bundle.GetPayloads().Select(p => p.FileName));
            }
            Assert.Equal(-1, Environment.ExitCode);
        }

        [Fact]
        public void AnMsiWhoseRevisionNumberIsNotAGuidFailsTheRun()
        {
            // "1.0 build 7" is not a Guid, so the expected result is Guid.Empty as ID, no
            // attributes and ExitCode -1.
            var msi = new MsiPayloadInfo(_folder.Msi("App.msi", "1.0 build 7", "x64;1033", "ProductName=App"), PayloadType.ExternalOndemand);

            Assert.Equal(Guid.Empty, msi.ID);
            Assert.Empty(msi.Attributes);
            Assert.Equal(-1, Environment.ExitCode);
        }
    }
}
