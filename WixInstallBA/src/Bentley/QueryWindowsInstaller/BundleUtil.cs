/*
 * Holds registry key paths and value names as string constants, with no logic of its own; the hive
 * and the per-bundle subkey beneath these paths are left to whichever code opens them.
 */
using Microsoft.Win32;

namespace Bentley.QueryWindowsInstaller
{
    /// <summary>
    /// Gets Bundle related details.
    /// </summary>
    public static class BundleUtil
    {
        /// <summary>
        /// Registry key and value names read from per-bundle uninstall entries and Installer
        /// dependency records.
        /// </summary>
        internal const string UninstallRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Unlike the uninstall path, this one does not begin with SOFTWARE, so it is relative to
        /// whichever root key the caller opens.
        /// </summary>
        internal const string DependencyRegKey = @"Installer\Dependencies";
        internal const string DependentRegSubkeyName = "Dependents";
        internal const string UninstallRegDisplayName = "DisplayName";
        internal const string UninstallRegVersion = "DisplayVersion";
        internal const string UninstallRegUninstallCommand = "UninstallString";
        internal const string UninstallRegQuietUninstallCommand = "QuietUninstallString";
        internal const string UninstallRegParentDisplayName = "ParentDisplayName";
        internal const string UninstallRegDisplayicon = "DisplayIcon";
        /// <summary>
        /// Bundle-specific value names, kept under the same UninstallReg prefix as the display
        /// values above.
        /// </summary>
        internal const string UninstallRegBundlecachepath = "BundleCachePath";
        internal const string UninstallRegUpgradecode = "BundleUpgradeCode";
        internal const string UninstallRegAddoncode = "BundleAddonCode";
        internal const string UninstallRegBundletag = "BundleTag";
    }
}
