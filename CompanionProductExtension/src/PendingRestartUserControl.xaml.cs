using System.Windows;

namespace CompanionProductExtension
{
    /// <summary>
    /// Tells the user that a restart is pending before the installation goes on.
    /// </summary>
    public partial class PendingRestartUserControl : WixInstallBA.UserControlBase
    {
        public PendingRestartUserControl()
        {
            InitializeComponent();
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
    }
}
