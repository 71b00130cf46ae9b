/*
 * A setup page with no state of its own; its one handler passes Cancel clicks to the shared setup
 * view's cancel-page handling.
 */
using System.Windows;

namespace CompanionProductExtension
{
    /// <summary>
    /// UserControlBase control
    /// </summary>
    public partial class OpenPathsWelcomeUserControl : WixInstallBA.UserControlBase
    {
        public OpenPathsWelcomeUserControl() : base()
        {
            this.InitializeComponent();
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
    }
}
