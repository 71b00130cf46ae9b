/*
 * Manages the page where companion products and companion features are chosen. When the page gets
 * its data context, it syncs mapped feature view models with the detected machine state. It also
 * binds the PlannedAction dependency property, so each change of planned action runs
 * OnPlannedActionChanged. That callback shows upgrade notices for install and repair. For modify,
 * it decides per item whether the item can be selected, based on machine state, the package's
 * Permanent and Compressed properties and whether the original bundle file exists. Ticking a
 * product that isn't installed splices its secondary pages into the active UI sequence after the
 * current page; unticking removes them.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WixInstallBA;
using CompanionProductExtension.Properties;
using WixToolset.BootstrapperApplicationApi;
using System.IO;
using BootstrapperApplicationDataWixPackageProperties = Bentley.InstallFramework.Common.BootstrapperApplicationDataWixPackageProperties;

namespace CompanionProductExtension
{
    /// <summary>
    /// Interaction logic for OpenPathsProductSelectionUserControl.xaml
    /// </summary>
    public partial class OpenPathsProductSelectionUserControl : UserControlBase
    {
        #region OpenPathsProductSelectionUserControl
        /// <summary>
        /// OpenPathsProductSelectionUserControl
        /// </summary>
        public OpenPathsProductSelectionUserControl()
        {
            InitializeComponent();
        }
        #endregion

        #region OpenPathsProductSelectionPage_DataContextChanged
        /// <summary>
        /// OpenPathsProductSelectionPage_DataContextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenPathsProductSelectionPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // For install, modify and repair, each companion product's mapped feature entry starts
            // out selected and checked exactly when that feature is already present on the
            // machine. The page therefore opens showing the current machine state rather than a
            // default. The window gives its DataContext once detect has found that state.
            if (WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Install ||
                WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Modify ||
                WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Repair
                )
            {
                // Feature entries are found in FeatureIdToFeatureViewModelMap by the product's
                // PackageID, and products with no entry are skipped. The presence state is read
                // from item.FeatureViewModel, while the flags are written to the map's entry.
                foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
                {
                    if (WixInstallBA.WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(item.PackageID, out FeatureViewModel featureViewModel))
                    {
                        featureViewModel.IsSelected = item.FeatureViewModel.FeatureNodeMachineState.Present;
                        featureViewModel.IsChecked = item.FeatureViewModel.FeatureNodeMachineState.Present;
                    }
                }
            }

            // Each time the data context changes, this binding is rebuilt so that the
            // PlannedAction dependency property follows the new context's PlannedAction.
            // SetBinding replaces the previous binding. Every change of value then runs
            // OnPlannedActionChanged.
            var plannedActionBinding = new System.Windows.Data.Binding
            {
                Path = new System.Windows.PropertyPath("PlannedAction"),
                Source = DataContext
            };
            SetBinding(PlannedActionProperty, plannedActionBinding);
        }
        #endregion

        #region PlannedActionProperty_OnPlannedActionChanged
        /// <summary>
        /// PlannedActionProperty DependencyProperty
        /// </summary>
        public static readonly DependencyProperty PlannedActionProperty = DependencyProperty.Register("PlannedAction", typeof(LaunchAction), typeof(OpenPathsProductSelectionUserControl),
       new PropertyMetadata(LaunchAction.Unknown, new PropertyChangedCallback(OnPlannedActionChanged)));

        /// <summary>
        /// OnPlannedActionChanged
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnPlannedActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and reads the planned action from SetupModel rather than from
            // e.NewValue. Any exception is logged and stops processing of the remaining items,
            // leaving changes already made in place.
            try
            {
                // The instance itself isn't used past this type check; all work goes to the shared
                // view model lists.
                if (d is OpenPathsProductSelectionUserControl )
                {
                    // Install and repair only add the upgrade notice to items whose package has a
                    // major upgrade detected. They never hide or clear a notice shown earlier.
                    if (WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Install
                        || WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Repair)
                    {
                        foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
                        {
                            if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                            {
                                item.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                                item.CompanionUpgradeMessageVisibility = true;
                            }
                        }
                        // CompanionProductFeatureList gets the same treatment as
                        // CompanionProductsList.
                        foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductFeatureList)
                        {
                            if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                            {
                                item.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                                item.CompanionUpgradeMessageVisibility = true;
                            }
                        }

                    }
                    // Modify runs two passes of the same shape: one over companion products,
                    // setting IsCompanionProductSelecatable, and one over companion features,
                    // setting IsCompanionFeatureSelecatable.
                    if (WixInstallBA.WixInstallBA.SetupModel.PlannedAction == LaunchAction.Modify)
                    {

                        foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
                        {
                            // An item the user selected whose own feature view model isn't
                            // selected gets its mapped feature entry selected and checked, so the
                            // feature tree agrees with the item.
                            if (item.IsSelected && !item.FeatureViewModel.IsSelected)
                            {
                                if (WixInstallBA.WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(item.PackageID, out FeatureViewModel featureViewModel))
                                {
                                    featureViewModel.IsSelected = true;
                                    featureViewModel.IsChecked = true;
                                }
                            }
                            // Items whose feature is neither Present nor in PackageState.Absent
                            // keep their current flags and messages.
                            if (item.FeatureViewModel.FeatureNodeMachineState.Present)
                            {
                                if (WixInstallBA.WixInstallBA.SetupModel?.BootstrapperApplicationData?.WixPackageProperties != null)
                                {
                                    // Package properties are matched to the item by package id,
                                    // ignoring case, and a matching rule ends the search.
                                    foreach (BootstrapperApplicationDataWixPackageProperties property in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                                    {
                                        if (property.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                        {

                                            // Permanent is tested with Contains, and "no" is
                                            // tested first. A non-permanent installed package
                                            // stays selectable and selected, with the uninstall
                                            // notice. A permanent one is made unselectable and
                                            // deselected, with the already-installed notice.
                                            if (property.Permanent.Contains("no"))
                                            {
                                                item.IsCompanionProductSelecatable = true;
                                                item.ErrorMessageVisibility = true;
                                                item.IsSelected = true;
                                                item.ErrorMessage = CompanionProductExtension.Properties.Resources.CompanionProduct_UninstallMessage;
                                                break;
                                            }
                                            if (property.Permanent.Contains("yes"))
                                            {
                                                item.IsCompanionProductSelecatable = false;
                                                item.ErrorMessageVisibility = true;
                                                item.IsSelected = false;
                                                item.ErrorMessage = Properties.Resources.CompanionProduct_AlreadyInstalled;
                                                break;
                                            }
                                        }
                                    } 
                                }
                            }
                            else if (item.FeatureViewModel.FeatureNodeMachineState.PackageState == PackageState.Absent)
                            {
                                if (WixInstallBA.WixInstallBA.SetupModel?.BootstrapperApplicationData?.WixPackageProperties != null)
                                {
                                    foreach (BootstrapperApplicationDataWixPackageProperties property in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                                    {
                                        if (property.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // A package whose Compressed value contains "no" is
                                            // made selectable without any file check. Its upgrade
                                            // notice is added if a major upgrade was detected.
                                            if (property.Compressed.Contains("no"))
                                            {
                                                item.IsCompanionProductSelecatable = true;
                                                if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                                                {
                                                    item.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                                                    item.CompanionUpgradeMessageVisibility = true;
                                                }
                                                break;
                                            }
                                            else if (File.Exists(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource")))
                                            {
                                                // Any other Compressed value needs the file named by
                                                // Burn's WixBundleOriginalSource variable, the path
                                                // the bundle originally ran from. When that file
                                                // exists, the item is re-enabled only if it was
                                                // disabled, and only then does it get the upgrade
                                                // notice.
                                                if (!item.IsCompanionProductSelecatable)
                                                {
                                                    item.IsCompanionProductSelecatable = true;
                                                    if (item.FeatureViewModel.IsPackageMajorUpgradeDetected)
                                                    {
                                                        item.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                                                        item.CompanionUpgradeMessageVisibility = true;
                                                    }
                                                }
                                                break;
                                            }
                                            else
                                            {
                                                // With the bundle file missing, an item that is
                                                // still selectable is disabled and deselected. Its
                                                // error message gets the file name, for example
                                                // "setup.exe", and the full path as the two format
                                                // arguments. An item already disabled is left as it
                                                // is.
                                                if (item.IsCompanionProductSelecatable)
                                                {
                                                    string file = Path.GetFileName(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                                    item.IsCompanionProductSelecatable = false;
                                                    item.IsSelected = false;
                                                    item.ErrorMessage = string.Format(Properties.Resources.CompanionProduct_BundleNotAvailable, file, WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                                    item.ErrorMessageVisibility = true;
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                }
                                
                            }

                        }
                        // The feature pass repeats the product pass with the feature notices.
                        // However, its absent branch adds no upgrade notices, and its property
                        // loop doesn't stop at a match, so each entry with this package id is
                        // applied in turn.
                        foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductFeatureList)
                        {

                            if (item.IsSelected && !item.FeatureViewModel.IsSelected)
                            {
                                if (WixInstallBA.WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(item.PackageID, out FeatureViewModel featureViewModel))
                                {
                                    featureViewModel.IsSelected = true;
                                    featureViewModel.IsChecked = true;
                                }
                            }


                            if (item.FeatureViewModel.FeatureNodeMachineState.Present)
                            {
                               
                                if (WixInstallBA.WixInstallBA.SetupModel?.BootstrapperApplicationData?.WixPackageProperties != null)
                                {
                                    foreach (BootstrapperApplicationDataWixPackageProperties property in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                                    {
                                        if (property.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                        {

                                            // Same Permanent rule as the product pass, using the
                                            // feature notices.
                                            if (property.Permanent.Contains("no"))
                                            {
                                                item.IsCompanionFeatureSelecatable = true;
                                                item.ErrorMessageVisibility = true;
                                                item.IsSelected = true;
                                                item.ErrorMessage = Properties.Resources.CompanionFeature_UninstallMessage;
                                                break;
                                            }
                                            if (property.Permanent.Contains("yes"))
                                            {
                                                item.IsCompanionFeatureSelecatable = false;
                                                item.ErrorMessageVisibility = true;
                                                item.IsSelected = false;
                                                item.ErrorMessage = Properties.Resources.CompanionFeature_AlreadyInstalled;
                                            }
                                        }

                                    } 
                                }
                                
                            }
                            else if(item.FeatureViewModel.FeatureNodeMachineState.PackageState == PackageState.Absent)
                            {
                                if (WixInstallBA.WixInstallBA.SetupModel?.BootstrapperApplicationData?.WixPackageProperties != null)
                                {
                                    foreach (BootstrapperApplicationDataWixPackageProperties property in WixInstallBA.WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                                    {
                                        if (property.Package.Equals(item.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Compressed "no" enables the feature without checking
                                            // for the bundle file.
                                            if (property.Compressed.Contains("no"))
                                            {
                                                item.IsCompanionFeatureSelecatable = true;
                                            }
                                            else if (File.Exists(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource")))
                                            {
                                                if (!item.IsCompanionFeatureSelecatable)
                                                {
                                                    item.IsCompanionFeatureSelecatable = true;
                                                }
                                            }
                                            else
                                            {
                                                // Only a still-selectable feature is disabled,
                                                // deselected and given the bundle-missing notice
                                                // with the file name and full path.
                                                if (item.IsCompanionFeatureSelecatable)
                                                {
                                                    string file = Path.GetFileName(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                                    item.IsCompanionFeatureSelecatable = false;
                                                    item.IsSelected = false;
                                                    item.ErrorMessage = string.Format(Properties.Resources.CompanionFeature_BundleNotAvailable, file, WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                                    item.ErrorMessageVisibility = true;
                                                }
                                            }

                                        }
                                    } 
                                }

                            }

                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Only the exception message goes to the engine log; nothing is shown on the page.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Exception: CompanionProductSelectionUserControl IsLaunchActionChanged:" + ex.Message);
            }

        }

        #endregion
        #region CompanionProductCheckBox_Click
        /// <summary>
        /// displaying secondary ui sequnece based on the selectedcompanion product
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompanionProductCheckBox_Click(object sender, RoutedEventArgs e)
        {

            // Only a CheckBox sender is handled. Its DataContext is the companion product the box
            // is bound to.
            if (!(sender is CheckBox chkbox))
            {
                return;
            }

            CompanionProductViewModel clickedProduct = chkbox.DataContext as CompanionProductViewModel;

            // Every product with the same CheckBoxContent is processed. Items with no secondary
            // sequence name, or whose name matches no secondary sequence's Action, are skipped.
            foreach (CompanionProductViewModel item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
            {

                if (item.CheckBoxContent == clickedProduct.CheckBoxContent)
                {
                    if (string.IsNullOrEmpty(clickedProduct.SecSeqName))
                    {
                        continue;
                    }

                    SecondarySequence secondarySequence = WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.SecondarySequences.Find(scSeq => (scSeq.Action == clickedProduct.SecSeqName));
                    if (secondarySequence == null)
                    {
                        continue;
                    }

                    // A product with no entry in FeatureIdToFeatureViewModelMap leaves the
                    // sequence untouched.
                    if (WixInstallBA.WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(item.PackageID, out FeatureViewModel featureViewModel))
                    {
                        // The active sequence is edited only for products whose feature isn't
                        // present on the machine, so installed products never add or remove pages.
                        if (!featureViewModel.FeatureNodeMachineState.Present)
                        {
                            // The active UI sequence is the one whose Action equals the planned
                            // action's enum name. Its Sequence is a comma-separated list of page
                            // names and is changed in place.
                            UISequence uiSequence = WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.UISequences.Find(scSeq => (scSeq.Action == WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString()));
                            if (!chkbox.IsChecked.Value)
                            {
                                // Unticking deletes the comma plus the secondary sequence text
                                // wherever it occurs: "A,Sel,X,B" with secondary "X" becomes
                                // "A,Sel,B".
                                string strSequence = uiSequence.Sequence;
                                uiSequence.Sequence = strSequence.Replace("," + secondarySequence.Sequence, "");
                                WixInstallBA.WixInstallBA.SetupView.UpdateUISequenceItems(uiSequence);
                            }
                            else
                            {
                                // Ticking inserts the secondary sequence right after the first
                                // occurrence of the current page's name: current page "Sel" in
                                // "A,Sel,B" with secondary "X" gives "A,Sel,X,B".
                                // UpdateUISequenceItems then rebuilds the page order from the
                                // edited string.
                                string strSequence = uiSequence.Sequence;
                                string sPageName = WixInstallBA.WixInstallBA.SetupView.CurrentPage.Name;
                                int index = strSequence.IndexOf(sPageName) + sPageName.Length;
                                uiSequence.Sequence = strSequence.Insert(index, "," + secondarySequence.Sequence);
                                WixInstallBA.WixInstallBA.SetupView.UpdateUISequenceItems(uiSequence);

                            }
                        }
                    }

                }
            }
        }
        #endregion

        #region ButtonClick_PageChange_Cancel
        /// <summary>
        /// button Click Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
           // Cancel goes through the shared setup view, as on the license page.
           WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }
        #endregion

        #region ButtonClick_PageChangeBackToLicenseAcceptPage
        /// <summary>
        /// Navigate back to the license accept page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClick_PageChangeBackToLicenseAcceptPage(object sender, RoutedEventArgs e)
        {
            // Back uses the same modal page change as the license page's own buttons, but passes
            // false instead of true as the last argument.
            Grid nextPage = WixInstallBA.WixInstallBA.SetupView.GetPageByName("LicenseAcceptPage");
            if (nextPage == null)
            {
                return;
            }
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, nextPage, false);
        }
        #endregion

        #region OpenPathsProductSelectionPage_IsVisibleChanged
        /// <summary>
        /// OpenPathsProductSelectionPage_IsVisibleChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenPathsProductSelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
    }



}
