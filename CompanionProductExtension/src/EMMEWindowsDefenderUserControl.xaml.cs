/*
 * Code-behind for a setup page with a Windows Defender exclusion checkbox, which writes the
 * EMMEOptions setup variable, and a cancel button that is handed on to the shared setup view.
 */
using CompanionProductExtension;
using WixToolset.BootstrapperApplicationApi;
using SetupPagesLib;
using System.Windows;
using System.Windows.Controls;

namespace CompanionProductExtension
{
    /// <summary>
    /// Interaction logic for EMMEWindowsDefenderUserControl.xaml
    /// </summary>
    public partial class EMMEWindowsDefenderUserControl : WixInstallBA.UserControlBase
    {
        #region public methods
        public EMMEWindowsDefenderUserControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void CheckBoxExcludeDefender_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true turns both unchecked and
            // indeterminate into an empty string; each click overwrites the variable, so the last
            // state wins.
            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("EMMEOptions", CheckBoxExcludeDefender.IsChecked == true ? "/set_windows_defender_exclusion" : "");
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
        #endregion
    }
}
