namespace CompanionProductExtension
{
    /// <summary>
    /// The page shown while the application starts and detects.
    /// </summary>
    public partial class InitializingUserControl : WixInstallBA.UserControlBase
    {
        public InitializingUserControl()
        {
            InitializeComponent();
        }
    }
}
