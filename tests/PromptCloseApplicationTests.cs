using System.Diagnostics;
using Xunit;

namespace WixInstallBA.Tests
{
    public class PromptCloseApplicationTests
    {
        [Fact]
        public void RetryListsOnlyTheApplicationsStillRunning()
        {
            using (Process sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            {
                Assert.Equal("SLEEP.exe", PromptCloseApplication.GetRunningProcess("Drawing - Viewer;SLEEP.exe;gone.exe"));
                sleeper.Kill();
                sleeper.WaitForExit();
            }
            Assert.Equal(string.Empty, PromptCloseApplication.GetRunningProcess("Drawing - Viewer;SLEEP.exe;gone.exe"));
            Assert.Equal(string.Empty, PromptCloseApplication.GetRunningProcess(string.Empty));
        }
    }
}
