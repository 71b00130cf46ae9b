/*
 * Base class for the setup pages. It forwards navigation, cancel and close clicks to the shared
 * SetupView, which performs them. It also handles Browse buttons by writing a picked folder or
 * file into the TextBox held in the clicked button's Tag, and opens the license document. Its
 * static properties give every page the same model, view model and view, and its virtual members
 * let a page override a click or react to its page animation.
 */
namespace WixInstallBA
{
	using System.Collections.Generic;
	using System.IO;
	using System.Windows;
    using System.Windows.Controls;
	using System.Windows.Forms;
	using WixToolset.BootstrapperApplicationApi;
	using global::WixInstallBA.Properties;
    using WixInstallBAUserControls;

    public class UserControlBase : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so one list is shared by every page instance.
        /// </summary>
        protected static List<ResourceDictionary> s_resourceDictioanry;
        protected static SetupModel SetupModel => WixInstallBA.SetupModel;
        protected static SetupViewModel SetupViewModel => WixInstallBA.SetupViewModel;
        protected static SetupView SetupView => WixInstallBA.SetupView;
        public override void EndInit()
        {
            base.EndInit();
        }

        protected virtual void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            SetupView.ButtonClick_PageChange_Next(sender, e);
        }

        protected virtual void ButtonClick_PageChangeBack(object sender, RoutedEventArgs e)
        {
            SetupView.ButtonClick_PageChange_Back(sender, e);
        }

        /// <summary>
        /// The clicked button's Tag must hold the target TextBox; otherwise nothing happens. The
        /// dialog opens at the TextBox's current text, and cancelling leaves the text unchanged.
        /// </summary>
        protected virtual void ButtonClick_BrowseFolder(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.Button button) ||
                !(button.Tag is System.Windows.Controls.TextBox))
            {
                return;
            }

            System.Windows.Controls.TextBox textBox = button.Tag as System.Windows.Controls.TextBox;
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                dialog.SelectedPath = textBox.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox.Text = dialog.SelectedPath;
                }

                // Re-focus the Browse button in case we're using modern "theme"
                button.Focus();
            }
        }

        /// <summary>
        /// Uses the same Tag contract as ButtonClick_BrowseFolder. The filter is built from a
        /// resource format with *.msi and *.exe, and the dialog opens in the bundle's layout
        /// directory.
        /// </summary>
        protected void ButtonClick_BrowseFile(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.Button button) ||
                !(button.Tag is System.Windows.Controls.TextBox))
            {
                return;
            }

            System.Windows.Controls.TextBox textBox = button.Tag as System.Windows.Controls.TextBox;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "*.msi";
            dialog.Filter = string.Format(global::WixInstallBA.Properties.Resources.OpenDialogFilter, "*.msi", "*.exe");
            dialog.InitialDirectory = SetupModel.LayoutDirectory;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox.Text = dialog.FileName;
            }

            dialog.Dispose();
        }

        protected virtual void ButtonClick_CancelApplication(object sender, RoutedEventArgs e)
        {
            SetupView.ButtonClick_CancelApplication(sender, e);
        }
        protected virtual void ButtonClick_PageChange_ProgressPage(object sender, RoutedEventArgs e)
        {
            SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        /// <summary>
        /// The modalPage argument is not passed on, and comesFromRight is always true here.
        /// </summary>
        protected virtual void ButtonClick_PageChange_ModalBack(object sender, RoutedEventArgs e, Grid modalPage)
        {
            SetupView.ButtonClick_PageChange_ModalBack(sender, e, true);
        }

        protected virtual void ButtonClick_PageChange_ModalBack(object sender, RoutedEventArgs e, Grid modalPage, bool comesFromRight)
        {
            SetupView.ButtonClick_PageChange_ModalBack(sender, e, comesFromRight);
        }

        /// <summary>
        /// modalPage is passed on with false as the last argument.
        /// </summary>
        protected virtual void ButtonClick_PageChange_Modal(object sender, RoutedEventArgs e, Grid modalPage)
        {
            SetupView.ButtonClick_PageChange_Modal(sender, e, modalPage, false);
        }

        protected virtual void ButtonClick_CloseApplication(object sender, RoutedEventArgs e)
        {
            SetupView.ButtonClick_CloseApplication(sender, e);
        }

        /// <summary>
        /// Virtual no-op hook a page can override to act when it starts animating into view.
        /// </summary>
        public virtual void PageAnimatingToVisible()
        {
            // do nothing...
        }

        public virtual void PageAnimatingToHide()
        {
            // do nothing...
        }

        /// <summary>
        /// Opens the EULA from the extracted temp folder. When BeBundleCulture is set and a copy
        /// exists in that culture's subfolder, such as &lt;temp&gt;\de-DE\&lt;eula&gt;, that copy
        /// is used instead. A missing file returns silently, and any failure to start it is
        /// swallowed.
        /// </summary>
        protected void LaunchLicenseAgreementDocument(object sender)
        {
            // Launch the license agreement
            string path = Path.Combine(SetupModel.SafeStringVariable("WixExtractedTempFolder"), SetupModel.SafeStringVariable("BeEulaFileName"));
            string bundleCulture = SetupModel.SafeStringVariable("BeBundleCulture");
            if (!string.IsNullOrEmpty(bundleCulture))
            {
                string cultureFilePath = Path.Combine(Path.Combine(SetupModel.SafeStringVariable("WixExtractedTempFolder"), bundleCulture), SetupModel.SafeStringVariable("BeEulaFileName"));
                if (File.Exists(cultureFilePath))
                {
                    path = cultureFilePath;
                }
            }
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch { }
        }
    }
}
