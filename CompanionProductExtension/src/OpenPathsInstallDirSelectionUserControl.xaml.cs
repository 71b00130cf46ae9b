/*
 * Setup page where the user confirms the install directory and where, for a Modify, companion
 * products and features get their selectable state and messages. At construction it copies cached
 * ConfigurationDirectory, InstallDirectory and SharedConfigurationDirectory values into setup
 * variables, then fills the directory text box from InstallDirectory. When the DataContext
 * changes, the PlannedAction dependency property is bound to the model's PlannedAction, so each
 * change of that value runs OnPlannedActionChanged. That callback relabels the action button and
 * checks CompanionProductsList and CompanionProductFeatureList against the bundle's package
 * properties. The action button writes the text box back to InstallDirectory and moves to the
 * progress page, and it disables itself until the page's visibility changes during a Layout or
 * Modify.
 */
namespace CompanionProductExtension
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using WixInstallBA;

    using WixToolset.BootstrapperApplicationApi;

    using SetupPagesLib;
    using CompanionProductExtension;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;
    using System.Windows.Media;
    using EllipsePathControl;


    /// <summary>
    /// Interaction logic for OpenPathsInstallDirSelectionUserControl.xaml
    /// </summary>
    public partial class OpenPathsInstallDirSelectionUserControl : UserControlBase
    {

        /// <summary>
        /// Registered under the name "PlannedAction" with a default of Unknown. Its only job is to
        /// be bound to the model's PlannedAction, so that every change of the planned action runs
        /// OnPlannedActionChanged.
        /// </summary>
        public static readonly DependencyProperty PlannedActionProperty =
            DependencyProperty.Register("PlannedAction", typeof(LaunchAction), typeof(OpenPathsInstallDirSelectionUserControl), new PropertyMetadata(LaunchAction.Unknown, OnPlannedActionChanged));

        #region public methods
        /// <summary>
        /// The cache is read before InitializeComponent; it sets only setup variables and touches
        /// no named controls. The shield stays hidden until OnPlannedActionChanged shows it for
        /// Install or Modify.
        /// </summary>
        public OpenPathsInstallDirSelectionUserControl()
        {
            //get configration and install directories from cache if available when setup exits without initiatilzation
            GetValueFromInstallerOptionsCache();

        	// Required to initialize variables
            InitializeComponent();
            // This is read after GetValueFromInstallerOptionsCache has run, so a cached
            // InstallDirectory, when one exists, is what the user sees first.
            TextInstallDirectory.Text = WixInstallBA.SetupModel.SafeStringVariable("InstallDirectory");

            //Hide Shield Icon
            ShieldIcon.Visibility = Visibility.Collapsed;
            //Replace Shield icon with the Shield icon available in system
            BitmapImage shieldIcon = Util.GetSystemImage(System.Drawing.SystemIcons.Shield);
            // If the system shield image cannot be obtained, ShieldIcon keeps whatever source it
            // already had.
            if (shieldIcon != null)
                this.ShieldIcon.Source = shieldIcon;
        }

        //Set the install directory using base  product installer config option if available
        public void GetValueFromInstallerOptionsCache()
        {
            // Each of the three values is copied only when the cache returns a non-empty string,
            // so an empty or missing cache entry never clears a variable that is already set. Any
            // exception is swallowed, which keeps the values copied before the failure and skips
            // the rest.
            try
            {
                //configuration directory
                string configurationDirectory = WixInstallBA.SetupModel.GetValueFromInstallerOptionsCache("ConfigurationDirectory");
                if (!String.IsNullOrEmpty(configurationDirectory))
                    WixInstallBA.SetupModel.SetStringVariable("ConfigurationDirectory", configurationDirectory);

                //installation directory
                string installationDirectory = WixInstallBA.SetupModel.GetValueFromInstallerOptionsCache("InstallDirectory");
                if (!String.IsNullOrEmpty(installationDirectory))
                    WixInstallBA.SetupModel.SetStringVariable("InstallDirectory", installationDirectory);

                //shared configuration directory
                string sharedConfigurationDirectory = WixInstallBA.SetupModel.GetValueFromInstallerOptionsCache("SharedConfigurationDirectory");
                if (!String.IsNullOrEmpty(sharedConfigurationDirectory))
                    WixInstallBA.SetupModel.SetStringVariable("SharedConfigurationDirectory", sharedConfigurationDirectory);

            }
            catch { }

        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Only InstallDirectorySelectionPage_IsVisibleChanged re-enables this button, and only for
        /// Layout or Modify, so for other actions it stays disabled after one click.
        /// </summary>
        private void Button_ClickPageChangeInstall(object sender, RoutedEventArgs e)
        {
            //Disable ActionButton to prevent further clicks
            ActionButton.IsEnabled = false;
            // The text box value is committed before the page change, so the progress page sees
            // the directory as edited.
            WixInstallBA.SetupModel.SetStringVariable("InstallDirectory", TextInstallDirectory.Text);

            //Move on to the progress page
            WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }

        /// <summary>
        /// Returns without changing pages when no page named LicenseAcceptPage can be found.
        /// </summary>
        private void ButtonClick_PageChangeBackToLicenseAcceptPage(object sender, RoutedEventArgs e)
        {
            //Get the page instance by its name
            var page = WixInstallBA.SetupView.GetPageByName("LicenseAcceptPage");
            if (page is null)
            {
                return;
            }

            //Set the associated properties and the current page to the previous page
            WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, page, false);
        }

        /// <summary>
        /// Each DataContext change replaces the binding with one whose source is the new
        /// DataContext, so the control tracks PlannedAction on whatever model is current; the
        /// returned binding expression is discarded.
        /// </summary>
        private void OpenPathsInstallDirSelectionPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // set up the binding for the parent data context, to the useless property dependency
            var binding = new Binding
            {
                Path = new PropertyPath(nameof(WixInstallBA.SetupModel.PlannedAction)),
                Source = DataContext,
            };
            _ = SetBinding(PlannedActionProperty, binding);
        }

        /// <summary>
        /// Runs as the change callback of PlannedActionProperty, so it fires only when the bound
        /// value changes. It reads the action from WixInstallBA.SetupModel rather than from
        /// e.NewValue, and it returns at once when d is not this control type.
        /// </summary>
        static private void OnPlannedActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var instance = d as OpenPathsInstallDirSelectionUserControl;
                if (instance == null)
                {
                    return;
                }

                // These defaults are the enum names. Only the Install, Layout and Modify cases
                // replace them and write them to the button, so for any other action the button
                // text and tooltip keep their previous values.
                string actionName = WixInstallBA.SetupModel.PlannedAction.ToString();
                string toolTip = WixInstallBA.SetupModel.PlannedAction.ToString();

                switch (WixInstallBA.SetupModel.PlannedAction)
                {
                    case LaunchAction.Install:
                        actionName = Properties.Resources.ActionButtonName_Install;
                        toolTip = Properties.Resources.ActionButtonToolTip_Install;

                        // The shield is shown for Install and Modify; the Layout case does not
                        // touch its visibility.
                        instance.ShieldIcon.Visibility = Visibility.Visible;
                        instance.ActionButtonText.Text = actionName;
                        instance.ActionButton.ToolTip = toolTip;
                        break;
                    case LaunchAction.Layout:
                        actionName = Properties.Resources.ActionButtonName_Layout;
                        toolTip = Properties.Resources.ActionButtonToolTip_Layout;

                        instance.ActionButtonText.Text = actionName;
                        instance.ActionButton.ToolTip = toolTip;
                        break;
                    case LaunchAction.Modify:
                        actionName = Properties.Resources.ActionButtonName_Modify;
                        toolTip = Properties.Resources.ActionButtonToolTip_Modify;

                        instance.ShieldIcon.Visibility = Visibility.Visible;
                        instance.ActionButtonText.Text = actionName;
                        instance.ActionButton.ToolTip = toolTip;

                        // The back button to the license page is shown for a Modify only when
                        // setup is not in maintenance mode.
                        if (!WixInstallBA.SetupModel.IsMaintenanceMode)
                        {
                            instance.BackButton.Visibility = Visibility.Visible;
                        }
                        break;
                    default:
                        break;
                }

                // For Install or Repair, each entry in both companion lists whose feature reports
                // a major upgrade gets the upgrade message and has it made visible; entries
                // without an upgrade are left untouched.
                if (WixInstallBA.SetupModel.PlannedAction == LaunchAction.Install || WixInstallBA.SetupModel.PlannedAction == LaunchAction.Repair) { 

                    foreach (CompanionProductViewModel cpView in WixInstallBA.SetupViewModel.CompanionProductsList)
                    {
                        if (cpView.FeatureViewModel.IsPackageMajorUpgradeDetected)
                        {
                            cpView.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                            cpView.CompanionUpgradeMessageVisibility = true;
                        }
                    }

                    foreach (CompanionProductViewModel cpView in WixInstallBA.SetupViewModel.CompanionProductFeatureList)
                    {
                        if (cpView.FeatureViewModel.IsPackageMajorUpgradeDetected)
                        {
                            cpView.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                            cpView.CompanionUpgradeMessageVisibility = true;
                        }
                    }
                }
                // For a Modify, each companion product is handled in two steps. First its feature
                // selection is brought in line with the companion's selection. Then its
                // selectability and message are set from the machine state and from the bundle
                // package properties whose Package matches PackageID, compared without regard to
                // case.
                if (WixInstallBA.SetupModel.PlannedAction == LaunchAction.Modify)
                {
                    foreach (CompanionProductViewModel cpView in WixInstallBA.SetupViewModel.CompanionProductsList)
                    {
                        // A companion that is selected while its feature is not gets the feature,
                        // looked up by PackageID, marked both selected and checked; when no
                        // feature is mapped to that id, nothing changes. The reverse case, a
                        // selected feature with an unselected companion, is not touched here.
                        if (cpView.IsSelected && !cpView.FeatureViewModel.IsSelected)
                        {
                            FeatureViewModel fv = null;
                            if (WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(cpView.PackageID, out fv))
                            {
                                fv.IsSelected = true;
                            fv.IsChecked = true;
                            }
                        }
                        // Taken when the package is present on the machine. If either
                        // BootstrapperApplicationData or its property list is null, the companion
                        // keeps its current state.
                        if (cpView.FeatureViewModel.FeatureNodeMachineState.Present == true && WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                        {
                            foreach (var wixPackageProps in WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                            {
                                // Permanent is matched with Contains, so any value holding "no"
                                // counts. A present, non-permanent package stays selectable and
                                // selected and shows the uninstall message; the first matching
                                // entry ends the scan.
                                if (wixPackageProps.Package.Equals(cpView.PackageID, StringComparison.InvariantCultureIgnoreCase) && wixPackageProps.Permanent.Contains("no"))
                                {
                                    cpView.IsCompanionProductSelecatable = true;
                                    cpView.ErrorMessageVisibility = true;
                                    cpView.IsSelected = true;
                                    cpView.ErrorMessage = Properties.Resources.CompanionProduct_UninstallMessage;
                                    break;
                                }
                                // A present, permanent package is locked: it is made not
                                // selectable, deselected, and shown as already installed.
                                if (wixPackageProps.Package.Equals(cpView.PackageID, StringComparison.InvariantCultureIgnoreCase) && wixPackageProps.Permanent.Contains("yes"))
                                {
                                    cpView.IsCompanionProductSelecatable = false;
                                    cpView.ErrorMessageVisibility = true;
                                    cpView.IsSelected = false;
                                    cpView.ErrorMessage = Properties.Resources.CompanionProduct_AlreadyInstalled;
                                    break;
                                }

                            }
                        }
                        else if (cpView.FeatureViewModel.FeatureNodeMachineState.PackageState == WixToolset.BootstrapperApplicationApi.PackageState.Absent && WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                        {
                            // Reached only when Present is not true and the package state is
                            // Absent; a package in any other state is left as it is.
                            foreach (var wixPackageProps in WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                            {
                                if (wixPackageProps.Package.Equals(cpView.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // When Compressed contains "no", the companion is made
                                    // selectable without checking for the bundle file on disk. It
                                    // also gets the upgrade message if a major upgrade was
                                    // detected.
                                    if (wixPackageProps.Compressed.Contains("no"))
                                    {
                                        cpView.IsCompanionProductSelecatable = true;
                                        if (cpView.FeatureViewModel.IsPackageMajorUpgradeDetected)
                                        {
                                            cpView.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                                        cpView.CompanionUpgradeMessageVisibility = true;
                                        }
                                        break;
                                    }
                                    else if (System.IO.File.Exists(WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource")))
                                    {
                                        // Otherwise the existence of the bundle's original source
                                        // file decides. If it exists, a companion that was not
                                        // selectable becomes selectable and gets the upgrade
                                        // message when an upgrade applies; a companion that is
                                        // already selectable is left as it is.
                                        if (!cpView.IsCompanionProductSelecatable)
                                        {
                                            cpView.IsCompanionProductSelecatable = true;
                                            if (cpView.FeatureViewModel.IsPackageMajorUpgradeDetected)
                                            {
                                                cpView.CompanionUpgradeMessage = Properties.Resources.Companion_UpgradeMessage;
                                                cpView.CompanionUpgradeMessageVisibility = true;
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        // If the file is missing, only a companion that is
                                        // currently selectable is changed: it is deselected,
                                        // locked and given the bundle-not-available message. A
                                        // companion that is already locked keeps its existing
                                        // message, and the scan moves on to later entries.
                                        if (cpView.IsCompanionProductSelecatable)
                                        {
                                            // Example: for a WixBundleOriginalSource of
                                            // D:\media\bundle.exe, fileName is bundle.exe. The
                                            // file name and the full path are passed as the first
                                            // and second format arguments.
                                            string fileName = Path.GetFileName(WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));

                                            cpView.IsCompanionProductSelecatable = false;
                                            cpView.IsSelected = false;
                                            cpView.ErrorMessage = String.Format(Properties.Resources.CompanionProduct_BundleNotAvailable, fileName, WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                            cpView.ErrorMessageVisibility = true;
                                            break;
                                        }

                                    }
                                }
                            }

                        }

                    }

                    // The same steps run for CompanionProductFeatureList, but they use
                    // IsCompanionFeatureSelecatable and the CompanionFeature_ messages, and the
                    // absent-package branch sets no upgrade message.
                    foreach (CompanionProductViewModel cpView in WixInstallBA.SetupViewModel.CompanionProductFeatureList)
                    {
                        if (cpView.IsSelected && !cpView.FeatureViewModel.IsSelected)
                        {
                            FeatureViewModel fv = null;
                            if (WixInstallBA.SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(cpView.PackageID, out fv))
                            {
                                fv.IsSelected = true;
                                fv.IsChecked = true;
                            }
                        }
                        if (cpView.FeatureViewModel.FeatureNodeMachineState.Present == true && WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                        {
                            foreach (var wixPackageProps in WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                            {
                                if (wixPackageProps.Package.Equals(cpView.PackageID, StringComparison.InvariantCultureIgnoreCase) && wixPackageProps.Permanent.Contains("no"))
                                {
                                    cpView.IsCompanionFeatureSelecatable = true;
                                    cpView.ErrorMessageVisibility = true;
                                    cpView.IsSelected = true;
                                    cpView.ErrorMessage = Properties.Resources.CompanionFeature_UninstallMessage;
                                    break;
                                }
                                // This branch has no break, so the scan goes on through the
                                // remaining package entries.
                                if (wixPackageProps.Package.Equals(cpView.PackageID, StringComparison.InvariantCultureIgnoreCase) && wixPackageProps.Permanent.Contains("yes"))
                                {
                                    cpView.IsCompanionFeatureSelecatable = false;
                                    cpView.ErrorMessageVisibility = true;
                                    cpView.IsSelected = false;
                                    cpView.ErrorMessage = Properties.Resources.CompanionFeature_AlreadyInstalled;
                                }

                            }
                        }
                        else if (cpView.FeatureViewModel.FeatureNodeMachineState.PackageState == WixToolset.BootstrapperApplicationApi.PackageState.Absent && WixInstallBA.SetupModel.BootstrapperApplicationData != null && WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties != null)
                        {
                            foreach (var wixPackageProps in WixInstallBA.SetupModel.BootstrapperApplicationData.WixPackageProperties)
                            {
                                if (wixPackageProps.Package.Equals(cpView.PackageID, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // None of these three branches breaks either, so each entry
                                    // whose Package matches PackageID is applied in turn.
                                    if (wixPackageProps.Compressed.Contains("no"))
                                    {
                                        cpView.IsCompanionFeatureSelecatable = true;
                                    }
                                    else if (System.IO.File.Exists(WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource")))
                                    {
                                        if (!cpView.IsCompanionFeatureSelecatable)
                                        {
                                            cpView.IsCompanionFeatureSelecatable = true;
                                        }
                                    }
                                    else
                                    {
                                        if (cpView.IsCompanionFeatureSelecatable)
                                        {
                                            string fileName = Path.GetFileName(WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));

                                            cpView.IsCompanionFeatureSelecatable = false;
                                            cpView.IsSelected = false;
                                            cpView.ErrorMessage = String.Format(Properties.Resources.CompanionFeature_BundleNotAvailable, fileName, WixInstallBA.SetupModel.SafeStringVariable("WixBundleOriginalSource"));
                                            cpView.ErrorMessageVisibility = true;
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
                // Any exception in the callback is logged at error level through the engine and
                // not rethrown, so the page stays up with whatever updates were made before the
                // failure.
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, $"Exception: LicenseAcceptUserControl IsLaunchActionChanged:{ex.Message}");
            }
        }

        private void InstallDirectorySelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only Layout and Modify re-enable the action button on a visibility change in either
            // direction, so a user who returns to this page can run the action again; for Install
            // the button stays disabled.
            if (WixInstallBA.SetupModel.PlannedAction == LaunchAction.Layout || WixInstallBA.SetupModel.PlannedAction == LaunchAction.Modify)
            {
                //Re-enable ActionButton as user have returned back to the Installation/Layout location selection page.
                ActionButton.IsEnabled = true;
            }

        }
        #endregion

    }
}
