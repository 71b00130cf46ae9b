using System.Windows;

namespace CompanionProductExtension
{
    /// <summary>
    /// Lets the user choose the folder of the package cache.
    /// </summary>
    public partial class RedefineWixPackageCacheUserControl : WixInstallBA.UserControlBase
    {
        public RedefineWixPackageCacheUserControl()
        {
            InitializeComponent();
        }

        protected override void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("BePackageCacheFolder", PackageCacheFolder.Text);
            base.ButtonClick_PageChangeNext(sender, e);
        }
    }
}
