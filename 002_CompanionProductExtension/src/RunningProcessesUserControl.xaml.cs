using System.Windows;
using System;
using WixInstallBA;

namespace CompanionProductExtension
{
    /// <summary>
    /// Lists the running applications to close; Retry checks again, Cancel ends the setup.
    /// </summary>
    public partial class RunningProcessesUserControl : WixInstallBA.UserControlBase
    {
        public RunningProcessesUserControl()
        {
            InitializeComponent();
        }

        private void RunningProcessesPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                return;
            }
            CloseAppDialog.SetParent(RunningProcessesText);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CloseAppDialog.ShowHandlerDialog(PromptCloseApplication.GetRunningProcess()))
                {
                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null);
                }
                else
                {
                    ButtonClick_CancelApplication(this, null);
                }
            }));
        }
    }
}
