/*
 * Tests how CommandLine reads the bundle's command line. The cases are Name=Value pairs that
 * either override layout properties or become engine variables, the culture argument and its
 * removal from a relaunch command, the debugger and auto-exit switches, and the switch that
 * preselects every companion. PackageData is also used by CliConfigFileTests as the package list
 * for feature trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WixInstallBA.CLI;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace WixInstallBA.Tests
{
    public class CommandLineTests
    {
        /// <summary>
        /// The tests expect EMME as a companion product and Viewer as a companion feature. Apart
        /// from their names, the two differ here only in Compressed.
        /// </summary>
        internal const string PackageData =
            "<BootstrapperApplicationData xmlns=\"http://wixtoolset.org/schemas/v4/BootstrapperApplicationData\">" +
            "<WixPackageProperties Package=\"MainProduct\" DisplayName=\"Main Product\" Permanent=\"no\" Compressed=\"yes\" />" +
            "<WixPackageProperties Package=\"EMME\" DisplayName=\"EMME\" Permanent=\"no\" Compressed=\"yes\" />" +
            "<WixPackageProperties Package=\"Viewer\" DisplayName=\"Viewer\" Permanent=\"no\" Compressed=\"no\" />" +
            "</BootstrapperApplicationData>";

        [Fact]
        public void NameValueOverridesALayoutPropertyOrElseSetsAVariable()
        {
            // installdirectory differs in case from the layout property InstallDirectory, Unknown
            // is not a layout property, =nameless has no name and Empty= has no value.
            using (var bundle = new TestBundle(@"/q installdirectory=D:\Apps Unknown=5 =nameless Empty="))
            {
                var overridden = new List<string>();
                CommandLine.ParseCommandLineArguments(ref overridden, bundle.Model.LayoutSettings);

                // The id is reported as the layout spells it, not as it was typed.
                Assert.Equal(new[] { "InstallDirectory" }, overridden);
                Assert.Equal(@"D:\Apps", bundle.Model.LayoutSettings.Properties.Single(p => p.Id == "InstallDirectory").Value);
                // An overridden layout property does not also become an engine variable.
                Assert.False(bundle.Engine.ContainsVariable("installdirectory"));
                Assert.Equal("5", bundle.Engine.GetVariableString("Unknown"));
                // A pair with an empty value sets no variable.
                Assert.False(bundle.Engine.ContainsVariable("Empty"));
            }
        }

        [Fact]
        public void BundleCultureIsReadAndLeftOutOfTheRelaunchCommand()
        {
            using (var bundle = new TestBundle("/passive BeBundleCulture=fr-FR \"Folder=C:\\My Folder\""))
            {
                Assert.Equal("fr-FR", CommandLine.GetCommandArgumentValue(CommandLine.Option.BeBundleCulture));
                // The culture pair is dropped, the other arguments keep their order, and the
                // quotes around the pair containing a space are removed.
                Assert.Equal("/passive Folder=C:\\My Folder", CommandLine.GetCommandWithoutLanguage());
            }
        }

        [Fact]
        public void LaunchDebuggerOnlyForOne()
        {
            // Only the value 1 requests the debugger; 0 does not.
            Assert.True(CommandLine.IsDebuggerRequested(new BootstrapperCommand(LaunchAction.Install, Display.Full, "LaunchDebugger=1")));
            Assert.False(CommandLine.IsDebuggerRequested(new BootstrapperCommand(LaunchAction.Install, Display.Full, "LaunchDebugger=0")));
        }

        [Fact]
        public void AutoExitIsAWholeNumberOfSeconds()
        {
            using (new TestBundle("AutoExit=5"))
            {
                Assert.Equal(5, CommandLine.GetAutoExitValue());
            }
            using (new TestBundle("/quiet"))
            {
                Assert.Null(CommandLine.GetAutoExitValue());
            }
            using (new TestBundle("AutoExit=soon"))
            {
                // A value that is not a number throws, unlike a missing switch, which gives null.
                Assert.Throws<FormatException>(() => CommandLine.GetAutoExitValue());
            }
        }

        [Fact]
        public void DownloadAllCompanionFeaturesSelectsEveryCompanion()
        {
            using (var bundle = new TestBundle("DownloadAllCompanionFeatures=1", packageData: PackageData))
            {
                var viewModel = new SetupViewModel(bundle.Model);
                viewModel.LoadFeatures(CommandLine.AreAllCompanionFeaturesRequested(bundle.Command));

                CompanionProductViewModel product = Assert.Single(viewModel.CompanionProductsList);
                CompanionProductViewModel feature = Assert.Single(viewModel.CompanionProductFeatureList);
                Assert.Equal(("EMME", "EMME"), (product.PackageID, product.SecSeqName));
                Assert.Equal("Viewer", feature.PackageID);
                // The companion product and the companion feature are both selected, and the
                // feature's tree node is checked as well.
                Assert.True(product.IsSelected && feature.IsSelected && viewModel.FeatureIdToFeatureViewModelMap["Viewer"].IsChecked);
            }
        }
    }
}
