using System.Windows;

namespace CompanionProductExtension
{
    /// <summary>
    /// The page shown while the planned action is applied; showing it plans the action.
    /// </summary>
    public partial class ProgressUserControl : WixInstallBA.UserControlBase
    {
        public ProgressUserControl()
        {
            InitializeComponent();
        }

        private void ProgressPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                WixInstallBA.WixInstallBA.Plan();
            }
        }
    }
}
