using System.Windows;

namespace CompanionProductExtension
{
    /// <summary>
    /// Asks whether to cancel the setup; No goes back to the page the user came from.
    /// </summary>
    public partial class CancelUserControl : WixInstallBA.UserControlBase
    {
        public CancelUserControl()
        {
            InitializeComponent();
        }

        private void ButtonClick_No(object sender, RoutedEventArgs e)
        {
            ButtonClick_PageChange_ModalBack(sender, e, CancelPage);
        }
    }
}
