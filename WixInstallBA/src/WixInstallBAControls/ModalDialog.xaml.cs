/*
 * Provides an in-window dialog that blocks its caller until the user answers, while the rest of
 * the window is blurred and disabled. ShowHandlerDialog fills the title and message, hides the
 * parent content and then pumps the dispatcher until one of the buttons or CloseHandlerDialog
 * calls HideHandlerDialog. The shared fields carry the result and the stop flag from the button
 * handlers back to that waiting loop. Every change to Message re-renders the body, turning
 * **bold** markers and {label}(http or https address) pairs into formatted text and clickable
 * links. SetParent must be called before the dialog is shown.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace WixInstallBAControls
{
    /// <summary>
    /// Interaction logic for ModalDialog.xaml
    /// </summary>
    public partial class ModalDialog : UserControl
    {
        public ModalDialog()
        {
            this.InitializeComponent();

            // Starts collapsed so the dialog takes no space until ShowHandlerDialog makes it
            // visible.
            this.Visibility = Visibility.Collapsed;
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ModalDialog), new UIPropertyMetadata(String.Empty));

        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                "Message",
                typeof(string),
                typeof(ModalDialog),
                new UIPropertyMetadata(String.Empty, OnMessageChanged));

        public string Message
        {
            get { return (string)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Matches either text between double asterisks or a braced label followed by an http or
        /// https address in parentheses; the named groups tell the two cases apart.
        /// </summary>
        private static readonly Regex s_inlineRegex = new Regex(@"\*\*(?<bold>[^*]+)\*\*|\{(?<text>.+?)\}\((?<url>https?://[^\s)]+)\)", RegexOptions.Compiled);

        private bool _hideRequest;
        private bool _result;
        private UIElement _parentElement;
        private Func<(bool Success, string Message)> _retryFunction;
        private Action _cancelFunction;

        public void SetParent(UIElement parent)
        {
            this._parentElement = parent;
        }

        /// <summary>
        /// Rebuilds the document as one margin-free paragraph, leaving it empty for blank text and
        /// otherwise splitting the text into plain runs, bold runs and hyperlinks.
        /// </summary>
        private static void SetFlowDocumentWithParsedHyperlinks(FlowDocument document, FrameworkElement resourceOwner, string text)
        {
            if (document is null)
            {
                return;
            }

            document.Blocks.Clear();

            Paragraph paragraph = new Paragraph
            {
                Margin = new Thickness(0)
            };
            document.Blocks.Add(paragraph);

            if (String.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // Walks the matches in order, copying the plain text that lies between them. For
            // "Press **Retry** now" the match starts at 6 with length 9, so "Press " is added,
            // then bold "Retry", and currentIndex becomes 15, leaving " now" for the final run.
            int currentIndex = 0;
            foreach (Match match in s_inlineRegex.Matches(text))
            {
                if (match.Index > currentIndex)
                {
                    paragraph.Inlines.Add(new Run(text.Substring(currentIndex, match.Index - currentIndex)));
                }

                if (match.Groups["bold"].Success)
                {
                    paragraph.Inlines.Add(new Bold(new Run(match.Groups["bold"].Value)));
                }
                else
                {
                    string label = match.Groups["text"].Value;
                    string url = match.Groups["url"].Value;

                    Hyperlink hyperlink = new Hyperlink(new Run(label))
                    {
                        NavigateUri = new Uri(url, UriKind.Absolute),
                        Focusable = false,
                        Cursor = Cursors.Hand
                    };

                    // The style is looked up on the owning control; if none is found the hyperlink
                    // keeps its default look.
                    Style hyperlinkStyle = resourceOwner?.TryFindResource("InstructionalTextHyperlinkStyle") as Style;
                    if (hyperlinkStyle != null)
                    {
                        hyperlink.Style = hyperlinkStyle;
                    }

                    // Opens the address through the shell so the system's default handler is used.
                    hyperlink.Click += (_, __) => System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });

                    paragraph.Inlines.Add(hyperlink);
                }

                currentIndex = match.Index + match.Length;
            }

            if (currentIndex < text.Length)
            {
                paragraph.Inlines.Add(new Run(text.Substring(currentIndex)));
            }
        }

        /// <summary>
        /// Returns true after Retry succeeds, Cancel or CloseHandlerDialog(true), and false after
        /// Quit, CloseHandlerDialog(false) or a dispatcher shutdown.
        /// </summary>
        public Boolean ShowHandlerDialog(String title, String message, Func<(Boolean, String)> retryFunction, Action cancelFunction)
        {
            this.Title = title;
            this.Message = message;

            WixInstallBA.WixInstallBA.SetupViewModel.IsBlurred = true;

            this.Visibility = Visibility.Visible;

            this._retryFunction = retryFunction;
            this._cancelFunction = cancelFunction;

            // Throws if SetParent has not been called, since the parent is disabled here and
            // re-enabled on hide.
            this._parentElement.IsEnabled = false;

            // Both are reset so that a result or close left from an earlier showing does not end
            // this one at once.
            this._hideRequest = false;
            this._result = false;

            while (!this._hideRequest)
            {
                // Stops waiting once the dispatcher shuts down and returns false.
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }

                // Running an empty delegate at Background priority lets the dispatcher first
                // process pending input and rendering, so the buttons stay responsive while this
                // call has not returned; the sleep keeps the loop from spinning.
                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                Thread.Sleep(20);
            }

            return this._result;
        }

        public void CloseHandlerDialog(Boolean success)
        {
            this._result = success;
            this.HideHandlerDialog();
        }

        private void HideHandlerDialog()
        {
            // Setting the flag makes the loop in ShowHandlerDialog exit on its next pass and
            // return the stored result.
            this._hideRequest = true;

            this.Visibility = Visibility.Collapsed;

            WixInstallBA.WixInstallBA.SetupViewModel.IsBlurred = false;

            this._parentElement.IsEnabled = true;
        }

        /// <summary>
        /// A failed retry keeps the dialog open and shows the returned message instead; only
        /// success closes it with true.
        /// </summary>
        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            var result = this._retryFunction();

            if (!result.Success)
            {
                // Update the dialog
                this.Message = result.Message;

                return;
            }

            this._result = true;
            this.HideHandlerDialog();
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            this._result = false;
            this.HideHandlerDialog();
        }

        /// <summary>
        /// The cancel callback is optional; either way the dialog closes and reports true.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._cancelFunction != null)
            {
                this._cancelFunction();
            }

            this._result = true;
            this.HideHandlerDialog();
        }

        /// <summary>
        /// Registered as the Message change callback, so setting Message anywhere, including after
        /// a failed retry, redraws the body.
        /// </summary>
        private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ModalDialog)d).ParseMessageIntoMainContent(e.NewValue as string);
        }

        private void ParseMessageIntoMainContent(string message)
        {
            if (String.IsNullOrWhiteSpace(message))
            {
                this.BodyTextViewer.Document = new FlowDocument();
                return;
            }

            // The new document copies the viewer's font and foreground so the rendered message
            // matches the viewer's settings.
            FlowDocument document = new FlowDocument
            {
                PagePadding = new Thickness(0),
                TextAlignment = TextAlignment.Left,
                FontFamily = this.BodyTextViewer.FontFamily,
                FontSize = this.BodyTextViewer.FontSize,
                FontWeight = this.BodyTextViewer.FontWeight,
                Foreground = this.BodyTextViewer.Foreground
            };

            // Carriage returns are removed before parsing so that only line feeds remain in the
            // text.
            SetFlowDocumentWithParsedHyperlinks(document, this.BodyTextViewer, message.Replace("\r", String.Empty));
            this.BodyTextViewer.Document = document;
        }
    }
}
