/*
 * Shows an in-window modal dialog that blocks its caller. ShowHandlerDialog sets title and
 * message, disables the parent element and pumps the dispatcher until Retry succeeds, Cancel is
 * pressed or CloseHandlerDialog is called, then returns the result. SetParent must come first,
 * because showing and hiding toggle the parent's IsEnabled. The retry function returns success and
 * a message; on failure the message replaces the dialog text and the dialog stays open.
 */
namespace WixInstallBAUserControls
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Threading;
    using WixToolset.BootstrapperApplicationApi;
    using Microsoft.Win32;
	using HtmlAgilityPack;
	using System.Management;

    /// <summary>
    /// Interaction logic for ModalDialog.xaml
    /// </summary>
    public partial class ModalDialog : UserControl
    {
        /// <summary>
        /// Set by HideHandlerDialog to end the wait loop in ShowHandlerDialog.
        /// </summary>
        private bool _hideRequest;
        /// <summary>
        /// Value returned by ShowHandlerDialog: true only after a successful retry or
        /// CloseHandlerDialog(true).
        /// </summary>
        private bool _result;
        private UIElement _parentElement;
        private Func<(bool result, string message)> _retryFunction;

        /// <summary>
        /// Dependency properties so the XAML can bind Title and Message, both starting empty.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ModalDialog), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(ModalDialog), new UIPropertyMetadata(string.Empty));

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        public ModalDialog()
        {
            InitializeComponent();
            // Hidden until ShowHandlerDialog makes it visible.
            Visibility = Visibility.Collapsed;
        }

        public void SetParent(UIElement parent)
        {
            this._parentElement = parent;
        }

        public bool ShowHandlerDialog(string title, string message, Func<(bool result, string message)> retryFunction)
        {
            this.Title = title;
            this.Message = message;
            this.Visibility = Visibility.Visible;
            this._retryFunction = retryFunction;
            this._parentElement.IsEnabled = false;
            this._hideRequest = false;
            this._result = false;
            // Invoking an empty delegate at Background priority lets the dispatcher run queued
            // work of higher priority, such as input and rendering. That way the Retry and Cancel
            // clicks are handled while the caller stays blocked, and the 20 ms sleep keeps the
            // loop from spinning. Dispatcher shutdown also ends the wait, returning false unless a
            // result was set.
            while (!this._hideRequest)
            {
                if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished)
                {
                    break;
                }
                Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                Thread.Sleep(20);
            }
            return this._result;
        }

        /// <summary>
        /// Lets code outside the dialog end the wait with a chosen result.
        /// </summary>
        public void CloseHandlerDialog(bool success)
        {
            this._result = success;
            this.HideHandlerDialog();
        }

        private void HideHandlerDialog()
        {
            this._hideRequest = true;
            this.Visibility = Visibility.Collapsed;
            this._parentElement.IsEnabled = true;
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            var retryResult = this._retryFunction();
            // no retry, error from calling method, show text on UI
            if (!retryResult.result)
            {
                // On failure the dialog stays open showing the returned message, so the user can
                // retry again or cancel.
                this.Message = retryResult.message;
            }
            else //success, return true
            {
                this._result = true;
                this.HideHandlerDialog();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this._result = false;
            this.HideHandlerDialog();
        }
    }
}
