namespace UsersAddedPackageInstaller
{
    /// <summary>
    /// Package installer interface
    /// </summary>
    interface IPackageInstaller
    {
        /// <summary>
        /// Executes the installer operation.
        /// Returns:
        /// 0 = success
        /// Not 0 = error
        /// </summary>
        /// <returns>Result code</returns>
        int Execute(string parameters);
        /// <summary>
        /// Sets the log file path.
        /// </summary>
        void SetLogPath(string logFilePath);
        /// <summary>
        /// Determines whether the installation shall be performed
        /// </summary>
        bool ShallInstall();
        /// <summary>
        /// Determines whether the installation is valid. (E.g., 5.5.1 can be installed over 5.5.0, but 5.5.x cannot be installed over 6.0.x)
        /// </summary>
        bool IsValidInstall();
        /// <summary>
        /// Gets the reason for skipping the installation. (Will be used if ShallInstall returns False)
        /// </summary>
        string ReasonToSkip();
        /// <summary>
        /// Gets the error message. (Will be used if IsValidInstall returns False)
        /// </summary>
        string ErrorMessage();
    }
}
