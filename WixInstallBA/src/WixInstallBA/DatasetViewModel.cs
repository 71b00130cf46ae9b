using System;

namespace WixInstallBA
{
    /// <summary>
    /// Wraps a FeatureViewModel for the dataset list; apart from visibility, every value is read
    /// from and written to that feature.
    /// </summary>
    public class DatasetViewModel : SetupNotifyPropertyChanged
    {
        bool _isDatasetVisible;
        FeatureViewModel _featureViewModel;

        /// <summary>
        /// The feature must be non-null, because the constructor subscribes to its state change
        /// event.
        /// </summary>
        public DatasetViewModel(FeatureViewModel fvm)
        {
            this.FeatureViewModel = fvm;
            this.IsDatasetVisible = true;
            // Listen on the FVM and its state to be able to communicate it when needed
            this.FeatureViewModel.FeatureStateChanged += (object sender, EventArgs args) =>
            {
                // Both properties read from the feature, so they are re-raised whenever its state
                // changes; Name and BackupState are not re-raised here.
                OnPropertyChanged("IsChecked");
                OnPropertyChanged("IsSelectionEnabled");
            };
        }

        /// <summary>
        /// Control the visibility of the Dataset View
        /// </summary>
        public bool IsDatasetVisible
        {
            get { return _isDatasetVisible; }
            set
            {
                _isDatasetVisible = value;
                OnPropertyChanged("IsDatasetVisible");
            }
        }

        /// <summary>
        /// The FVM that represents the Dataset
        /// </summary>
        public FeatureViewModel FeatureViewModel
        {
            get { return _featureViewModel; }
            set { _featureViewModel = value; }
        }

        /// <summary>
        /// The name of the dataset to be used in the UI
        /// as we determined that the feature name may not be 
        /// necessary to the users
        /// </summary>
        public string Name
        {
            get { return FeatureViewModel.Name; }
        }

        /// <summary>
        /// Tells if the Feature will be installed.
        /// </summary>
        public bool IsChecked
        {
            get { return this.FeatureViewModel.IsChecked; }
            set { 
                // The write goes to the feature, and this wrapper raises its own notification for
                // bound views.
                this.FeatureViewModel.IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Determines if the Feature should be backup.
        /// </summary>
        public int BackupState
        {
            get { return this.FeatureViewModel.BackupState; }
            set
            {
                this.FeatureViewModel.BackupState = value;
                OnPropertyChanged("BackupState");
            }
        }

        /// <summary>
        /// Tells if the Feature checkbox will appear as enabled to the users.
        /// </summary>
        public bool IsSelectionEnabled
        {
            get { return this.FeatureViewModel.IsSelectionEnabled; }
            set {
                this.FeatureViewModel.IsSelectionEnabled = value;
                OnPropertyChanged("IsSelectionEnabled");
            }
        }
    }
}
