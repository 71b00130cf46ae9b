namespace WixInstallBA.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WixInstallBA.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toast Title.
        /// </summary>
        public static string AdditionalRequirementsNeeded_Comment {
            get {
                return ResourceManager.GetString("AdditionalRequirementsNeeded_Comment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toast Title.
        /// </summary>
        public static string AlreadyInstalled_Comment {
            get {
                return ResourceManager.GetString("AlreadyInstalled_Comment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse for the install directory.
        /// </summary>
        public static string BrowseButton_ToolTip {
            get {
                return ResourceManager.GetString("BrowseButton_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized product title.
        /// </summary>
        public static string Bundle_Title {
            get {
                return ResourceManager.GetString("Bundle_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized product title followed by {0}.
        /// </summary>
        public static string Bundle_Title_With_Update_Number {
            get {
                return ResourceManager.GetString("Bundle_Title_With_Update_Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string CancelButton_Title {
            get {
                return ResourceManager.GetString("CancelButton_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancels the installation.
        /// </summary>
        public static string CancelButton_ToolTip {
            get {
                return ResourceManager.GetString("CancelButton_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string CloseButton_ToolTip {
            get {
                return ResourceManager.GetString("CloseButton_ToolTip", resourceCulture);
            }
        }
        
        public static string CompanionFeatures_CompanionApp_Type {
            get {
                return ResourceManager.GetString("CompanionFeatures_CompanionApp_Type", resourceCulture);
            }
        }
        
        public static string CompanionFeatures_CompanionFeature_Type {
            get {
                return ResourceManager.GetString("CompanionFeatures_CompanionFeature_Type", resourceCulture);
            }
        }

        public static string Companion_UpgradeMessage
        {
            get {
                return ResourceManager.GetString("Companion_UpgradeMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The Companion Feature {0} is already installed in your workstation. If you do proceed with this installation, the existing Companion Feature will be removed..
        /// </summary>
        public static string CompanionFeature_AlreadyInstalled {
            get {
                return ResourceManager.GetString("CompanionFeature_AlreadyInstalled", resourceCulture);
            }
        }

        public static string CompanionFeatures_Description
        {
            get {
                return ResourceManager.GetString("CompanionFeatures_Description", resourceCulture);
            }
        }
        
        public static string CompanionFeaturesDeployment_Description {
            get {
                return ResourceManager.GetString("CompanionFeaturesDeployment_Description", resourceCulture);
            }
        }
        
        public static string CompanionFeatures_Message {
            get {
                return ResourceManager.GetString("CompanionFeatures_Message", resourceCulture);
            }
        }
        
        public static string CompanionFeaturesDeployment_Message {
            get {
                return ResourceManager.GetString("CompanionFeaturesDeployment_Message", resourceCulture);
            }
        }

        public static string CompanionProduct_AlreadyInstalled
        {
            get {
                return ResourceManager.GetString("CompanionProduct_AlreadyInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Companion Feature(s) {0} is already installed in your workstation. If you do proceed with this installation, the existing Companion Feature(s) will be removed and replaced..
        /// </summary>
        public static string CompanionProductUpdateMessage {
            get {
                return ResourceManager.GetString("CompanionProductUpdateMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configure Tap.
        /// </summary>
        public static string ConfigureTap {
            get {
                return ResourceManager.GetString("ConfigureTap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Another installation is running. Please finish the installation to proceed.
        /// </summary>
        public static string Error_AnotherSessionIsRunning {
            get {
                return ResourceManager.GetString("Error_AnotherSessionIsRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to install because a newer version has been installed already..
        /// </summary>
        public static string Error_AnotherVersionOrLanguage {
            get {
                return ResourceManager.GetString("Error_AnotherVersionOrLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This setup requires &apos;{0}&apos; to be closed. Close the application, and then click Retry to resume the setup, or Cancel to exit..
        /// </summary>
        public static string Error_ApplicationIsRunning {
            get {
                return ResourceManager.GetString("Error_ApplicationIsRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation failed because the core product was not installed. Please install the core product first..
        /// </summary>
        public static string Error_CoreProductIsNotFound {
            get {
                return ResourceManager.GetString("Error_CoreProductIsNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation failed because the selected installation directory {0} does not match with the existing core installation directory {1}..
        /// </summary>
        public static string Error_CoreProductIsNotFound1 {
            get {
                return ResourceManager.GetString("Error_CoreProductIsNotFound1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying of files has failed because {0} does not have write permissions..
        /// </summary>
        public static string Error_createDirectoryFail {
            get {
                return ResourceManager.GetString("Error_createDirectoryFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A higher version of &apos;{0}&apos; is already installed..
        /// </summary>
        public static string Error_HigherVersionFound {
            get {
                return ResourceManager.GetString("Error_HigherVersionFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File may be corrupted, hence , file write failed on the {0} drive. Please free up space if the drive is low on free space, or please check for file corruption and try to install again using a link redownloaded from the download portal..
        /// </summary>
        public static string Error_InstallFailedFileWriteMessage {
            get {
                return ResourceManager.GetString("Error_InstallFailedFileWriteMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation failed because file paths are too long. Please verify long file paths are enabled in the Windows registry and try again..
        /// </summary>
        public static string Error_InstallFailedPathTooLongMessage {
            get {
                return ResourceManager.GetString("Error_InstallFailedPathTooLongMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected location does not have enough disk space to install {0}..
        /// </summary>
        public static string Error_InSufficientSpace {
            get {
                return ResourceManager.GetString("Error_InSufficientSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional disk space on {0} is required for the installation of {1}. Close any open applications or choose another location to free up disk space..
        /// </summary>
        public static string Error_InSufficientSpaceDetails {
            get {
                return ResourceManager.GetString("Error_InSufficientSpaceDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid command line parameter. Please check command line parameters again.
        /// </summary>
        public static string Error_InvalidParameter {
            get {
                return ResourceManager.GetString("Error_InvalidParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Major downgrades are not allowed. An upgrade needs to be done to {0} first..
        /// </summary>
        public static string Error_MajorDowngradeNotAllowed {
            get {
                return ResourceManager.GetString("Error_MajorDowngradeNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation failed because minor version or hotfix downgrade is not allowed. A returning upgrade must be done to {0} first..
        /// </summary>
        public static string Error_MinorDowngradeNotAllowed {
            get {
                return ResourceManager.GetString("Error_MinorDowngradeNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The installer application is configured incorrectly. Please try downloading again, if the issue happens again, please check with Customer Care..
        /// </summary>
        public static string Error_NotSupported {
            get {
                return ResourceManager.GetString("Error_NotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unzipping of files has failed because file paths are too long. Please verify long file paths are enabled in the Windows registry and try again.
        /// </summary>
        public static string Error_UnzippingFailedPathTooLongMessage {
            get {
                return ResourceManager.GetString("Error_UnzippingFailedPathTooLongMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unzipping of files has failed because {0} does not have write permission on the directory..
        /// </summary>
        public static string Error_UnzippingFailedTitle {
            get {
                return ResourceManager.GetString("Error_UnzippingFailedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrading across multiple languages is not supported..
        /// </summary>
        public static string Error_UpgradePackagelanguageMisMatch {
            get {
                return ResourceManager.GetString("Error_UpgradePackagelanguageMisMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The EXE executable is blacklisted. Please try the installation again or quit and reboot the system..
        /// </summary>
        public static string Error_VerifyExe_ExeIsBlackList {
            get {
                return ResourceManager.GetString("Error_VerifyExe_ExeIsBlackList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The EXE executable does not match the original product name. Please try the installation again or quit and reboot the system..
        /// </summary>
        public static string Error_VerifyExe_ProductNameMismatch {
            get {
                return ResourceManager.GetString("Error_VerifyExe_ProductNameMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The EXE executable might cause cross references between the runtime environment and the server environment..
        /// </summary>
        public static string Error_VerifyExe_SelfReference {
            get {
                return ResourceManager.GetString("Error_VerifyExe_SelfReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System requirements: {0}
        ///    {1}.
        /// </summary>
        public static string ErrorMsg_80240016 {
            get {
                return ResourceManager.GetString("ErrorMsg_80240016", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The directory you specified cannot be used as this is a system folder..
        /// </summary>
        public static string ErrorText_BlackListedConfigurationDir {
            get {
                return ResourceManager.GetString("ErrorText_BlackListedConfigurationDir", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path can contain only  comma, space, colon, dash (-), withespace, equal, dot, parenthesis, underscore, letters a-z or A-Z, and digits 0-9..
        /// </summary>
        public static string ErrorText_InvalidPath {
            get {
                return ResourceManager.GetString("ErrorText_InvalidPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UNC Path is Invalid.Path can contain only a-z or A-Z, digits 0-9, dash, line, period, whitespace and one share folder name.
        /// </summary>
        public static string ErrorText_InvalidPath_UNC {
            get {
                return ResourceManager.GetString("ErrorText_InvalidPath_UNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path cannot be empty..
        /// </summary>
        public static string ErrorText_InvalidPathEmpty {
            get {
                return ResourceManager.GetString("ErrorText_InvalidPathEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mapped drive is not allowed..
        /// </summary>
        public static string ErrorText_InvalidPathmapDrive {
            get {
                return ResourceManager.GetString("ErrorText_InvalidPathmapDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path does not have a drive specified (ex: &apos;c:/&apos;) or does not exist..
        /// </summary>
        public static string ErrorText_InvalidPathNoRoot {
            get {
                return ResourceManager.GetString("ErrorText_InvalidPathNoRoot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path cannot contain special symbols (ex: *,?,%,$).
        /// </summary>
        public static string ErrorText_InvalidPathSpecialSymbols {
            get {
                return ResourceManager.GetString("ErrorText_InvalidPathSpecialSymbols", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displays Help options ..
        /// </summary>
        public static string HelpButtonTooltip {
            get {
                return ResourceManager.GetString("HelpButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you have any comments or suggestions regarding your experience with this application?${br}${br}If so, click Send, and email {msg} containing relevant information.
        /// </summary>
        public static string HelpMenu_BodyText {
            get {
                return ResourceManager.GetString("HelpMenu_BodyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Logs Failed.
        /// </summary>
        public static string HelpMenu_ExportFailed_BodyText {
            get {
                return ResourceManager.GetString("HelpMenu_ExportFailed_BodyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log Files exported to.
        /// </summary>
        public static string HelpMenu_ExportSuccess_BodyText {
            get {
                return ResourceManager.GetString("HelpMenu_ExportSuccess_BodyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quit.
        /// </summary>
        public static string HelpMenu_QuitText {
            get {
                return ResourceManager.GetString("HelpMenu_QuitText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send Feedback via Email.
        /// </summary>
        public static string HelpMenu_TitleText {
            get {
                return ResourceManager.GetString("HelpMenu_TitleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are trying to install this product to a non-standard directory so the custom organization will be ignored during the installation..
        /// </summary>
        public static string InstallDirectory_CustomOrganizationMsg {
            get {
                return ResourceManager.GetString("InstallDirectory_CustomOrganizationMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This value will be used to compute the custom organization install directory path..
        /// </summary>
        public static string InstallDirectory_CustomOrganizationToolTip {
            get {
                return ResourceManager.GetString("InstallDirectory_CustomOrganizationToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are trying to install this product to a non-standard directory so the path defined for Custom Workspaces will be ignored during the installation..
        /// </summary>
        public static string InstallDirectory_CustomWorkSpacesMsg {
            get {
                return ResourceManager.GetString("InstallDirectory_CustomWorkSpacesMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This value will be used to compute the Custom Workspace path..
        /// </summary>
        public static string InstallDirectory_CustomWorkSpacesPathToolTip {
            get {
                return ResourceManager.GetString("InstallDirectory_CustomWorkSpacesPathToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Displays Help options.
        /// </summary>
        public static string InstallDirectory_HelpButtonTooltip {
            get {
                return ResourceManager.GetString("InstallDirectory_HelpButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Newer version of this product is found in the selected location, hence this installation is an upgrade..
        /// </summary>
        public static string InstallingUpgrade_Comment {
            get {
                return ResourceManager.GetString("InstallingUpgrade_Comment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internet Connection is needed for download. Please try connecting to Internet..
        /// </summary>
        public static string InternetConnection_Needed {
            get {
                return ResourceManager.GetString("InternetConnection_Needed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download.
        /// </summary>
        public static string LayoutButton_Title {
            get {
                return ResourceManager.GetString("LayoutButton_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature is available for free, but requires a license to activate.
        /// </summary>
        public static string Licence_Free {
            get {
                return ResourceManager.GetString("Licence_Free", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature requires a license to activate.
        /// </summary>
        public static string Licence_LicenseRequired {
            get {
                return ResourceManager.GetString("Licence_LicenseRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature is available as an optional upgrade with a license.
        /// </summary>
        public static string Licence_Optional {
            get {
                return ResourceManager.GetString("Licence_Optional", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature is available as an optional upgrade for free, but requires a license to activate.
        /// </summary>
        public static string Licence_OptionalFree {
            get {
                return ResourceManager.GetString("Licence_OptionalFree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimize.
        /// </summary>
        public static string MinimizeButton_ToolTip {
            get {
                return ResourceManager.GetString("MinimizeButton_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modify.
        /// </summary>
        public static string ModifyButton_Title {
            get {
                return ResourceManager.GetString("ModifyButton_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The features shown in grey are now hidden, and will be deleted when the installation is complete..
        /// </summary>
        public static string ModifyFeatureWarningMessage {
            get {
                return ResourceManager.GetString("ModifyFeatureWarningMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to copy contents from ({0}) to location {1} Please check manually if the required files are present under the Installation Location specified..
        /// </summary>
        public static string MSG_FAILED_COPY_PAYLOAD {
            get {
                return ResourceManager.GetString("MSG_FAILED_COPY_PAYLOAD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error downloading contents from URL ({0} ). Please Retry or try again Later..
        /// </summary>
        public static string MSG_FAILED_DOWNLOAD_PAYLOAD {
            get {
                return ResourceManager.GetString("MSG_FAILED_DOWNLOAD_PAYLOAD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error extracting contents from path ({0}). Please Retry or try again Later..
        /// </summary>
        public static string MSG_FAILED_EXTRACTION_PAYLOAD {
            get {
                return ResourceManager.GetString("MSG_FAILED_EXTRACTION_PAYLOAD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation Failed: Please verify that a product with the same name does not already exist in the Control Panel -&gt; &apos;Add/Remove Programs&apos; list..
        /// </summary>
        public static string MSG_FAILED_INSTALLATION {
            get {
                return ResourceManager.GetString("MSG_FAILED_INSTALLATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Package Configuration.
        /// Please check the package configuration file of the setup..
        /// </summary>
        public static string MSG_FAILED_PACKAGE_INCORRECTLY_CONFIGURED {
            get {
                return ResourceManager.GetString("MSG_FAILED_PACKAGE_INCORRECTLY_CONFIGURED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to install &apos;{0}&apos; - ({1})..
        /// </summary>
        public static string MSG_FAILED_PACKAGE_INSTALLATION {
            get {
                return ResourceManager.GetString("MSG_FAILED_PACKAGE_INSTALLATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wix planning failed..
        /// </summary>
        public static string MSG_FAILED_PLANNING {
            get {
                return ResourceManager.GetString("MSG_FAILED_PLANNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download failed: Error validating download for: ({0}).
        ///Try Retrying or otherwise try installing again later..
        /// </summary>
        public static string MSG_FAILED_VERIFICATION_PAYLOAD {
            get {
                return ResourceManager.GetString("MSG_FAILED_VERIFICATION_PAYLOAD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Next.
        /// </summary>
        public static string NextButton_Title {
            get {
                return ResourceManager.GetString("NextButton_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string OkButton_Title {
            get {
                return ResourceManager.GetString("OkButton_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit the window.
        /// </summary>
        public static string OkButton_ToolTip {
            get {
                return ResourceManager.GetString("OkButton_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install Directory|*.
        /// </summary>
        public static string OpenDialogFilter {
            get {
                return ResourceManager.GetString("OpenDialogFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toast Title.
        /// </summary>
        public static string OriginalSourceNotFound_Comment {
            get {
                return ResourceManager.GetString("OriginalSourceNotFound_Comment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Banner&apos;s MessageBox.
        /// </summary>
        public static string PCRA_ErrorMessage {
            get {
                return ResourceManager.GetString("PCRA_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Banner&apos;s progress message.
        /// </summary>
        public static string PCRA_ProcessText {
            get {
                return ResourceManager.GetString("PCRA_ProcessText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Banner&apos;s Title message.
        /// </summary>
        public static string PCRA_PromptTitle {
            get {
                return ResourceManager.GetString("PCRA_PromptTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quit.
        /// </summary>
        public static string QuitButton_Title {
            get {
                return ResourceManager.GetString("QuitButton_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quits the application. Installed products are not affected..
        /// </summary>
        public static string QuitButton_ToolTip {
            get {
                return ResourceManager.GetString("QuitButton_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toast Title.
        /// </summary>
        public static string RequiredFeature_Comment {
            get {
                return ResourceManager.GetString("RequiredFeature_Comment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retry.
        /// </summary>
        public static string RetryButton_Title {
            get {
                return ResourceManager.GetString("RetryButton_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retry the operation.
        /// </summary>
        public static string RetryButton_ToolTip {
            get {
                return ResourceManager.GetString("RetryButton_ToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Canceled installation.
        /// </summary>
        public static string Status_CancelledInstallation {
            get {
                return ResourceManager.GetString("Status_CancelledInstallation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Created deployment image..
        /// </summary>
        public static string Status_CreatedDeploymentImage {
            get {
                return ResourceManager.GetString("Status_CreatedDeploymentImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating deployment image ... {0}% ({1} of {2} bytes).
        /// </summary>
        public static string Status_CreatingDeploymentImage {
            get {
                return ResourceManager.GetString("Status_CreatingDeploymentImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating system restore point.
        /// </summary>
        public static string Status_CreatingSystemRestorePoint {
            get {
                return ResourceManager.GetString("Status_CreatingSystemRestorePoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download failed: Error downloading contents from the url ({0}). Please try again later.
        /// </summary>
        public static string Status_DownloadFailedRetry {
            get {
                return ResourceManager.GetString("Status_DownloadFailedRetry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A higher version is already installed..
        /// </summary>
        public static string Status_HigherVersionFound {
            get {
                return ResourceManager.GetString("Status_HigherVersionFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initializing package....
        /// </summary>
        public static string Status_InitializingPackage {
            get {
                return ResourceManager.GetString("Status_InitializingPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation failed.
        /// </summary>
        public static string Status_InstallationFailed {
            get {
                return ResourceManager.GetString("Status_InstallationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed.
        /// </summary>
        public static string Status_InstalledPackage {
            get {
                return ResourceManager.GetString("Status_InstalledPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing....
        /// </summary>
        public static string Status_InstallingPackage {
            get {
                return ResourceManager.GetString("Status_InstallingPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A lower or same version is already installed. Would you like to install again?..
        /// </summary>
        public static string Status_LowerVersionFound {
            get {
                return ResourceManager.GetString("Status_LowerVersionFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string Status_ModifiedPackage {
            get {
                return ResourceManager.GetString("Status_ModifiedPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifying....
        /// </summary>
        public static string Status_ModifyingPackage {
            get {
                return ResourceManager.GetString("Status_ModifyingPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path selection is disabled..
        /// </summary>
        public static string Status_PathSelectionDisabled {
            get {
                return ResourceManager.GetString("Status_PathSelectionDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Primary product is already installed.
        ///Would you like to install the selected companion feature(s)?.
        /// </summary>
        public static string Status_PrimaryProductInstalled {
            get {
                return ResourceManager.GetString("Status_PrimaryProductInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copied ({0} of {1}) bytes.
        /// </summary>
        public static string Status_ProgressCopyied {
            get {
                return ResourceManager.GetString("Status_ProgressCopyied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying ({0} of {1}) bytes.
        /// </summary>
        public static string Status_ProgressCopying {
            get {
                return ResourceManager.GetString("Status_ProgressCopying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloaded ({0} of {1}) bytes.
        /// </summary>
        public static string Status_ProgressDownloaded {
            get {
                return ResourceManager.GetString("Status_ProgressDownloaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading - ({0})  ({1} of {2}) bytes.
        /// </summary>
        public static string Status_ProgressDownloading {
            get {
                return ResourceManager.GetString("Status_ProgressDownloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verified download successfully ({0}).
        /// </summary>
        public static string Status_ProgressExtracted {
            get {
                return ResourceManager.GetString("Status_ProgressExtracted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verifying download ({0}).
        /// </summary>
        public static string Status_ProgressExtracting {
            get {
                return ResourceManager.GetString("Status_ProgressExtracting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initializing....
        /// </summary>
        public static string Status_ProgressInitializing {
            get {
                return ResourceManager.GetString("Status_ProgressInitializing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed.
        /// </summary>
        public static string Status_ProgressInstalled {
            get {
                return ResourceManager.GetString("Status_ProgressInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing....
        /// </summary>
        public static string Status_ProgressInstalling {
            get {
                return ResourceManager.GetString("Status_ProgressInstalling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string Status_ProgressModified {
            get {
                return ResourceManager.GetString("Status_ProgressModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modifying....
        /// </summary>
        public static string Status_ProgressModifying {
            get {
                return ResourceManager.GetString("Status_ProgressModifying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating deployment image.
        /// </summary>
        public static string Status_ProgressRecursiveLayoutChild {
            get {
                return ResourceManager.GetString("Status_ProgressRecursiveLayoutChild", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating deployment image.
        /// </summary>
        public static string Status_ProgressRecursiveLayoutParent {
            get {
                return ResourceManager.GetString("Status_ProgressRecursiveLayoutParent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repaired.
        /// </summary>
        public static string Status_ProgressRepaired {
            get {
                return ResourceManager.GetString("Status_ProgressRepaired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repairing....
        /// </summary>
        public static string Status_ProgressRepairing {
            get {
                return ResourceManager.GetString("Status_ProgressRepairing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstalled.
        /// </summary>
        public static string Status_ProgressUninstalled {
            get {
                return ResourceManager.GetString("Status_ProgressUninstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstalling....
        /// </summary>
        public static string Status_ProgressUninstalling {
            get {
                return ResourceManager.GetString("Status_ProgressUninstalling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstalling previous version....
        /// </summary>
        public static string Status_ProgressUninstallingPreVer {
            get {
                return ResourceManager.GetString("Status_ProgressUninstallingPreVer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation cannot resume because system has pending restart, please restart the system..
        /// </summary>
        public static string Status_RebootIsPending {
            get {
                return ResourceManager.GetString("Status_RebootIsPending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repaired.
        /// </summary>
        public static string Status_RepairedPackage {
            get {
                return ResourceManager.GetString("Status_RepairedPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repairing....
        /// </summary>
        public static string Status_RepairingPackage {
            get {
                return ResourceManager.GetString("Status_RepairingPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ({0}) will be installed after restart..
        /// </summary>
        public static string Status_RestartOnInstall {
            get {
                return ResourceManager.GetString("Status_RestartOnInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ({0}) will be modified after restart..
        /// </summary>
        public static string Status_RestartOnModification {
            get {
                return ResourceManager.GetString("Status_RestartOnModification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ({0}) will be repaired after restart..
        /// </summary>
        public static string Status_RestartOnRepair {
            get {
                return ResourceManager.GetString("Status_RestartOnRepair", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ({0}) will be uninstalled after restart..
        /// </summary>
        public static string Status_RestartOnUninstall {
            get {
                return ResourceManager.GetString("Status_RestartOnUninstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System restore point status - {0}.
        /// </summary>
        public static string Status_SystemRestoreStatus {
            get {
                return ResourceManager.GetString("Status_SystemRestoreStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstalled.
        /// </summary>
        public static string Status_UnInstalledPackage {
            get {
                return ResourceManager.GetString("Status_UnInstalledPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstalling....
        /// </summary>
        public static string Status_UnInstallingPackage {
            get {
                return ResourceManager.GetString("Status_UnInstallingPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please restart the system and retry.
        /// </summary>
        public static string StatusFailed_PendingReboot_0x8007015e {
            get {
                return ResourceManager.GetString("StatusFailed_PendingReboot_0x8007015e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional Requirement(s) {0}+ is required for installation. Please install additional requirement(s) and retry the installation.
        ///
        ///Please refer to the system requirement page for system requirements..
        /// </summary>
        public static string warnKbRequiredForInstall {
            get {
                return ResourceManager.GetString("warnKbRequiredForInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional Requirement(s) {0}+ is required for installation. Please install additional requirement(s) and retry the installation.
        ///
        ///Please refer to the system requirement page for system requirements..
        /// </summary>
        public static string warnKbRequiredForInstallDeploymentImage {
            get {
                return ResourceManager.GetString("warnKbRequiredForInstallDeploymentImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional Requirement(s) {0}+ is required for installation. Please install additional requirement(s) and retry the installation.
        ///
        ///Please refer to the system requirement page for system requirements..
        /// </summary>
        public static string warnKbRequiredForInstallDeploymentImageWindows7 {
            get {
                return ResourceManager.GetString("warnKbRequiredForInstallDeploymentImageWindows7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional Requirement(s) {0}+ is required for installation. Please install additional requirement(s) and retry the installation.
        ///
        ///Please refer to the system requirement page for system requirements..
        /// </summary>
        public static string warnKbRequiredForInstallWindows7 {
            get {
                return ResourceManager.GetString("warnKbRequiredForInstallWindows7", resourceCulture);
            }
        }
    }
}
