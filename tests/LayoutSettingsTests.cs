/*
 * Tests where Util looks for the layout settings file and what LoadLayoutSettings gives when it
 * cannot use it. The expected lookup order is a .lyt named by the bundle's provider key in the
 * bundle folder, then a .lyt in the current directory, then Setup.lyt in the bundle folder. Each
 * test moves to a new temp folder and restores the process-wide current directory in finally.
 */
using System;
using System.IO;
using Xunit;

namespace WixInstallBA.Tests
{
    public class LayoutSettingsTests
    {
        [Fact]
        public void LayoutFileIsLookedUpByProviderKeyThenCurrentFolderThenExtractedFolder()
        {
            string current = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(current);
            try
            {
                using (var bundle = new TestBundle())
                {
                    Directory.SetCurrentDirectory(current);
                    // With an empty current directory, the expected path is Setup.lyt in the
                    // bundle folder.
                    Assert.Equal(Path.Combine(bundle.Folder, "Setup.lyt"), Util.GetLayoutSettingsFilePath(bundle.Engine));

                    // A different name with an uppercase extension is still expected to match.
                    File.WriteAllText(Path.Combine(current, "Other.LYT"), "<LayoutSettings />");
                    Assert.Equal(Path.Combine(current, "Other.LYT"), Util.GetLayoutSettingsFilePath(bundle.Engine));

                    string byKey = Path.Combine(bundle.Folder, bundle.Engine.GetVariableString("WixBundleProviderKey") + ".lyt");
                    File.WriteAllText(byKey, "<LayoutSettings />");
                    // The provider-key file wins over the file in the current directory.
                    Assert.Equal(byKey, Util.GetLayoutSettingsFilePath(bundle.Engine));
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                Directory.Delete(current, true);
            }
        }

        [Fact]
        public void AnUnreadableOrMissingLayoutGivesNone()
        {
            using (var bundle = new TestBundle())
            {
                string current = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(current);
                try
                {
                    Directory.SetCurrentDirectory(current);
                    // The XML is unclosed, and LoadLayoutSettings is expected to give null rather
                    // than throw.
                    File.WriteAllText(Path.Combine(bundle.Folder, "Setup.lyt"), "<LayoutSettings><Pages>");
                    Assert.Null(Util.LoadLayoutSettings(bundle.Engine));
                    File.Delete(Path.Combine(bundle.Folder, "Setup.lyt"));
                    // A missing file also gives null.
                    Assert.Null(Util.LoadLayoutSettings(bundle.Engine));
                }
                finally
                {
                    Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                    Directory.Delete(current, true);
                }
            }
        }
    }
}
