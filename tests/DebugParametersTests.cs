/*
 * Tests DebugParameters, which reads the engine variables when it is constructed. The tests set
 * the variables through the model first, and make a new instance after each change they want to
 * see.
 */
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace WixInstallBA.Tests
{
    public class DebugParametersTests
    {
        [Fact]
        public void DebugVariablesGiveTheActionDialogAndMessage()
        {
            using (var bundle = new TestBundle())
            {
                // Uppercase UNINSTALL is expected to map to LaunchAction.Uninstall.
                bundle.Model.SetStringVariable("DebugLaunchAction", "UNINSTALL");
                bundle.Model.SetStringVariable("DebugDialogName", "OpenPathsConfigPage");
                bundle.Model.SetStringVariable("DebugDisplayMessage", "attach now");
                // An empty LaunchDebugger variable is still expected to turn LaunchDebugger on.
                bundle.Model.SetStringVariable("LaunchDebugger", "");
                var debug = new DebugParameters(bundle.Engine);

                Assert.True(debug.IsDebugInstallationMode);
                Assert.Equal(LaunchAction.Uninstall, debug.PlannedAction);
                Assert.True(debug.IsDebugLaunchDialog);
                Assert.Equal("OpenPathsConfigPage", debug.DebugDialogName);
                Assert.Equal("attach now", debug.DebugDisplayMessage);
                Assert.True(debug.LaunchDebugger);
            }
        }

        [Fact]
        public void AnUnknownActionInstallsAndMaintenanceModeLeavesTheActionOpen()
        {
            using (var bundle = new TestBundle())
            {
                // The value cache is expected to fall back to Install.
                bundle.Model.SetStringVariable("DebugLaunchAction", "cache");
                var debug = new DebugParameters(bundle.Engine);
                Assert.Equal(LaunchAction.Install, debug.PlannedAction);

                // With MaintenanceMode 1, the action is expected to be Unknown even though
                // DebugLaunchAction is still set.
                bundle.Model.SetStringVariable("MaintenanceMode", "1");
                var maintenance = new DebugParameters(bundle.Engine);
                Assert.Equal(LaunchAction.Unknown, maintenance.PlannedAction);
            }
        }
    }
}
