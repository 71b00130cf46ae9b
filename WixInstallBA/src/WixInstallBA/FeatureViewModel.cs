using System;
using System.Collections.ObjectModel;
using System.Linq;
using WixInstallBA.LayoutUtil;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    /// <summary>
    /// One node of the feature tree, built from a FeatureNodeLayout. IsChecked decides whether
    /// the feature is planned; FeatureNodeMachineState holds what detect found on the machine.
    /// </summary>
    public class FeatureViewModel
    {
        private bool _isChecked;
        private bool _isSelectionEnabled;

        public FeatureViewModel(FeatureNodeLayout layout, string name)
        {
            Id = layout.Id;
            Name = name;
            IsVital = !layout.Optional.YesNoToBool();
            _isChecked = IsVital || layout.Selected.YesNoToBool();
            IsSelected = _isChecked;
            _isSelectionEnabled = !IsVital;
        }

        public event FeatureStateChanged FeatureStateChanged;

        public string Id { get; }

        public string Name { get; }

        /// <summary>
        /// A feature that is not optional is always installed.
        /// </summary>
        public bool IsVital { get; }

        public ObservableCollection<FeatureViewModel> SubFeatures { get; } = new ObservableCollection<FeatureViewModel>();

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                FeatureStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsSelected { get; set; }

        public bool IsSelectionEnabled
        {
            get => _isSelectionEnabled;
            set
            {
                _isSelectionEnabled = value;
                FeatureStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int BackupState { get; set; }

        /// <summary>
        /// Unchecked when the feature is not checked, Checked when it and its whole subtree are,
        /// CheckedPartially otherwise.
        /// </summary>
        public FeatureTreeNodeState IsCheckedInFeatureTree
        {
            get
            {
                if (!IsChecked)
                {
                    return FeatureTreeNodeState.Unchecked;
                }
                return SubFeatures.All(f => f.IsCheckedInFeatureTree == FeatureTreeNodeState.Checked) ? FeatureTreeNodeState.Checked : FeatureTreeNodeState.CheckedPartially;
            }
        }

        /// <summary>
        /// Set when detect finds an installed package that this one replaces by a major upgrade.
        /// </summary>
        public bool IsPackageMajorUpgradeDetected { get; set; }

        public FeatureNodeStatus FeatureNodeMachineState { get; set; } = new FeatureNodeStatus(FeatureState.Unknown);
    }

    /// <summary>
    /// A row of the companion lists: a package feature offered beside the main product. A
    /// companion product has its own pages, the secondary sequence named SecSeqName.
    /// </summary>
    public class CompanionProductViewModel : SetupNotifyPropertyChanged
    {
        private bool _isCompanionProductSelecatable = true;
        private bool _isCompanionFeatureSelecatable = true;
        private string _errorMessage;
        private bool _errorMessageVisibility;
        private string _companionUpgradeMessage;
        private bool _companionUpgradeMessageVisibility;

        public CompanionProductViewModel(FeatureViewModel featureViewModel, string secSeqName)
        {
            FeatureViewModel = featureViewModel;
            PackageID = featureViewModel.Id;
            CheckBoxContent = featureViewModel.Name;
            SecSeqName = secSeqName;
            // The row shows its feature's check, so what is ticked is what is planned.
            FeatureViewModel.FeatureStateChanged += (object sender, EventArgs args) => OnPropertyChanged(nameof(IsSelected));
        }

        public FeatureViewModel FeatureViewModel { get; }

        public string PackageID { get; }

        public string CheckBoxContent { get; }

        public string SecSeqName { get; }

        /// <summary>
        /// Ticking or unticking a row checks or unchecks its feature for planning.
        /// </summary>
        public bool IsSelected
        {
            get => FeatureViewModel.IsChecked;
            set => FeatureViewModel.IsChecked = value;
        }

        public bool IsCompanionProductSelecatable
        {
            get => _isCompanionProductSelecatable;
            set
            {
                _isCompanionProductSelecatable = value;
                OnPropertyChanged(nameof(IsCompanionProductSelecatable));
            }
        }

        public bool IsCompanionFeatureSelecatable
        {
            get => _isCompanionFeatureSelecatable;
            set
            {
                _isCompanionFeatureSelecatable = value;
                OnPropertyChanged(nameof(IsCompanionFeatureSelecatable));
            }
        }

        public bool IsVisible { get; } = true;

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool ErrorMessageVisibility
        {
            get => _errorMessageVisibility;
            set
            {
                _errorMessageVisibility = value;
                OnPropertyChanged(nameof(ErrorMessageVisibility));
            }
        }

        public string CompanionUpgradeMessage
        {
            get => _companionUpgradeMessage;
            set
            {
                _companionUpgradeMessage = value;
                OnPropertyChanged(nameof(CompanionUpgradeMessage));
            }
        }

        public bool CompanionUpgradeMessageVisibility
        {
            get => _companionUpgradeMessageVisibility;
            set
            {
                _companionUpgradeMessageVisibility = value;
                OnPropertyChanged(nameof(CompanionUpgradeMessageVisibility));
            }
        }
    }
}
