namespace CompanionProductExtension
{
    /// <summary>
    /// The page shown when the setup failed, with the reason.
    /// </summary>
    public partial class ErrorUserControl : WixInstallBA.EndUserControlBase
    {
        public ErrorUserControl()
        {
            InitializeComponent();
        }
    }
}
