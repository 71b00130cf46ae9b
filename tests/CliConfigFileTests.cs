/*
 * Tests the export and import of feature selections and layout properties through JSON files. Each
 * test builds a TestBundle from a command line and runs Start to parse it and apply any import. It
 * then calls CliConfigFile and checks either the written export.json or the engine variables that
 * result. CliConfigFile is called through static members that take no bundle, so each call is made
 * inside the using block of the bundle it should act on. Files, folders and the current directory
 * that a test changes are put back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using WixInstallBA.CLI;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace WixInstallBA.Tests
{
    public class CliConfigFileTests
    {
        /// <summary>
        /// Parses the command line and applies the import, then hands the layout properties to
        /// the engine, as WixInstallBA.Run does.
        /// </summary>
        private static void Start(TestBundle bundle)
        {
            // ParseCommandLineArguments fills this list by ref with the ids of overridden layout
            // properties (see CommandLineTests); Start does not use it further.
            var overridden = new List<string>();
            CommandLine.ParseCommandLineArguments(ref overridden, bundle.Model.LayoutSettings);
            // The import comes after the parse and before the copy to the engine. The first test
            // expects an imported InstallDirectory to appear as an engine variable, which relies
            // on this order.
            CliConfigFile.ImportFeaturesProperties();
            // Copies every layout property, whether overridden or not, into an engine string
            // variable named by its Id.
            bundle.Model.LayoutSettings.Properties.ForEach(p => bundle.Model.SetStringVariable(p.Id, p.Value));
        }

        /// <summary>
        /// Asks first with a null second argument and, if that gives null, asks again with
        /// MainProduct first and the id second. The asserts compare the result with "yes" or "no".
        /// </summary>
        private static string Selected(TestBundle bundle, string id) =>
            CliConfigFile.GetFeatureSelectedValue(id, null, "Selected") ?? CliConfigFile.GetFeatureSelectedValue("MainProduct", id, "Selected");

        [Fact]
        public void SilentExportWritesTheLayoutFlagsAndImportAppliesThemBack()
        {
            // The folder is not created here; the finally block deletes it, so the export is
            // expected to create it.
            string exportFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // [Sub] in ConfigurationDirectory is expected to be filled from the Sub variable
                // set on the same command line, which gives D:\Data\Config in the export.
                using (var bundle = new TestBundle($"ExportFeaturesProperties={exportFolder} InstallDirectory=D:\\Apps ConfigurationDirectory=D:\\Data\\[Sub] Sub=Config"))
                {
                    Start(bundle);
                    // A successful export reports success by returning the success body text.
                    Assert.Equal(Properties.Resources.HelpMenu_ExportSuccess_BodyText, CliConfigFile.ExportFeaturesProperties());
                }

                string exportFile = Path.Combine(exportFolder, "export.json");
                JObject exported = JObject.Parse(File.ReadAllText(exportFile));
                // With no UI run and no import, all three features are exported as Unchecked, in
                // the order Samples, EMME, Viewer.
                Assert.Equal(new[] { "Samples=Unchecked", "EMME=Unchecked", "Viewer=Unchecked" }, exported["features"].Select(f => f["Id"] + "=" + f["Selected"]));
                Assert.Equal(new[] { @"InstallDirectory=D:\Apps", @"ConfigurationDirectory=D:\Data\Config" }, exported["properties"].Select(p => p["Id"] + "=" + p["Value"]));

                // The file is edited before it is imported again. CheckedPartially is then
                // expected to read back the same as Checked.
                exported["features"].Single(f => (string)f["Id"] == "Viewer")["Selected"] = "CheckedPartially";
                exported["features"].Single(f => (string)f["Id"] == "EMME")["Selected"] = "Checked";
                File.WriteAllText(exportFile, exported.ToString());
                using (var bundle = new TestBundle($"ImportFeaturesProperties={exportFile}"))
                {
                    Start(bundle);
                    // Samples stays Unchecked and reads "no", while EMME (Checked) and Viewer
                    // (CheckedPartially) both read "yes".
                    Assert.Equal(new[] { "no", "yes", "yes" }, new[] { "Samples", "EMME", "Viewer" }.Select(id => Selected(bundle, id)));
                    Assert.Equal(@"D:\Apps", bundle.Engine.GetVariableString("InstallDirectory"));
                }
            }
            finally
            {
                Directory.Delete(exportFolder, true);
            }
        }

        [Fact]
        public void ExportAfterAUiRunTakesTheFeatureTree()
        {
            string exportFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Display.Full together with package data gives a feature tree to load; the silent
            // test above has none.
            using (var bundle = new TestBundle($"ExportFeaturesProperties={exportFolder}", Display.Full, packageData: CommandLineTests.PackageData))
            {
                Start(bundle);
                var viewModel = new SetupViewModel(bundle.Model);
                // Passing false means companions are not all preselected, which matches what
                // AreAllCompanionFeaturesRequested returns without DownloadAllCompanionFeatures=1.
                viewModel.LoadFeatures(false);
                // Viewer is the only companion feature that PackageData yields, so selecting it
                // should be the only change in the export.
                viewModel.CompanionProductFeatureList.Single().IsSelected = true;

                // The tree's choices reach the file only through this call, which is made before
                // the export.
                CliConfigFile.PopulateExportDictionary(viewModel);
                Assert.Equal(Properties.Resources.HelpMenu_ExportSuccess_BodyText, CliConfigFile.ExportFeaturesProperties());

                JObject exported = JObject.Parse(File.ReadAllText(Path.Combine(exportFolder, "export.json")));
                Assert.Equal(new[] { "Samples=Unchecked", "EMME=Unchecked", "Viewer=Checked" }, exported["features"].Select(f => f["Id"] + "=" + f["Selected"]));
            }
            Directory.Delete(exportFolder, true);
        }

        [Fact]
        public void CrossBuildCachingKeepsFeaturesForTheNextRun()
        {
            // Both bundles get the same random short name, and the second one is expected to find
            // the cache that the first one wrote.
            string shortName = "Test" + Guid.NewGuid().ToString("N");
            using (var bundle = new TestBundle($"EnableCrossBuildFeatureCaching=1 BeBundleShortName={shortName}"))
            {
                Start(bundle);
                // Sets the state directly, with no view model involved.
                CliConfigFile.SetFeatureState("Viewer", FeatureTreeNodeState.Checked);
                // With caching on and no export folder given, the export is expected to write the
                // caching file.
                Assert.Equal(Properties.Resources.HelpMenu_ExportSuccess_BodyText, CliConfigFile.ExportFeaturesProperties());
            }
            using (var bundle = new TestBundle($"EnableCrossBuildFeatureCaching=1 BeBundleShortName={shortName}"))
            {
                try
                {
                    Start(bundle);
                    Assert.Equal("yes", Selected(bundle, "Viewer"));
                    // The cache keeps feature states, but its properties list is expected to be
                    // empty.
                    Assert.Empty(JObject.Parse(File.ReadAllText(CliConfigFile.FeatureCachingFilePath))["properties"]);
                }
                finally
                {
                    File.Delete(CliConfigFile.FeatureCachingFilePath);
                }
            }
        }

        [Fact]
        public void ImportRejectsADuplicateIdAndIgnoresARelativePath()
        {
            string importFile = Path.GetTempFileName();
            // The same Id appears twice with opposite states.
            File.WriteAllText(importFile, "{ \"features\": [ { \"Id\": \"Viewer\", \"Selected\": \"Checked\" }, { \"Id\": \"Viewer\", \"Selected\": \"Unchecked\" } ], \"properties\": [] }");
            try
            {
                using (var bundle = new TestBundle($"ImportFeaturesProperties={importFile}"))
                {
                    var overridden = new List<string>();
                    CommandLine.ParseCommandLineArguments(ref overridden, bundle.Model.LayoutSettings);
                    // The import is called without Start, so its ArgumentException reaches this
                    // assert instead of failing inside Start.
                    Assert.Throws<ArgumentException>(() => CliConfigFile.ImportFeaturesProperties());
                }
                using (var bundle = new TestBundle($"ImportFeaturesProperties={Path.GetFileName(importFile)}"))
                {
                    // The current directory is set to the file's folder, so a relative lookup
                    // would find the file; the import is still expected to ignore it.
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(importFile));
                    Start(bundle);
                    Assert.False(CliConfigFile.IsImport);
                    // With nothing imported, Viewer keeps its default, which reads "no".
                    Assert.Equal("no", Selected(bundle, "Viewer"));
                }
            }
            finally
            {
                // The current directory is process-wide, so it is restored for the tests that
                // follow.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                File.Delete(importFile);
            }
        }

        [Fact]
        public void ExportFailsWithoutAnythingToWriteOrARootedFolder()
        {
            // The folder is rooted, but Display.Full with no feature tree populated leaves nothing
            // to export, so the failure text is expected.
            using (var bundle = new TestBundle($"ExportFeaturesProperties={Path.GetTempPath()}", Display.Full))
            {
                Start(bundle);
                Assert.Equal(Properties.Resources.HelpMenu_ExportFailed_BodyText, CliConfigFile.ExportFeaturesProperties());
            }
            // A folder path that is not rooted is expected to fail the export.
            using (var bundle = new TestBundle("ExportFeaturesProperties=relative"))
            {
                Start(bundle);
                Assert.Equal(Properties.Resources.HelpMenu_ExportFailed_BodyText, CliConfigFile.ExportFeaturesProperties());
            }
        }
    }
}
