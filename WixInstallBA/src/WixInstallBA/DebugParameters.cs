using System;
using Bentley.InstallFramework;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    /// <summary>
    /// Debug Parameters model class encapsulating logic related to retrieving and utilizing parameters defined in bundle
    /// </summary>
    public sealed class DebugParameters
    {
        private readonly IEngine _engine;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugParameters"/> class.
        /// </summary>
        /// <param name="engine">The engine object</param>
        public DebugParameters(IEngine engine)
        {
            this._engine = engine;
            // The engine is needed by every property, so a null engine fails at construction
            // rather than on first use.
            if (this._engine == null)
            {
                throw new Exception("Null Value for Engine is provided");
            }
        }

        /// <summary>
        /// Gets debug parameter name for dialog
        /// </summary>
        public string DebugDialogName
        {
            get
            {
                // Null means "not yet read"; after the first read the value is never null, so the
                // engine is queried only once.
                if (_debugDialogName == null)
                {
                    _debugDialogName = string.Empty;
                    if (_engine.ContainsVariable(DebugDialogParameterName))
                    {
                        _debugDialogName = _engine.GetVariableString(DebugDialogParameterName);
                    }
                    // An empty engine value is normalised to an empty string, so
                    // IsDebugLaunchDialog only sees a non-empty name.
                    if (string.IsNullOrEmpty(_debugDialogName))
                    {
                        _debugDialogName = string.Empty;
                    }
                }

                return _debugDialogName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debug dialog is of launching type
        /// </summary>
        public bool IsDebugLaunchDialog
        {
            get
            {
                return !string.IsNullOrEmpty(DebugDialogName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether Launch Debugger switch is found as a parameter
        /// </summary>
        public bool LaunchDebugger
        {
            get
            {
                // Only the presence of the variable matters, not its value, and it is not cached,
                // so each read asks the engine again.
                return this._engine.ContainsVariable(s_launchDebuggerParameterName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a debug launch action is specified
        /// </summary>
        public bool IsDebugInstallationMode
        {
            get
            {
                if (!this._debugInstallationMode.HasValue)
                {
                    this._debugInstallationMode = this._engine.ContainsVariable(s_debugLaunchActionParameterName);
                }
                return this._debugInstallationMode.Value;
            }
        }

        /// <summary>
        /// Gets the debug message to be displayed
        /// </summary>
        public string DebugDisplayMessage
        {
            get
            {
                // The value is read once and cached; a missing variable caches an empty string, so
                // it is never looked up again.
                return this._debugDisplayMessage ?? (this._debugDisplayMessage = this._engine.ContainsVariable(s_debugDisplayMessageParameterName) ? this._engine.GetVariableString(s_debugDisplayMessageParameterName) : string.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether debug message should be displayed
        /// </summary>
        public bool IsDebugDisplayMessage
        {
            get
            {
                return !string.IsNullOrEmpty(this.DebugDisplayMessage);
            }
        }

        /// <summary>
        /// Gets a value indicating whether Setup needs to launch in maintenance mode
        /// </summary>
        public bool IsMaintenanceMode
        {
            get
            {
                if (!this._isMaintenanceMode.HasValue)
                {
                    this._isMaintenanceMode = this._engine.ContainsVariable(s_debugMaintenanceModeParameterName);
                }
                return this._isMaintenanceMode.Value;
            }
        }

        /// <summary>
        /// Gets Launch Action which needs to be played by setup
        /// </summary>
        public LaunchAction PlannedAction
        {
            get
            {
                // Maintenance mode wins over any launch action switch and is checked on every
                // read, before the cached action is returned.
                if (this.IsMaintenanceMode)
                {
                    return LaunchAction.Unknown;
                }
                // Caches the first resolved action, but Unknown doubles as the "not yet resolved"
                // marker, so the switch value is read once and reused for the object's lifetime.
                if (this._plannedAction != LaunchAction.Unknown)
                {
                    return this._plannedAction;
                }
                this._plannedAction = LaunchAction.Install;
                // Without the launch action switch the planned action is Install.
                if (!this._engine.ContainsVariable(s_debugLaunchActionParameterName))
                {
                    return this._plannedAction;
                }
                // Matching ignores case, so "Uninstall" and "UNINSTALL" both map to Uninstall; an
                // unrecognised value falls back to Install rather than failing.
                switch (this._engine.GetVariableString(s_debugLaunchActionParameterName).ToLowerInvariant())
                {
                    case "install":
                        this._plannedAction = LaunchAction.Install;
                        break;
                    case "uninstall":
                        this._plannedAction = LaunchAction.Uninstall;
                        break;
                    case "layout":
                        this._plannedAction = LaunchAction.Layout;
                        break;
                    case "modify":
                        this._plannedAction = LaunchAction.Modify;
                        break;
                    case "repair":
                        this._plannedAction = LaunchAction.Repair;
                        break;
                    case "help":
                        this._plannedAction = LaunchAction.Help;
                        break;
                    default:
                        this._plannedAction = LaunchAction.Install;
                        break;
                }
                return this._plannedAction;
            }
        }

        /// <summary>
        /// Gets debug parameter specified in command line while launching setup
        /// </summary>
        /// <param name="parameterName">parameter name</param>
        /// <returns>parameter value</returns>
        public string GetDebugParameter(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                return string.Empty;
            }
            // Only names starting with "debug_" (any case) are looked up; anything else yields an
            // empty string.
            if (!parameterName.StartsWith("debug_", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Empty;
            }
            return WixInstallBA.SetupModel.SafeStringVariable(parameterName);
        }

        private const string DebugDialogParameterName = "DebugDialogName";
        private string _debugDialogName;

        private bool? _debugInstallationMode;

        private static readonly string s_launchDebuggerParameterName = "LaunchDebugger";

        private static readonly string s_debugDisplayMessageParameterName = "DebugDisplayMessage";

        private string _debugDisplayMessage;

        private static readonly string s_debugMaintenanceModeParameterName = "MaintenanceMode";

        private bool? _isMaintenanceMode;

        private static readonly string s_debugLaunchActionParameterName = "DebugLaunchAction";

        private LaunchAction _plannedAction;
    }
}
