/*
 * Drives the license acceptance page of the setup wizard. The constructor fills a three-part
 * agreement sentence from a resource string, and the checkbox and visibility handlers decide when
 * Next is enabled. The button handlers route navigation through the shared
 * WixInstallBA.WixInstallBA.SetupView: moving to the next page, opening a named page such as the
 * maintenance or package cache page, or cancelling. Before moving on, the configure buttons load
 * the page sequence to follow. That is either the primary sequence named after the planned launch
 * action or a secondary sequence tied to a companion product.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using WixToolset.BootstrapperApplicationApi;
using WixInstallBA;

namespace CompanionProductExtension
{
    /// <summary>
    /// Interaction logic for LicenseAcceptUserControl.xaml
    /// </summary>
    public partial class LicenseAcceptUserControl : UserControlBase
    {
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel is handled by the shared setup view, so this page keeps no cancel logic of
            // its own.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }

        #region LicenseAcceptUserControl
        /// <summary>
        /// LicenseAcceptUserControl
        /// </summary>
        public LicenseAcceptUserControl()
        {
            InitializeComponent();

            // Hidden, unlike Collapsed, keeps the button's layout space, so surrounding controls
            // don't shift; nothing in this class shows it again.
            MainApplicationConfigureButton.Visibility = System.Windows.Visibility.Hidden;
            string agreementTitle = Properties.Resources.AcceptCheckBoxCompanionApp_Title;

            if (!string.IsNullOrEmpty(agreementTitle))
            {
                char[] delimiterChars = { '{', '}' };
                string[] titleParts = agreementTitle.Split(delimiterChars);
                // Split returns at least one element for a non-empty string, so this branch always
                // runs.
                if (titleParts.Length > 0)
                {
                    LicensingAgreement_Text1.Text = titleParts[0];
                }
                if (titleParts.Length > 1)
                {
                    try
                    {
                        // Only the Name attribute of the fragment's root element is used. A
                        // fragment that fails to parse falls into the empty catch, and the
                        // hyperlink text stays unchanged.
                        var doc = new System.Xml.XmlDocument();
                        doc.LoadXml(titleParts[1]);
                        if (doc.DocumentElement != null)
                        {
                            LicensingAgreement_HyperLink.Text = doc.DocumentElement.GetAttribute("Name");
                        }
                    }
                    catch
                    {
                    }

                }
                if (titleParts.Length > 2)
                {
                    LicensingAgreement_Text2.Text = titleParts[2];
                }
                
            }

        }
        #endregion

        #region LicensingAgreement_HyperLink_MouseDown
        /// <summary>
        /// LicensingAgreement_HyperLink_MouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LicensingAgreement_HyperLink_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Mouse and keyboard activation share one launcher, so both open the same document.
            LaunchLicenseAgreementDocument(sender);
        }
        #endregion

        #region LicensingAgreement_HyperLink_KeyDown
        /// <summary>
        /// LicensingAgreement_HyperLink_KeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LicensingAgreement_HyperLink_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space and Enter make the text link usable from the keyboard; other keys are ignored.
            if (e.Key == System.Windows.Input.Key.Space || e.Key == System.Windows.Input.Key.Enter)
            {
                LaunchLicenseAgreementDocument(sender);
            }
        }
        #endregion

        #region MainApplicationConfigureButton_Click
        /// <summary>
        /// MainApplicationConfigureButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainApplicationConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes forward with ButtonClick_PageChangeNext directly, without loading a sequence
            // first as ButtonClick_MainConfigureButton does.
            ButtonClick_PageChangeNext(sender, e);
        }
        #endregion

        #region EulaAcceptedCheckBox_Click
        /// <summary>
        /// EulaAcceptedCheckBox_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EulaAcceptedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox chkbox))
            {
                return;
            }
            // Next follows the checkbox both ways, so unticking the agreement disables it again.
            NextButton.IsEnabled = chkbox.IsChecked.Value;
        }
        #endregion

        #region Button_ClickConfigureSelectedProduct
        /// <summary>
        /// Button_ClickConfigureSelectedProduct
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_ClickConfigureSelectedProduct(object sender, RoutedEventArgs e)
        {

            Button button = sender as Button;

            CompanionProductViewModel clickedProduct = button.DataContext as CompanionProductViewModel;

            // Products are matched by CheckBoxContent, not by reference, and the first match ends
            // the loop whether or not a sequence was found.
            foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
            {

                if (item.CheckBoxContent == clickedProduct.CheckBoxContent)
                {
                    if (string.IsNullOrEmpty(clickedProduct.SecSeqName))
                    {
                        break;
                    }

                    // The product's SecSeqName is looked up against each secondary sequence's
                    // Action. An empty name or no match leaves the page where it is.
                    SecondarySequence secondarySequence = WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.SecondarySequences.Find(scSeq => (scSeq.Action == clickedProduct.SecSeqName));
                    if (secondarySequence == null)
                    {
                        break;
                    }

                    // The secondary sequence is loaded first, so the page change that follows runs
                    // with the product's pages already in place.
                    WixInstallBA.WixInstallBA.SetupView.UpdateSecondaryProductUISequenceItems(secondarySequence);
                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Next(sender, e);
                    break;

                }
            }
            
        }
        #endregion

        #region LicenseAcceptPage_IsVisibleChanged
        /// <summary>
        /// LicenseAcceptPage_IsVisibleChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LicenseAcceptPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // For Layout and Modify, the agreement checkbox isn't needed to continue. The event
            // fires on both show and hide; for other actions Next stays as the checkbox set it.
            if (WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Layout
                || WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Modify)
            {
                NextButton.IsEnabled = true;
            }
        }
        #endregion

        #region ButtonClick_PageChangeMaintenancePage
        /// <summary>
        /// Navigate to the RemoveAll Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_PageChangeMaintenancePage(object sender, RoutedEventArgs e)
        {
            // GetPageByName returns null when the layout has no page of that name, and the click
            // then does nothing.
            Grid nextPage = WixInstallBA.WixInstallBA.SetupView.GetPageByName("MaintenancePage");
            if (nextPage == null)
            {
                return;
            }
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, nextPage, true);
        }
        #endregion

        #region ButtonClick_MainConfigureButton
        /// <summary>
        /// Main Configure Click Action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_MainConfigureButton(object sender, RoutedEventArgs e)
        {
            // The primary sequence is chosen by the planned action's enum name, for example
            // "Install" or "Modify", and is loaded before moving to the next page.
            WixInstallBA.WixInstallBA.SetupView.UpdatePrimaryUISequence(WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString());
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Next(sender, e);    
        }
        #endregion

        #region ButtonClick_PageChange_PackageCacheLocation
        /// <summary>
        /// Navigate to the package cache location page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_PageChange_PackageCacheLocation(object sender, RoutedEventArgs e)
        {
            // Same lookup-then-modal navigation as the maintenance button, aimed at the package
            // cache page.
            Grid nextPage = WixInstallBA.WixInstallBA.SetupView.GetPageByName("RedefineWixPackageCachePage");
            if (nextPage == null)
            {
                return;
            }
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, nextPage, true);
        }
        #endregion
    }
}
