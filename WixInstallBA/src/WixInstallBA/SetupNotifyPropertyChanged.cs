using System.ComponentModel;
using System.Diagnostics;

namespace WixInstallBA
{
    /// <summary>
    /// Base class to support INotifyPropertyChanged
    /// </summary>
    public class SetupNotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first keeps a subscriber removed on another thread
            // from causing a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Compiled only in DEBUG builds, so calls to it are removed from release builds.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
