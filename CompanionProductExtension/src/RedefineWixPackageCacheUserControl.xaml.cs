using System.Windows;
using System.Windows.Controls;

namespace CompanionProductExtension
{
    /// <summary>
    /// Lets the user choose the folder of the package cache. Reached in the sequence, Next and
    /// Back walk it; opened from another page, both go back to that page.
    /// </summary>
    public partial class RedefineWixPackageCacheUserControl : WixInstallBA.UserControlBase
    {
        public RedefineWixPackageCacheUserControl()
        {
            InitializeComponent();
            PackageCacheFolder.Text = SetupModel.SafeStringVariable("BePackageCacheFolder");
        }

        protected override void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            SetupModel.SetStringVariable("BePackageCacheFolder", PackageCacheFolder.Text);
            if (!ReturnToOpeningPage(sender, e))
            {
                base.ButtonClick_PageChangeNext(sender, e);
            }
        }

        protected override void ButtonClick_PageChangeBack(object sender, RoutedEventArgs e)
        {
            if (!ReturnToOpeningPage(sender, e))
            {
                base.ButtonClick_PageChangeBack(sender, e);
            }
        }

        /// <summary>
        /// Goes back to the page this one was opened over; false, with nothing changed, when it
        /// was reached in the sequence.
        /// </summary>
        private bool ReturnToOpeningPage(object sender, RoutedEventArgs e)
        {
            Grid page = SetupView.CurrentPage;
            SetupView.ButtonClick_PageChange_ModalBack(sender, e);
            return SetupView.CurrentPage != page;
        }
    }
}
