using System;
using System.IO;
using System.Xml.Serialization;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    /// <summary>
    /// What the application knows of this run: the engine and its command, the layout settings,
    /// the bundle's package data, the planned action and the result to quit with.
    /// </summary>
    public class SetupModel : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// The short-link key of the page that lists the updates each Windows version needs.
        /// </summary>
        private const string KbRequirementKey = "KBRequirement";
        /// <summary>
        /// Any value keeps the run off the internet.
        /// </summary>
        private const string RestrictInternetVariable = "BeRestrictInternet";
        private LaunchAction _plannedAction;
        private bool _isRestrictedInternetErrorShown;

        public SetupModel(IEngine engine, IBootstrapperCommand command)
        {
            Engine = engine;
            Command = command;
            _plannedAction = command.Action;
            string dataFile = Path.Combine(SafeStringVariable("WixExtractedTempFolder"), "BootstrapperApplicationData.xml");
            if (File.Exists(dataFile))
            {
                using (var reader = new StreamReader(dataFile))
                {
                    BootstrapperApplicationData = (Bentley.InstallFramework.Common.BootstrapperApplicationData)new XmlSerializer(typeof(Bentley.InstallFramework.Common.BootstrapperApplicationData)).Deserialize(reader);
                }
            }
        }

        public IEngine Engine { get; }

        public IBootstrapperCommand Command { get; }

        public Display Display => Command.Display;

        public string LayoutDirectory => Command.LayoutDirectory;

        /// <summary>
        /// Null when no layout file was found or it could not be read.
        /// </summary>
        public LayoutSettings LayoutSettings { get; set; }

        /// <summary>
        /// Null when the engine wrote no BootstrapperApplicationData.xml.
        /// </summary>
        public Bentley.InstallFramework.Common.BootstrapperApplicationData BootstrapperApplicationData { get; }

        public LaunchAction PlannedAction
        {
            get => _plannedAction;
            set
            {
                _plannedAction = value;
                OnPropertyChanged(nameof(PlannedAction));
            }
        }

        /// <summary>
        /// The code the run quits with; negative once the installation has failed or stopped.
        /// </summary>
        public int Result { get; set; }

        public bool IsMaintenanceMode { get; set; }

        /// <summary>
        /// Set through SetupViewModel.IsInstallationCancelled when the user cancels.
        /// </summary>
        public bool IsInstallationCancelled { get; internal set; }

        /// <summary>
        /// The window, or null when the run has no UI.
        /// </summary>
        public SetupView SetupView => WixInstallBA.SetupView;

        /// <summary>
        /// Resolves the prerequisite-service packages' download sources; the Proxy page retries
        /// it with the user's credentials.
        /// </summary>
        public ResolveSource_PreReqService PreReqService { get; } = new ResolveSource_PreReqService();

        /// <summary>
        /// Whether a download waits for the Proxy page: the resolver's or the prerequisite
        /// service's packages.
        /// </summary>
        public bool IsWaitingForProxyAuthentication => ResolveExternalPayload.Instance.WaitingForProxyAuthentication || PreReqService.IsWaitingForProxyAuthentication;

        /// <summary>
        /// The page whose KBList table KbCheck reads, resolved through the short-link service;
        /// empty without internet.
        /// </summary>
        public string KbRequirementUrl => ResolveExternalPayload.Instance.ResolveKburl(KbRequirementKey);

        /// <summary>
        /// Test-automation paths given on the command line as TestDll=... and TestConfigFile=...
        /// </summary>
        public string TestDllPath { get; private set; }

        public string TestConfigFilePath { get; private set; }

        /// <summary>
        /// Never throws: empty when the variable is unset or cannot be read.
        /// </summary>
        public string SafeStringVariable(string name)
        {
            try
            {
                return Engine.ContainsVariable(name) ? Engine.GetVariableString(name) ?? string.Empty : string.Empty;
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Error, $"SafeStringVariable: Cannot read variable {name}: {ex.Message}");
                return string.Empty;
            }
        }

        public void SetStringVariable(string name, string value)
        {
            Engine.SetVariableString(name, value, false);
        }

        /// <summary>
        /// Replaces each [Name] with that variable's value.
        /// </summary>
        public string ExpandStringVariables(string format)
        {
            return Engine.FormatString(format);
        }

        /// <summary>
        /// The value the engine holds for an installer option, empty when there is none.
        /// </summary>
        public string GetValueFromInstallerOptionsCache(string name)
        {
            return SafeStringVariable(name);
        }

        /// <summary>
        /// True when the run may not use the internet (BeRestrictInternet has a value); the
        /// action that asked is logged.
        /// </summary>
        public bool IsActionInternetRestricted(string action)
        {
            if (string.IsNullOrEmpty(SafeStringVariable(RestrictInternetVariable)))
            {
                return false;
            }
            Engine.Log(LogLevel.Standard, $"{action}: internet use is restricted by {RestrictInternetVariable}");
            return true;
        }

        /// <summary>
        /// Logs that the action needed the internet; in Full display the user is also told, once.
        /// </summary>
        public void DisplayRestrictedInternetError(string action)
        {
            Engine.Log(LogLevel.Error, $"{action}: {Properties.Resources.InternetConnection_Needed}");
            if (Display == Display.Full && !_isRestrictedInternetErrorShown)
            {
                _isRestrictedInternetErrorShown = true;
                WixInstallBA.ExecuteOnDispatcherThread(() => System.Windows.MessageBox.Show(SetupView, Properties.Resources.InternetConnection_Needed, SafeStringVariable("WixBundleName")));
            }
        }

        /// <summary>
        /// True when the argument names a test-automation path, which is then kept here rather
        /// than set as a property or variable.
        /// </summary>
        public bool FillTestDllAndConfigFilePaths(string name, string value)
        {
            if (string.Equals(name, "TestDll", StringComparison.OrdinalIgnoreCase))
            {
                TestDllPath = value;
                return true;
            }
            if (string.Equals(name, "TestConfigFile", StringComparison.OrdinalIgnoreCase))
            {
                TestConfigFilePath = value;
                return true;
            }
            return false;
        }
    }
}
