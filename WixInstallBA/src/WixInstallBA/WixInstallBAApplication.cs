using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using WixInstallBA.CLI;
using WixInstallBA.LayoutUtil;
using WixInstallBAUserControls;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    /// <summary>
    /// The bootstrapper application: it reads the layout settings and the command line, guards
    /// the session, loads the extensions, shows the window in Full and Passive display, and
    /// drives detect, plan and apply through the engine's events until it quits with the result.
    /// </summary>
    public class WixInstallBA : BootstrapperApplication
    {
        /// <summary>
        /// ERROR_INSTALL_FAILURE, ERROR_INSTALL_ALREADY_RUNNING and ERROR_PRODUCT_VERSION as
        /// HRESULTs, negative like the engine's failures, so a failed result stops the pages.
        /// </summary>
        private const int ErrorInstallFailure = unchecked((int)0x80070643);
        private const int ErrorInstallAlreadyRunning = unchecked((int)0x80070652);
        private const int ErrorProductVersion = unchecked((int)0x80070666);
        private static int s_planRequested;
        private readonly List<DetectRelatedBundle> _relatedBundles = new List<DetectRelatedBundle>();
        private IEngine _engine;
        private IBootstrapperCommand _command;
        private DebugParameters _debugParameters;
        private SessionMutex _sessionMutex;

        public static SetupModel SetupModel { get; private set; }

        public static SetupViewModel SetupViewModel { get; private set; }

        public static SetupView SetupView { get; private set; }

        public static Dispatcher WixInstallBADispatcher { get; private set; }

        public static bool RunningSilent => SetupModel.Display != Display.Full && SetupModel.Display != Display.Passive;

        [STAThread]
        public static void Main()
        {
            ManagedBootstrapperApplication.Run(new WixInstallBA());
        }

        /// <summary>
        /// Runs the action on the dispatcher thread and waits for it.
        /// </summary>
        public static void ExecuteOnDispatcherThread(Action action)
        {
            if (WixInstallBADispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                WixInstallBADispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Plans the planned action, once however many pages ask for it.
        /// </summary>
        public static void Plan()
        {
            if (Interlocked.Exchange(ref s_planRequested, 1) == 0)
            {
                SetupModel.Engine.Plan(SetupModel.PlannedAction);
            }
        }

        protected override void OnCreate(CreateEventArgs args)
        {
            base.OnCreate(args);
            _engine = args.Engine;
            _command = args.Command;
        }

        protected override void Run()
        {
            if (CommandLine.IsDebuggerRequested(_command))
            {
                Debugger.Launch();
            }

            WixInstallBADispatcher = Dispatcher.CurrentDispatcher;
            SetupModel = new SetupModel(_engine, _command);
            SetupViewModel = new SetupViewModel(SetupModel);
            SetupModel.LayoutSettings = Util.LoadLayoutSettings(_engine);
            CommandLine.Setup(_engine, SetupModel, _command);
            CliConfigFile.Setup(_engine, SetupModel);
            _debugParameters = new DebugParameters(_engine);
            if (_debugParameters.LaunchDebugger)
            {
                Debugger.Launch();
            }

            var commandLineProperties = new List<string>();
            CommandLine.ParseCommandLineArguments(ref commandLineProperties, SetupModel.LayoutSettings ?? new LayoutSettings());
            _engine.Log(LogLevel.Standard, "Run: Layout properties set on the command line: " + string.Join(", ", commandLineProperties));
            if (SetupModel.LayoutSettings != null)
            {
                CliConfigFile.ImportFeaturesProperties();
                SetupModel.LayoutSettings.Properties.ForEach(property => SetupModel.SetStringVariable(property.Id, property.Value));
            }

            ApplyDebugParameters();
            ApplyCulture();
            SetupViewModel.LoadFeatures(CommandLine.AreAllCompanionFeaturesRequested(_command));

            _sessionMutex = SessionMutex.GetSessionMutex();
            var extensions = new BeBoostrapperExtensions();
            BeBootstrapperApplication.Application = this;
            extensions.LoadExtensions(SetupModel.LayoutSettings?.Extensions);
            extensions.RegisterExtensions();

            BAHelpDocument.Initialize();
            if (SetupModel.PlannedAction == LaunchAction.Help)
            {
                BAHelpDocument.Launch();
                _sessionMutex.Dispose();
                _engine.Quit(0);
                return;
            }

            if (SetupModel.Display == Display.Full || SetupModel.Display == Display.Passive)
            {
                SetupView = new SetupView();
                // The default templates of SetupPanelLayout and CircularLoadingIndicator, for every page.
                SetupView.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/WixInstallBA;component/Themes/Generic.xaml", UriKind.Relative) });
                SetupView.ShowAndWait();
            }
            StartTestAutomation();

            DetectBegin += OnDetectBegin;
            DetectRelatedBundle += OnDetectRelatedBundle;
            DetectRelatedMsiPackage += OnDetectRelatedMsiPackage;
            DetectPackageComplete += OnDetectPackageComplete;
            DetectMsiFeature += OnDetectMsiFeature;
            DetectComplete += OnDetectComplete;
            PlanPackageBegin += OnPlanPackageBegin;
            PlanMsiFeature += OnPlanMsiFeature;
            PlanComplete += OnPlanComplete;
            ResolveSource += OnResolveSource;
            ApplyComplete += OnApplyComplete;
            ResolveExternalPayload.Instance.ProxyAuthenticationNeeded += OnProxyAuthenticationNeeded;
            SetupModel.PreReqService.OnResolveSourceFailedNeedProxyAuthentication += OnProxyAuthenticationNeeded;
            SetupViewModel.InstallStateChanged += OnInstallStateChanged;

            if (_sessionMutex.IsMutexOwned)
            {
                _engine.Detect();
            }
            else
            {
                SetupViewModel.SetInstallFailedWithMessage(ErrorInstallAlreadyRunning, Properties.Resources.Error_AnotherSessionIsRunning);
            }

            Dispatcher.Run();
            _sessionMutex.Dispose();
            _engine.Quit(SetupModel.Result);
        }

        /// <summary>
        /// A debug launch action or maintenance mode replaces the planned action; a debug message
        /// is logged, and shown in Full display.
        /// </summary>
        private void ApplyDebugParameters()
        {
            SetupModel.IsMaintenanceMode = _debugParameters.IsMaintenanceMode;
            if (_debugParameters.IsDebugInstallationMode || _debugParameters.IsMaintenanceMode)
            {
                SetupModel.PlannedAction = _debugParameters.PlannedAction;
            }
            if (_debugParameters.IsDebugDisplayMessage)
            {
                _engine.Log(LogLevel.Standard, "ApplyDebugParameters: Debug message: " + _debugParameters.DebugDisplayMessage);
                if (SetupModel.Display == Display.Full)
                {
                    System.Windows.MessageBox.Show(_debugParameters.DebugDisplayMessage, SetupModel.SafeStringVariable("WixBundleName"));
                }
            }
        }

        /// <summary>
        /// The strings follow BeBundleCulture from the command line, else the language the bundle
        /// was installed with, else the user's.
        /// </summary>
        private void ApplyCulture()
        {
            string bundleCulture = CommandLine.GetCommandArgumentValue(CommandLine.Option.BeBundleCulture);
            CultureInfo culture;
            try
            {
                culture = !string.IsNullOrEmpty(bundleCulture) ? CultureInfo.GetCultureInfo(bundleCulture) : Util.GetInstalledLanguage(_engine);
            }
            catch (CultureNotFoundException ex)
            {
                _engine.Log(LogLevel.Error, "ApplyCulture: " + ex.Message);
                culture = null;
            }
            if (culture != null)
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
        }

        /// <summary>
        /// Hands the run to each IBeTestAutomationApplication of the TestDll given on the
        /// command line, with its TestConfigFile.
        /// </summary>
        private void StartTestAutomation()
        {
            if (string.IsNullOrEmpty(SetupModel.TestDllPath))
            {
                return;
            }
            try
            {
                foreach (Type type in Assembly.LoadFrom(SetupModel.TestDllPath).GetTypes().Where(t => typeof(IBeTestAutomationApplication).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                {
                    ((IBeTestAutomationApplication)Activator.CreateInstance(type)).StartAutomation(this, SetupModel.TestConfigFilePath);
                }
            }
            catch (Exception ex)
            {
                _engine.Log(LogLevel.Error, $"StartTestAutomation: Cannot start test automation from {SetupModel.TestDllPath}: {ex.Message}");
            }
        }

        private void OnDetectBegin(object sender, DetectBeginEventArgs e)
        {
            SetupModel.IsMaintenanceMode |= e.Installed;
        }

        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            _relatedBundles.Add(new DetectRelatedBundle(e.ProductCode, e.RelationType, e.BundleTag, e.Version));
        }

        private void OnDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            if (e.Operation == RelatedOperation.MajorUpgrade && SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(e.PackageId, out FeatureViewModel feature))
            {
                feature.IsPackageMajorUpgradeDetected = true;
            }
        }

        /// <summary>
        /// Also hands each prerequisite-service package that is not installed, under the
        /// ReferenceId of its layout feature, to the prerequisite service's query.
        /// </summary>
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(e.PackageId, out FeatureViewModel feature))
            {
                feature.FeatureNodeMachineState = new FeatureNodeStatus(e.State);
            }
            FeatureNodeLayout prerequisite = SetupModel.LayoutSettings?.Features.FirstOrDefault(f => string.Equals(f.Id, e.PackageId, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(f.ReferenceId));
            if (e.State == PackageState.Absent && prerequisite != null)
            {
                SetupModel.PreReqService.Add(prerequisite.ReferenceId, e.PackageId);
            }
        }

        private void OnDetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            if (SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(e.FeatureId, out FeatureViewModel feature))
            {
                feature.FeatureNodeMachineState = new FeatureNodeStatus(e.State);
            }
        }

        /// <summary>
        /// Records what detect found, then plans right away when silent; with a window, the
        /// window takes its DataContext now and its pages (or, passive, the progress page) follow
        /// the planned action. Applications still running stop a quiet run, and in Full display
        /// the running-processes page comes first, before any page can plan.
        /// </summary>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (e.Status < 0)
            {
                SetupViewModel.SetInstallFailedWithMessage(e.Status, Properties.Resources.Status_InstallationFailed);
                return;
            }
            if (SetupViewModel.ForceFailureAtDetect || SetupModel.IsInstallationCancelled)
            {
                return;
            }
            Version bundleVersion = Util.GetVersionFromString(SetupModel.SafeStringVariable("WixBundleVersion"));
            if (_relatedBundles.Any(bundle => bundle.RelationType == RelationType.Upgrade && bundleVersion != null && bundle.Version > bundleVersion))
            {
                SetupViewModel.SetInstallFailedWithMessage(ErrorProductVersion, string.Format(Properties.Resources.Error_HigherVersionFound, SetupModel.SafeStringVariable("WixBundleName")), InstallState.DetectedNewer);
                return;
            }

            SetupViewModel.InstallState = SetupModel.IsMaintenanceMode ? InstallState.DetectedPresent : InstallState.DetectedAbsent;
            SetupViewModel.IsRebootPendingDeferred = SetupModel.SafeStringVariable("RebootPending") == "1";
            if (SetupModel.IsMaintenanceMode && (SetupModel.PlannedAction == LaunchAction.Install || SetupModel.PlannedAction == LaunchAction.Unknown))
            {
                SetupModel.PlannedAction = LaunchAction.Modify;
            }
            string runningApplications = PromptCloseApplication.GetRunningProcess();
            if (!string.IsNullOrEmpty(runningApplications) && RunningSilent)
            {
                SetupViewModel.SetInstallFailedWithMessage(ErrorInstallFailure, string.Format(Properties.Resources.Error_ApplicationIsRunning, runningApplications));
                return;
            }
            if (!_engine.ContainsVariable(KbCheck.BeSkipKbCheckProperty) && !CheckKbs())
            {
                return;
            }

            if (SetupView == null)
            {
                Plan();
                return;
            }
            ExecuteOnDispatcherThread(() =>
            {
                if (SetupModel.Display == Display.Full && !string.IsNullOrEmpty(runningApplications) && !CloseRunningApplications(runningApplications))
                {
                    return;
                }
                SetupView.DataContext = SetupViewModel;
                if (SetupModel.Display == Display.Full && SetupViewModel.InstallState == InstallState.DetectedPresent)
                {
                    SetupView.UpdateCurrentPageAndUISequence(StrValueInterpreter.ActionToStr(SetupModel.PlannedAction));
                }
                if (_debugParameters.IsDebugLaunchDialog)
                {
                    SetupView.ShowPage(_debugParameters.DebugDialogName);
                }
            });
        }

        /// <summary>
        /// Shows the running-processes page and waits in its dialog: Retry goes back to the page
        /// it was shown over once none of the applications is left, Cancel ends the run. False
        /// when the run was cancelled.
        /// </summary>
        private static bool CloseRunningApplications(string runningApplications)
        {
            Grid page = SetupView.GetPageByName("RunningProcessesPage");
            SetupView.ButtonClick_PageChange_Modal(SetupView, null, page);
            var dialog = (CloseAppModalDialog)page.FindName("CloseAppDialog");
            dialog.SetParent((UIElement)page.FindName("RunningProcessesText"));
            if (!dialog.ShowHandlerDialog(runningApplications))
            {
                SetupView.ButtonClick_CancelApplication(SetupView, null);
                return false;
            }
            SetupView.ButtonClick_PageChange_ModalBack(SetupView, null);
            return true;
        }

        /// <summary>
        /// Checks the Windows updates the bundle needs: a layout run only warns; an install with
        /// a window fails when one is missing, and a quiet one says so in a message box. False
        /// when the check failed the run.
        /// </summary>
        private bool CheckKbs()
        {
            var kbCheck = new KbCheck();
            if (_command.Action == LaunchAction.Layout)
            {
                kbCheck.KbCheckWarningInLayoutMode();
                return true;
            }
            kbCheck.CheckKbStatus();
            if (RunningSilent)
            {
                kbCheck.ShowMessageBoxForSilentInstallation(SetupModel.SafeStringVariable(KbCheck.BeKbNotFoundProperty));
            }
            return SetupViewModel.InstallState != InstallState.Failed;
        }

        /// <summary>
        /// A package that is also a feature of the tree and is not checked is skipped, but removed
        /// by Modify when it is installed and a window let the user untick it; Repair, and a run
        /// without a window, keep what is installed.
        /// </summary>
        private void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            if (SetupModel.PlannedAction == LaunchAction.Uninstall || !SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(e.PackageId, out FeatureViewModel feature) || feature.IsChecked)
            {
                return;
            }
            bool installed = feature.FeatureNodeMachineState.Present;
            if (installed && SetupModel.PlannedAction == LaunchAction.Modify && SetupView != null)
            {
                e.State = RequestState.Absent;
            }
            else if (!installed || SetupModel.PlannedAction != LaunchAction.Repair)
            {
                e.State = RequestState.None;
            }
        }

        /// <summary>
        /// A feature of the tree follows its check, except that Repair keeps what is installed.
        /// </summary>
        private void OnPlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            if (SetupModel.PlannedAction != LaunchAction.Uninstall && SetupViewModel.FeatureIdToFeatureViewModelMap.TryGetValue(e.FeatureId, out FeatureViewModel feature)
                && !(SetupModel.PlannedAction == LaunchAction.Repair && feature.FeatureNodeMachineState.Present))
            {
                e.State = feature.IsChecked ? FeatureState.Local : FeatureState.Absent;
            }
        }

        /// <summary>
        /// Before applying, waits for the user's answer to a warning raised so far: Cancel ends
        /// the run, anything else applies.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status < 0)
            {
                SetupViewModel.SetInstallFailedWithMessage(e.Status, Properties.Resources.MSG_FAILED_PLANNING);
                return;
            }

            WarningViewModel warning = SetupViewModel.WarningViewModel;
            if (warning != null)
            {
                ShowPage("WarningPage");
                warning.WaitForResult();
                SetupViewModel.WarningViewModel = null;
                warning.Dispose();
                if (warning.Result == Result.Cancel)
                {
                    SetupViewModel.IsInstallationCancelled = true;
                    return;
                }
                ShowPage("ProgressPage");
            }

            if (SetupViewModel.InstallState == InstallState.Failed)
            {
                // Cancelled while planning or at the warning.
                return;
            }
            SetupViewModel.InstallState = InstallState.Applying;
            IntPtr hwnd = IntPtr.Zero;
            if (SetupView != null)
            {
                ExecuteOnDispatcherThread(() => hwnd = new WindowInteropHelper(SetupView).Handle);
            }
            _engine.Apply(hwnd);
        }

        /// <summary>
        /// Sets the download source of a package that is not beside the bundle: a
        /// prerequisite-service package's comes from the prerequisite service, which sets those
        /// of all such packages at once; an on-demand package's from the resolver service. When
        /// the proxy asks for credentials, a window's Proxy page is answered first: its Retry
        /// sets the sources, or the run is cancelled.
        /// </summary>
        private void OnResolveSource(object sender, ResolveSourceEventArgs e)
        {
            if (IdentifyPayloadType.IsPreReqSvcPackage(e.PackageOrContainerId))
            {
                SetupModel.PreReqService.ConnectAndUpdateDownloadSource();
                while (SetupView != null && SetupModel.PreReqService.IsWaitingForProxyAuthentication && !SetupModel.IsInstallationCancelled)
                {
                    Thread.Sleep(250);
                }
                return;
            }
            string url = IdentifyPayloadType.GetOnDemandPackageUrl(e.PackageOrContainerId);
            if (!string.IsNullOrEmpty(url))
            {
                NetworkCredential credentials = ResolveExternalPayload.Instance.OriginalCredentials;
                _engine.SetDownloadSource(e.PackageOrContainerId, e.PayloadId, url, credentials?.UserName ?? string.Empty, credentials?.Password ?? string.Empty);
            }
        }

        /// <summary>
        /// A proxy that asks for credentials brings up the Proxy page over the current one.
        /// </summary>
        private static void OnProxyAuthenticationNeeded(object sender, EventArgs e)
        {
            if (SetupView != null)
            {
                ExecuteOnDispatcherThread(() => SetupView.ButtonClick_PageChange_Modal(SetupView, null, SetupView.GetPageByName("ProxyPage")));
            }
        }

        /// <summary>
        /// Writes the export or feature-cache file, from the feature tree when a window ran. A
        /// layout run first lays out, beside each payload that is itself a bundle, that bundle's
        /// external payloads, unless DisableRecursiveLayout is set.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            if (SetupModel.IsInstallationCancelled)
            {
                // Cancelled at the Proxy page during apply: the run has already failed.
                return;
            }
            if (e.Status < 0)
            {
                SetupViewModel.SetInstallFailedWithMessage(e.Status, Properties.Resources.Status_InstallationFailed);
                return;
            }
            if (SetupModel.PlannedAction == LaunchAction.Layout && !_engine.ContainsVariable(RecursiveLayout.DisableRecursiveLayoutProperty))
            {
                try
                {
                    foreach (var payload in SetupModel.BootstrapperApplicationData?.WixPayloadProperties ?? Enumerable.Empty<Bentley.InstallFramework.Common.BootstrapperApplicationDataWixPayloadProperties>())
                    {
                        string payloadPath = Path.Combine(SetupModel.LayoutDirectory, payload.Name);
                        if (RecursiveLayout.GetBundleInfo(payloadPath) != null)
                        {
                            RecursiveLayout.DownloadBundleDependencies(payloadPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SetupViewModel.SetInstallFailedWithMessage(ex.HResult, ex.Message);
                    return;
                }
            }
            if (SetupView != null)
            {
                CliConfigFile.PopulateExportDictionary(SetupViewModel);
            }
            if (CliConfigFile.IsExport || CliConfigFile.IsFeatureCachingEnabled)
            {
                _engine.Log(LogLevel.Standard, "OnApplyComplete: Export: " + CliConfigFile.ExportFeaturesProperties());
            }
            SetupViewModel.InstallState = InstallState.Applied;
        }

        /// <summary>
        /// At the end of the run the session is released; Full display shows the finish or error
        /// page, Passive closes its window, and a silent run stops.
        /// </summary>
        private void OnInstallStateChanged(object sender, EventArgs e)
        {
            InstallState state = SetupViewModel.InstallState;
            if (state != InstallState.Applied && state != InstallState.Failed && state != InstallState.DetectedNewer)
            {
                return;
            }
            _sessionMutex.ReleaseMutex();
            if (SetupModel.Display == Display.Full)
            {
                // A run that fails before detect completes has not given the window its
                // DataContext yet; the error page binds to it.
                ExecuteOnDispatcherThread(() =>
                {
                    SetupView.DataContext = SetupViewModel;
                    SetupView.ShowPage(state == InstallState.Applied ? "FinishPage" : "ErrorPage");
                });
            }
            else if (SetupView != null)
            {
                WixInstallBADispatcher.BeginInvoke(new Action(SetupView.Close));
            }
            else
            {
                WixInstallBADispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            }
        }

        private static void ShowPage(string pageName)
        {
            if (SetupView != null)
            {
                ExecuteOnDispatcherThread(() => SetupView.ShowPage(pageName));
            }
        }
    }
}
