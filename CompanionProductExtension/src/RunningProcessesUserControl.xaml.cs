namespace CompanionProductExtension
{
    /// <summary>
    /// Lists the running applications to close, in its dialog: Retry checks again, Cancel ends
    /// the setup. The application shows it at detect, before any page can plan.
    /// </summary>
    public partial class RunningProcessesUserControl : WixInstallBA.UserControlBase
    {
        public RunningProcessesUserControl()
        {
            InitializeComponent();
        }
    }
}
