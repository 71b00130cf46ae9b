namespace CompanionProductExtension
{
    /// <summary>
    /// The warnings raised before applying, with the choices they allow.
    /// </summary>
    public partial class WarningUserControl : WixInstallBA.UserControlBase
    {
        public WarningUserControl()
        {
            InitializeComponent();
        }
    }
}
