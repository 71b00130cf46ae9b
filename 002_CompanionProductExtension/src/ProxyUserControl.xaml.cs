using System;
using System.Net;
using System.Windows;
using WixInstallBA;
using WixToolset.BootstrapperApplicationApi;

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

        /// <summary>
        /// Connects the resolver and the prerequisite service again with the credentials, then
        /// goes back to the page it was shown over; a download waiting for the resolver goes on.
        /// When the proxy refuses them, the page stays.
        /// </summary>
        private void ButtonClick_Retry(object sender, RoutedEventArgs e)
        {
            var credentials = new NetworkCredential(ProxyUserName.Text, ProxyPassword.Password);
            ProxyCredentialsStore.SaveCredentials(credentials);
            try
            {
                ResolveExternalPayload.Instance.TryBuddiConnection(credentials);
                if (!WixInstallBA.WixInstallBA.SetupModel.PreReqService.IsDownloadSourcesResolved)
                {
                    WixInstallBA.WixInstallBA.SetupModel.PreReqService.TryConnectingBentleyServer(credentials);
                }
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Proxy authentication failed: " + ex.Message);
                return;
            }
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null);
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
    }
}
