/*
 * Acts as a modal prompt asking the user to close running applications, shown inside its parent,
 * and reports whether they were closed. ShowHandlerDialog disables the parent and runs a
 * message-pumping loop on the UI thread until a button hides the dialog, then returns the result
 * that button set. Retry checks the running processes again and closes the dialog only once none
 * are reported; Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using WixInstallBA;

namespace WixInstallBAUserControls
{
    /// <summary>
    /// Interaction logic for CloseAppModalDialog.xaml
    /// </summary>
    public partial class CloseAppModalDialog : UserControl
    {
        /// <summary>
        /// Set by HideHandlerDialog and polled by the wait loop in ShowHandlerDialog.
        /// </summary>
        bool _hideRequest = false;
        bool _result = false;
        UIElement _parent;

        public CloseAppModalDialog()
        {
            InitializeComponent();
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void SetParent(UIElement parent)
        {
            _parent = parent;
        }

        public static readonly DependencyProperty MessageProperty =
         DependencyProperty.Register("Message", typeof(string)
         , typeof(CloseAppModalDialog), new UIPropertyMetadata(string.Empty));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public bool ShowHandlerDialog(string message)
        {
            this.Message = message;
            this.Visibility = System.Windows.Visibility.Visible;
            // _parent must have been set through SetParent beforehand.
            _parent.IsEnabled = false;
            _hideRequest = false;
            _result = false;

            // Each pass invokes an empty delegate at Background priority, which makes the
            // dispatcher first process queued input and rendering, so button clicks run inside
            // this loop; the 20 ms sleep keeps it from spinning, and a dispatcher shutdown ends it
            // with false.
            while (!_hideRequest)
            {
                // HACK: Stop the thread if the application is about to close
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    // A shutdown exit returns false.
                    break;
                }

                // HACK: Simulate "DoEvents"
                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

                Thread.Sleep(20);
            }
            
            return _result;
        }

        private void HideHandlerDialog()
        {
            _hideRequest = true;
            this.Visibility = System.Windows.Visibility.Collapsed;
            _parent.IsEnabled = true;
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // Retry succeeds only when no processes are reported; otherwise the dialog stays open
            // and shows the new list.
            string processes = PromptCloseApplication.GetRunningProcess();
            if(!string.IsNullOrEmpty(processes))
            {
                Message = processes;
            }
            else
            {
                _result = true;
                HideHandlerDialog();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _result = false;
            HideHandlerDialog();
        }
    }
}
