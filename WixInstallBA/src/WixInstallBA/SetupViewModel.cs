using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using WixInstallBA.LayoutUtil;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    /// <summary>
    /// The window's DataContext: the install state, the planned action and the feature and
    /// companion lists the pages show.
    /// </summary>
    public class SetupViewModel : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// ERROR_INSTALL_USEREXIT as an HRESULT, the result of a run the user cancelled.
        /// </summary>
        private const int ErrorInstallUserExit = unchecked((int)0x80070642);
        private readonly SetupModel _model;
        private InstallState _installState = InstallState.Initializing;
        private string _errorMessage;
        private string _countdownMessage;
        private WarningViewModel _warningViewModel;

        public SetupViewModel(SetupModel model)
        {
            _model = model;
            _model.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(SetupModel.PlannedAction))
                {
                    OnPropertyChanged(nameof(PlannedAction));
                }
            };
        }

        public event InstallStateChanged InstallStateChanged;

        public InstallState InstallState
        {
            get => _installState;
            set
            {
                _installState = value;
                InstallStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public LaunchAction PlannedAction
        {
            get => _model.PlannedAction;
            set => _model.PlannedAction = value;
        }

        public bool IsInstallAction => PlannedAction == LaunchAction.Install;

        public bool IsLayoutAction => PlannedAction == LaunchAction.Layout;

        public bool IsModifyAction => PlannedAction == LaunchAction.Modify;

        /// <summary>
        /// Nothing passes a cancel on to the engine, so apply cannot be cancelled once begun,
        /// except while a download waits for the Proxy page: cancelling ends that wait.
        /// </summary>
        public bool IsCancelEnabled => InstallState != InstallState.Applying || _model.IsWaitingForProxyAuthentication;

        /// <summary>
        /// The title-bar close stays off while a modal dialog is up.
        /// </summary>
        public bool IsCloseButtonEnabled => !IsBlurred;

        public bool IsBlurred { get; set; }

        /// <summary>
        /// Cancelling ends the run as failed with the user-exit code, and answers a pending
        /// warning with Cancel, so the engine thread waiting for it goes on.
        /// </summary>
        public bool IsInstallationCancelled
        {
            get => _model.IsInstallationCancelled;
            set
            {
                _model.IsInstallationCancelled = value;
                if (value)
                {
                    SetInstallFailedWithMessage(ErrorInstallUserExit, Properties.Resources.Status_CancelledInstallation);
                    WarningViewModel?.CancelCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// The Next button's wording for the last page; no page shows it.
        /// </summary>
        public string NextButtonText { get; set; }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public string CountdownMessage
        {
            get => _countdownMessage;
            set
            {
                _countdownMessage = value;
                OnPropertyChanged(nameof(CountdownMessage));
            }
        }

        public bool IsRebootPendingDeferred { get; set; }

        /// <summary>
        /// While set, pages marked IsAdvanced are skipped.
        /// </summary>
        public bool IsDefaultInstallationSequence { get; set; }

        /// <summary>
        /// Set once the resolver service has been asked; nothing reads it.
        /// </summary>
        public bool IsInternetDownload { get; set; }

        /// <summary>
        /// Set when the user quits a modal dialog, so the run fails at detect.
        /// </summary>
        public bool ForceFailureAtDetect { get; set; }

        public WarningViewModel WarningViewModel
        {
            get => _warningViewModel;
            set
            {
                _warningViewModel = value;
                OnPropertyChanged(nameof(WarningViewModel));
            }
        }

        public ObservableCollection<FeatureViewModel> FeatureNodes { get; } = new ObservableCollection<FeatureViewModel>();

        public Dictionary<string, FeatureViewModel> FeatureIdToFeatureViewModelMap { get; } = new Dictionary<string, FeatureViewModel>(StringComparer.OrdinalIgnoreCase);

        public ObservableCollection<CompanionProductViewModel> CompanionProductsList { get; } = new ObservableCollection<CompanionProductViewModel>();

        public ObservableCollection<CompanionProductViewModel> CompanionProductFeatureList { get; } = new ObservableCollection<CompanionProductViewModel>();

        /// <summary>
        /// The window has no illustrations (none ship with it), so a page change has none to
        /// update.
        /// </summary>
        public void UpdateIllustrationInstance(Grid page, bool forwards)
        {
        }

        public void SetInstallFailedWithMessage(int errorCode, string message, InstallState installState = InstallState.Failed)
        {
            _model.Engine.Log(LogLevel.Error, $"SetInstallFailedWithMessage: Installation failed with {errorCode}: {message}");
            _model.Result = errorCode;
            ErrorMessage = message;
            InstallState = installState;
        }

        /// <summary>
        /// Builds the feature tree from the layout. Optional top-level features whose Id names a
        /// bundle package are also offered as companions: a companion product when a secondary
        /// sequence bears its Id, a companion feature otherwise; all of them are selected when
        /// every companion feature was asked for.
        /// </summary>
        public void LoadFeatures(bool selectAllCompanionFeatures)
        {
            if (_model.LayoutSettings == null)
            {
                return;
            }
            foreach (FeatureNodeLayout layout in _model.LayoutSettings.Features)
            {
                FeatureViewModel feature = CreateFeature(layout);
                FeatureNodes.Add(feature);
                if (FindPackage(layout.Id) == null || feature.IsVital)
                {
                    continue;
                }
                var secondarySequence = _model.LayoutSettings.SecondarySequences.Find(s => s.Action == layout.Id);
                var companion = new CompanionProductViewModel(feature, secondarySequence?.Action);
                (secondarySequence != null ? CompanionProductsList : CompanionProductFeatureList).Add(companion);
                if (selectAllCompanionFeatures)
                {
                    companion.IsSelected = true;
                }
            }
        }

        private FeatureViewModel CreateFeature(FeatureNodeLayout layout)
        {
            string name = FindPackage(layout.Id)?.DisplayName;
            var feature = new FeatureViewModel(layout, string.IsNullOrEmpty(name) ? layout.Id : name);
            FeatureIdToFeatureViewModelMap[layout.Id] = feature;
            foreach (FeatureNodeLayout child in layout.Features)
            {
                feature.SubFeatures.Add(CreateFeature(child));
            }
            return feature;
        }

        private Bentley.InstallFramework.Common.BootstrapperApplicationDataWixPackageProperties FindPackage(string id)
        {
            return _model.BootstrapperApplicationData?.WixPackageProperties?.FirstOrDefault(p => string.Equals(p.Package, id, StringComparison.OrdinalIgnoreCase));
        }
    }
}
