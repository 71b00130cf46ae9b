/*
 * Modal warning window, owned by the caller's window and showing the system warning icon; it
 * closes through a command whose CanExecute handler always returns true.
 */
using System.Windows;
using System.Windows.Input;

namespace CompanionProductExtension
{
    public partial class ConfigChangeWarningDialog : Window
    {
        public ConfigChangeWarningDialog(Window owner)
        {
            // With Owner set, WPF keeps the dialog above the calling window and minimizes it along
            // with that window.
            this.Owner = owner;
            this.InitializeComponent();
            this.Icon = WixInstallBA.Util.GetSystemImage(System.Drawing.SystemIcons.Warning);
        }

        private void CloseDialogAllowed(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseDialog(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
