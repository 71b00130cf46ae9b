using System;
using System.Net;
using System.ServiceModel;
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
        /// Connects again, with the credentials, what waits for them: the resolver and the
        /// prerequisite service's packages. The page stays while the proxy still refuses;
        /// otherwise it goes back to the page it was shown over, and the waiting downloads go on
        /// (a prerequisite service that fails otherwise leaves its packages without a source).
        /// </summary>
        private void ButtonClick_Retry(object sender, RoutedEventArgs e)
        {
            var credentials = new NetworkCredential(ProxyUserName.Text, ProxyPassword.Password);
            ProxyCredentialsStore.SaveCredentials(credentials);
            ResolveSource_PreReqService preReqService = WixInstallBA.WixInstallBA.SetupModel.PreReqService;
            try
            {
                if (ResolveExternalPayload.Instance.WaitingForProxyAuthentication)
                {
                    ResolveExternalPayload.Instance.TryBuddiConnection(credentials);
                }
                if (preReqService.IsWaitingForProxyAuthentication)
                {
                    preReqService.TryConnectingBentleyServer(credentials);
                    preReqService.IsWaitingForProxyAuthentication = false;
                }
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "ButtonClick_Retry: Connecting with the proxy credentials failed: " + ex.Message);
                // A refusing proxy keeps the packages waiting; any other failure leaves them
                // without a source.
                if (!(ex is WebException) && !(ex is ProtocolException))
                {
                    preReqService.IsWaitingForProxyAuthentication = false;
                }
            }
            if (!WixInstallBA.WixInstallBA.SetupModel.IsWaitingForProxyAuthentication)
            {
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null);
            }
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
    }
}
