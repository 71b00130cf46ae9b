/*
 * The licence agreement page. Its link hands the clicked element to the base class to open the
 * agreement document, and Cancel passes the click on to the shared view's cancel page.
 */
using System.Windows;

namespace CompanionProductExtension
{
    /// <summary>
    /// The licence agreement to accept before installing.
    /// </summary>
    public partial class EulaUserControl : WixInstallBA.UserControlBase
    {
        public EulaUserControl()
        {
            InitializeComponent();
        }

        private void LicenseLink_Click(object sender, RoutedEventArgs e)
        {
            LaunchLicenseAgreementDocument(sender);
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancelling goes through the shared SetupView, as on the other pages.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
    }
}
