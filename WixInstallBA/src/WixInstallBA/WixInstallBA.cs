namespace WixInstallBA
{
    using System;
    using WixToolset.BootstrapperApplicationApi;

    public interface IBeBootstrapperApplication
    {
        void Register(IDefaultBootstrapperApplication baApplication);
    }

    /// <summary>
    /// Bit flags, so states combine, e.g. Optional | Selected = 6.
    /// </summary>
    [Flags]
    public enum FeatureNodeStateAttributes : short
    {
        SelectionEnabled = 1,
        Optional = 2,
        Selected = 4,
        Visible = 8,
        Expanded = 16
    };

    public interface IBeTestAutomationApplication
    {
        void StartAutomation(WixInstallBA wixinstallba, string filePath);
    }

    public enum BentleyBundleBuildType
    {
        None,           // Default value for this Bundle Variable
        WorkInProgress,    // Intended for Work In Progress builds such as Nightly or CI PR builds
        Beta,           // Intended for Beta builds
        Release,        // Intended for Release builds
    }

    public enum BentleyBuildType
    {
        Unknown,
        Beta,           // Intended for Beta builds
        Release,        // Intended for Release builds
    }

    public enum HelpDocumentType
    {
        Chm,
        Htm,
        Zip,
        None
    }

    /// <summary>
    /// Member names are written to and parsed from export JSON, so renaming breaks existing files.
    /// </summary>
    public enum FeatureTreeNodeState
    {
        Unchecked,
        Checked,
        CheckedPartially
    }

    public enum RegistryViewX
    {
        None, X86, X64
    }

    public enum DownloadState
    {
        Success,
        Copying,//v1 payload caching function in progress
        Downloading,
        Retry,//Retry to download on failure
        Failed//Cancel Retry and fail
    }

    /// <summary>
    /// Ordered from creation through detect to apply results; DownloadFailed and CachingFailed
    /// apply only to patch acquisition.
    /// </summary>
    public enum InstallState
    {
        Initializing,           // BootstrapperApplication class has been created, about to detect and parse configuration
        DetectedAbsent,         // Detect State : Absent
        DetectedPresent,        // Detect State : Present
        DetectedNewer,          // Detect State : Newer
        DetectedAnotherBuildType,// Detect State : Beta build on top of Release or vice versa
        Applying,               // Applying is running on background thread
        Applied,                // ApplyComplete received successfully
        DownloadFailed,         // Occurs only if patch acquisition failed
        CachingFailed,          // Occurs only if patch acquisition was successfull but patch failed to cache
        Failed,                 // Detect Or ApplyComplete event failed to complete
    }

    public enum FeaturePackageType
    {
        Unknown,
        Exe,
        Msi,
        MsiFeature,
        Msp
    }

    public delegate void FeatureStateChanged(object sender, EventArgs e);
    public delegate void BundlePropertyChanged(object sender, string propertyName, string propertyValue);
    public delegate void InstallStateChanged(object sender, EventArgs e);
    public delegate void LaunchActionChanged(object sender, LaunchAction e);
    public delegate void LayoutSettingsSaveEvent(object sender, EventArgs e);
    public delegate void BeforePlanComplete(object sender, Result result);
    public delegate void BeStartTestAutomation(object sender, String mode);
}
