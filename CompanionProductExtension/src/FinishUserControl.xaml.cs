namespace CompanionProductExtension
{
    /// <summary>
    /// The page shown when the action has been applied.
    /// </summary>
    public partial class FinishUserControl : WixInstallBA.EndUserControlBase
    {
        public FinishUserControl()
        {
            InitializeComponent();
        }
    }
}
