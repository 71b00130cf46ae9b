using System.Windows;
using System.Net;
using WixInstallBA;

namespace CompanionProductExtension
{
    /// <summary>
    /// Asks for the proxy server's user name and password, and tries again with them.
    /// </summary>
    public partial class ProxyUserControl : WixInstallBA.UserControlBase
    {
        public ProxyUserControl()
        {
            InitializeComponent();
        }

        private void ButtonClick_Retry(object sender, RoutedEventArgs e)
        {
            ProxyCredentialsStore.SaveCredentials(new NetworkCredential(ProxyUserName.Text, ProxyPassword.Password));
            WixInstallBA.WixInstallBA.SetupView.ShowPage("ProgressPage");
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
    }
}
