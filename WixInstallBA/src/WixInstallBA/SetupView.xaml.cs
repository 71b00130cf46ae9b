/*
 * Hosts the installer window. EndInit loads each page user control, either from an assembly named
 * in the layout settings or from SetupPagesLib.dll, and adds it to SetupPanel collapsed and
 * disabled. Navigation runs on pairs of stacks of page grids: the forward stack holds the pages
 * still to come, with the next one on top, and the backward stack receives each page that was
 * shown or skipped. Moving in one direction pops from one stack and pushes onto the other. Every
 * animated page switch goes through OnPageChanged and Animation_PageChange, which set _currentPage
 * to the newly visible, enabled page and run the illustration timer only on the progress page. A
 * PlannedAction dependency property, bound to the data context, rebuilds the sequence when the
 * view model's planned action changes; ShowAndWait pumps the dispatcher until Window_Loaded has
 * done its one-time setup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WixInstallBA.CLI;
using WixToolset.BootstrapperApplicationApi;
using WixInstallBALayouts;
using WixInstallBAControls;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using WixInstallBA.LayoutUtil;

namespace WixInstallBA
{
    /// <summary>
    /// Interaction logic for SetupView.xaml, which is the main Window class for WiX toolset
    /// </summary>
    public partial class SetupView : Window, IDisposable
    {
        /// <summary>
        /// Error code passed to SetInstallFailedWithMessage when a requested UI or secondary
        /// sequence name has no entry in the layout settings.
        /// </summary>
        private const int ErrorInvalidParameter = 87;
        /// <summary>
        /// Widths in device-independent pixels used by ApplyResponsiveHorizontalLayout; 1282 is the
        /// window width kept whenever the work area minus its margin is at least that wide.
        /// </summary>
        private const double DefaultWindowWidth = 1282d;
        private const double HorizontalWindowPadding = 64d;
        private const double SetupPanelLeftMargin = 32d;
        private const double DefaultSetupPanelWidth = 504d;
        private const double DefaultImageWidth = 680d;
        private const double MinSetupPanelWidth = 420d;
        private const double MinImageWidth = 120d;
        private const double WorkAreaHorizontalMargin = 16d;
        /// <summary>
        /// Created lazily by StartIllustrationTimer and kept for the window's lifetime;
        /// OnPageChanged runs it only while the progress page is the target page.
        /// </summary>
        private DispatcherTimer _illustrationTimer;
        /// <summary>
        /// Reset by ShowAndWait and set by the first Window_Loaded, so ShowAndWait returns only
        /// after the initializing page is visible.
        /// </summary>
        private ManualResetEvent _windowLoadedEvent;
        /// <summary>
        /// The constructor assigns SetupPanel to these four page fields; EndInit's special handlers
        /// overwrite them with the real page grids once those controls are loaded.
        /// </summary>
        private Grid _initializingPage;
        private Grid _progressPage;
        private Grid _cancelPage;
        private Grid _eulaPage;
        /// <summary>
        /// The page currently shown. It is set by Animation_PageChange, ShowPage, Window_Loaded and
        /// the passive branch of OnPlannedActionPropertyChanged. Most checks compare pages by Name
        /// rather than by reference.
        /// </summary>
        private Grid _currentPage;
        /// <summary>
        /// Guards the part of Window_Loaded that must run only once, because Loaded can be raised
        /// more than once for a window.
        /// </summary>
        private bool _windowInitialSetupExecuted;
        public Grid CurrentPage { get => _currentPage; }
        public Grid ProgressPage { get => _progressPage; }
        /// <summary>
        /// Pages still to visit in the active display sequence. Sequences are pushed in reversed
        /// order, so the first name in the comma list ends up on top and is popped first.
        /// </summary>
        private readonly Stack<Grid> _uiSequenceForward = new Stack<Grid>();
        /// <summary>
        /// Pages that were left or skipped, with the most recent on top; popping it goes back one
        /// step, and FindNextDisplayPage moves pages between this stack and the forward one.
        /// </summary>
        private readonly Stack<Grid> _uiSequenceBackward = new Stack<Grid>();
        /// <summary>
        /// Maps each layout-supplied page grid that has no special handler to the control that
        /// hosts it; the value is null when that control does not derive from UserControlBase.
        /// </summary>
        private readonly Dictionary<Grid, UserControlBase> _gridToUserControlMap = new Dictionary<Grid, UserControlBase>();
        /// <summary>
        /// Not readonly because FindNextSecondaryProductPage replaces it with the stack stored in
        /// _secondarySequences, which is then popped directly rather than copied.
        /// </summary>
        private Stack<Grid> _secForwardSequence = new Stack<Grid>();
        private readonly Stack<Grid> _secBackwardSequence = new Stack<Grid>();
        // Single-forward walk stacks for the primary product sequence (mirrors _secForwardSequence /
        // _secBackwardSequence for the secondary sequence).
        private readonly Stack<Grid> _primaryForwardSequence = new Stack<Grid>();
        private readonly Stack<Grid> _primaryBackwardSequence = new Stack<Grid>();
        /// <summary>
        /// Secondary page stacks keyed by the secondary sequence's Action string, filled by
        /// UpdateSecondarySequence and read by GetSecondarySequence.
        /// </summary>
        private readonly Dictionary<string, Stack<Grid>> _secondarySequences = new Dictionary<string, Stack<Grid>>();
        /// <summary>
        /// Pages to return to after a modal page. ButtonClick_PageChange_Modal pushes to it and
        /// ModalBack pops from it; it is cleared whenever a sequence restarts or ShowPage jumps
        /// directly to a page.
        /// </summary>
        private readonly Stack<Grid> _modalPageHistory = new Stack<Grid>();
        /// <summary>
        /// Bound to the data context's PlannedAction in Window_DataContextChanged; every change in
        /// value runs OnPlannedActionPropertyChanged, which rebuilds the navigation sequence.
        /// </summary>
        private static readonly DependencyProperty s_plannedActionProperty =
                                                DependencyProperty.Register("PlannedAction", typeof(LaunchAction),
                                                typeof(SetupView),
                                                new PropertyMetadata(LaunchAction.Unknown, OnPlannedActionPropertyChanged));
        /// <summary>
        /// Selects which ModalDialog buttons ShowModalDialog collapses; ErrorDialog, the default,
        /// leaves the buttons untouched.
        /// </summary>
        public enum DialogType { HelpDialog, InfoDialog, ErrorDialog, WarningDialog};
        /// <summary>
        /// The dispatcher exposed by WixInstallBA; the Closed handler shuts it down.
        /// </summary>
        private static Dispatcher WixInstallBADispatcher => WixInstallBA.WixInstallBADispatcher;
        /// <summary>
        /// Any exception during construction is logged through the engine and swallowed, so the
        /// caller still receives a window object.
        /// </summary>
        public SetupView()
        {
            try
            {
                // Initialize pages
                _initializingPage = SetupPanel;
                _progressPage = SetupPanel;
                _cancelPage = SetupPanel;
                _eulaPage = SetupPanel;
                // Closing the window shuts down the WixInstallBA dispatcher, which ends the
                // message loop that dispatcher is running.
                this.Closed += (sender, e) =>
                {
                    WixInstallBADispatcher.InvokeShutdown();
                };

                InitializeComponent();
                // Gives the modal dialog SetupPanel as its parent, which the dialog can only have
                // once InitializeComponent has created the named elements.
                ModalDialog.SetParent(SetupPanel);
            }
            catch (Exception ex)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Populates SetupPanel before the base initialization completes. Pages listed in
        /// LayoutSettings.Pages are loaded first; each special page those entries do not supply is
        /// then loaded from SetupPagesLib.dll. The whole body, including base.EndInit, runs only
        /// when LayoutSettings is non-null.
        /// </summary>
        public override void EndInit()
        {
            // Records the special page keys already supplied by the layout, so the second loop
            // loads only the ones still absent from SetupPagesLib.dll.
            HashSet<string> processedUserControls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Keys are page file names with "UserControl.xaml" removed. The first four handlers
            // capture grids the view navigates to directly; the no-op handlers exist only so that
            // those pages are always loaded, from the layout or from the common library.
            Dictionary<string, Action<Grid>> specialHandlers = new Dictionary<string, Action<Grid>>
            {
                { "Initializing", grid => _initializingPage = grid },
                { "Progress", grid => _progressPage = grid },
                { "Cancel", grid => _cancelPage = grid },
                { "Eula", grid => _eulaPage = grid },
                { "Finish", grid => { } },
                { "Proxy", grid => { } },
                { "Error", grid => { } },
                { "RedefineWixPackageCache", grid => { } },
                { "Warning", grid => { } },
                { "PendingRestart", grid => { } },
                { "RunningProcesses", grid => { } },
            };

            if (WixInstallBA.SetupModel.LayoutSettings != null)
            {
                // getting component library to get exe/msi/msp page
                foreach (Dialog page in WixInstallBA.SetupModel.LayoutSettings.Pages)
                {
                    Assembly assembly = null;
                    try
                    {
                        // Page assemblies are resolved relative to the engine variable
                        // WixExtractedTempFolder. A load failure is logged and that page is
                        // skipped, without stopping the remaining pages.
                        assembly = Assembly.LoadFrom(Path.Combine(WixInstallBA.SetupModel.SafeStringVariable("WixExtractedTempFolder"), page.Source));
                    }
                    catch (Exception ex)
                    {
                        WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Loading component " + page.Xaml + " got exception " + ex.Message);
                    }

                    if (assembly == null)
                    {
                        continue;
                    }

                    var assemName = assembly.GetName();
                    UserControl pageControl;
                    try
                    {
                        // Builds a WPF pack URI of the form /Name;vVersion;component/path.
                        // Including the version selects the exact assembly just loaded by
                        // LoadFrom.
                        WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, $"Loading component /{assemName.Name};v{assemName.Version};component/{page.Xaml}");
                        pageControl = Application.LoadComponent(new Uri($"/{assemName.Name};v{assemName.Version};component/{page.Xaml}", UriKind.RelativeOrAbsolute)) as UserControl;
                    }
                    catch (Exception e)
                    {
                        WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, e.Message + "\r\n" + e.StackTrace);
                        WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, $"Cannot load component /{assemName.Name};v{assemName.Version};component/{page.Xaml}");
                        continue;
                    }
                    if (pageControl != null)
                    {
                        // The grid is looked up by the layout entry's Name in the control's name
                        // scope; if it is absent, the control is never added to SetupPanel.
                        Grid pageGrid = pageControl.FindName(page.Name) as Grid;
                        if (pageGrid != null)
                        {
                            // Every page starts hidden with its host control disabled; only the
                            // page made current is shown and enabled. The grid must be the direct
                            // child of its UserControl for the Parent cast to work.
                            pageGrid.Visibility = Visibility.Collapsed;
                            (pageGrid.Parent as UserControl).IsEnabled = false;
                            SetupPanel.Children.Add(pageControl);

                            // Derives the handler key from the XAML file name, for example
                            // "EulaUserControl.xaml" becomes "Eula"; Replace removes every
                            // occurrence of the suffix.
                            string key = page.Xaml.Replace("UserControl.xaml", string.Empty);

                            // A special page supplied by the layout runs its handler here and is
                            // marked as processed. If two layout entries share a key, the later
                            // one's grid overwrites the field.
                            if (specialHandlers.ContainsKey(key))
                            {
                                specialHandlers[key](pageGrid);
                                processedUserControls.Add(key);
                            }
                            else
                            {
                                // Only non-special pages are mapped; Add throws if the same grid
                                // is added twice.
                                _gridToUserControlMap.Add(pageGrid, pageControl as UserControlBase);
                            }
                        }
                    }
                }

                // getting next available page from common library
                string setupPagesLibFileName = "SetupPagesLib.dll";
                // The common page library sits in the same extracted folder. The pack URIs below
                // need its assembly name and version.
                Assembly asm = Assembly.LoadFrom(Path.Combine(WixInstallBA.SetupModel.SafeStringVariable("WixExtractedTempFolder"), setupPagesLibFileName));
                if (asm == null)
                {
                    throw new Exception("Cannot load " + setupPagesLibFileName);
                }

                // this is required because dll is not loaded again by LoadComponent
                AssemblyName assemblyName = asm.GetName();
                // For each special page the layout did not supply, loads "{name}UserControl.xaml"
                // and finds the grid "{name}Page". For example, "Progress" uses
                // ProgressUserControl.xaml and its grid ProgressPage. A missing control or grid
                // throws, which ends EndInit before base.EndInit runs.
                foreach (string pageName in specialHandlers.Keys)
                {
                    if (!processedUserControls.Contains(pageName))
                    {
                        UserControl pageControl = Application.LoadComponent(new Uri($"/{assemblyName.Name};v{assemblyName.Version};component/{pageName}UserControl.xaml", UriKind.RelativeOrAbsolute)) as UserControl;
                        if (pageControl == null)
                        {
                            throw new Exception($"User Control not found: {pageName}");
                        }

                        Grid pageGrid = pageControl.FindName($"{pageName}Page") as Grid;
                        if (pageGrid == null)
                        {
                            throw new Exception($"Page not found: {pageName}");
                        }
                        pageGrid.Visibility = Visibility.Collapsed;
                        (pageGrid.Parent as UserControl).IsEnabled = false;
                        SetupPanel.Children.Add(pageControl);
                        // Runs the handler so that, for example, _progressPage refers to the grid
                        // from the common library.
                        specialHandlers[pageName](pageGrid);
                    }
                }

                base.EndInit();
            }
        }

        // Event handler for >Next Button Click
        public void ButtonClick_PageChange_Next(object sender, RoutedEventArgs e)
        {
            // A null result means there is nowhere to go forward, so the click does nothing and
            // the current page stays.
            Grid nextPage = FindNextDisplayPage(true);
            if (nextPage == null)
            {
                return;
            }

            // When the sequence yields the page already shown, the error is logged and the search
            // runs once more, popping the next candidate.
            if (nextPage.Name == _currentPage.Name)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "In Sequence current and the forward UI are same, please change the sequence and try again");
                nextPage = FindNextDisplayPage(true);
            }
            // Switches with forwards left true so the illustration update treats this as a forward
            // step.
            OnPageChanged(nextPage);
        }

        // Event handler Back Buton Click
        public void ButtonClick_PageChange_Back(object sender, RoutedEventArgs e)
        {
            // Back walks the same stacks in reverse: pages are popped from _uiSequenceBackward and
            // the current page is pushed onto the forward stack.
            Grid nextPage = FindNextDisplayPage(false);
            if (nextPage == null)
            {
                return;
            }

            if (nextPage.Name == _currentPage.Name)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "In Sequence current and the backward UI are same, please change the sequence and try again");
                nextPage = FindNextDisplayPage(false);
            }
            // Passes forwards = false so UpdateIllustrationInstance knows the move is backwards.
            OnPageChanged(nextPage, false);
        }

        // Event handler OptionsPage Click that handles advanced installation options
        public void ButtonClick_PageChange_Modal(object sender, RoutedEventArgs e, Grid modalPage, bool forwards = true)
        {
            // Clicking the modal button while its page is already shown is ignored, so the same
            // page is never pushed twice onto the modal history.
            if (_currentPage.Name == modalPage.Name)
            {
                return;
            }

            // Remembers the page to return to. The sequence stacks are not touched, so after the
            // modal page the ordinary Next/Back walk continues where it left off.
            _modalPageHistory.Push(_currentPage);
            OnPageChanged(modalPage, forwards);
        }

        public void ButtonClick_PageChange_ModalBack(object sender, RoutedEventArgs e, bool forwards = false)
        {
            // With no recorded modal origin there is nothing to return to, so the click is
            // ignored.
            if (_modalPageHistory.Count == 0)
            {
                return;
            }

            OnPageChanged(_modalPageHistory.Pop(), forwards);
        }

        // Event handler CancelButton_PageChange Click
        public void ButtonClick_PageChange_CancelPage(object sender, RoutedEventArgs e)
        {
            // In the terminal states Applied, Failed and DetectedNewer, cancelling simply closes
            // the window. Otherwise the cancel page is shown as a modal page, but only while the
            // view model allows cancelling; in any other case nothing happens.
            if (WixInstallBA.SetupViewModel.InstallState == InstallState.Applied || WixInstallBA.SetupViewModel.InstallState == InstallState.Failed || WixInstallBA.SetupViewModel.InstallState == InstallState.DetectedNewer)
            {
                this.Close();
            }
            else if (WixInstallBA.SetupViewModel.IsCancelEnabled)
            {
                ButtonClick_PageChange_Modal(sender, e, _cancelPage, false);
            }
        }

        // Event handler for Progress Page
        public void ButtonClick_PageChange_ProgressPage(object sender, RoutedEventArgs e)
        {
            // The page left behind goes onto the backward stack so that Back from a later page can
            // reach it.
            if (_currentPage != null)
            {
                _uiSequenceBackward.Push(_currentPage);
            }
            OnPageChanged(_progressPage);
        }

        // Event handler for application level actions (Close application, Minimize, )
        public void ButtonClick_MinimizeApplication(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        public void ButtonClick_CancelApplication(object sender, RoutedEventArgs e)
        {
            // Only sets the view model's cancellation flag; this handler changes no page.
            SetupViewModel setupViewModel = WixInstallBA.SetupViewModel;
            if (setupViewModel != null)
            {
                setupViewModel.IsInstallationCancelled = true;
            }
        }

        public void ButtonClick_CloseApplication(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns the next page in the given direction, or null. The current page is first
        /// recorded on the opposite stack. Candidates are then popped and tested for availability,
        /// the deferred-reboot detour, their layout Condition and the Advanced flag; each rejected
        /// page goes to the opposite stack. For example, with forward [A,B] and current
        /// Initializing, Next returns A; Next again pushes A backward and returns B; Back then
        /// pushes B forward and returns A.
        /// </summary>
        private Grid FindNextDisplayPage(bool forwards = true)
        {
            Stack<Grid> uiSequenceStackCurrentOrder = forwards ? _uiSequenceForward : _uiSequenceBackward;
            Stack<Grid> uiSequenceStackOppossiteOrder = forwards ? _uiSequenceBackward : _uiSequenceForward;
            // The initializing and progress pages are never recorded, so Back cannot return to
            // them. The current page is also not pushed when it already sits on top of the stack
            // about to be popped.
            if (_currentPage != null && _currentPage.Name != _initializingPage.Name && _currentPage.Name != _progressPage.Name)
            {
                if (uiSequenceStackCurrentOrder.Count == 0 || uiSequenceStackCurrentOrder.Peek() != _currentPage)
                {
                    uiSequenceStackOppossiteOrder.Push(_currentPage);
                }
            }
            // Exactly one page left forward means this call returns the last page of the sequence,
            // so its Next button shows the Layout or Modify title for those planned actions. Every
            // other step gets the plain Next title.
            if (uiSequenceStackCurrentOrder.Count == 1 && forwards)
            {
                switch (WixInstallBA.SetupViewModel.PlannedAction)
                {
                    case LaunchAction.Layout:
                        WixInstallBA.SetupViewModel.NextButtonText = Properties.Resources.LayoutButton_Title;
                        break;
                    case LaunchAction.Modify:
                        WixInstallBA.SetupViewModel.NextButtonText = Properties.Resources.ModifyButton_Title;
                        break;
                    default:
                        WixInstallBA.SetupViewModel.NextButtonText = Properties.Resources.NextButton_Title;
                        break;
                }
            }
            else
            {
                WixInstallBA.SetupViewModel.NextButtonText = Properties.Resources.NextButton_Title;
            }

            while (uiSequenceStackCurrentOrder.Count > 0)
            {
                Grid nextPage = uiSequenceStackCurrentOrder.Pop();
                // Unavailable pages move to the opposite stack instead of being dropped, so a walk
                // in the other direction tests them again.
                if (!IsPageAvailable(nextPage))
                {
                    uiSequenceStackOppossiteOrder.Push(nextPage);
                    continue;
                }
                // With a deferred reboot pending, PendingRestartPage is shown once before
                // InstallationPreferencePage. The preference page is pushed back so the next Next
                // returns it; the name check stops the detour from repeating when the restart page
                // is the one being left.
                if (forwards
                    && WixInstallBA.SetupViewModel.IsRebootPendingDeferred
                    && string.Equals(nextPage.Name, "InstallationPreferencePage", StringComparison.Ordinal))
                {
                    Grid pendingRestartPage = GetPageByName("PendingRestartPage");
                    if (pendingRestartPage != null && !string.Equals(_currentPage?.Name, pendingRestartPage.Name, StringComparison.Ordinal))
                    {
                        uiSequenceStackCurrentOrder.Push(nextPage);
                        return pendingRestartPage;
                    }
                }
                // Pages without a layout entry, such as ones that only the common library
                // provides, are shown without any condition.
                Dialog dlg = WixInstallBA.SetupModel.LayoutSettings.Pages.Find(dlg => dlg.Name == nextPage.Name);
                if (dlg == null)
                {
                    return nextPage;
                }

                // The layout Condition is evaluated by the engine; an empty condition always
                // passes.
                if (string.IsNullOrEmpty(dlg.Condition) || WixInstallBA.SetupModel.Engine.EvaluateCondition(dlg.Condition))
                {
                    bool isAdvanced = StrValueInterpreter.YesNoToBool(dlg.IsAdvanced);
                    // In the default installation sequence, Advanced pages are passed over onto
                    // the opposite stack, so they stay in the walk if the sequence changes.
                    if (WixInstallBA.SetupViewModel.IsDefaultInstallationSequence && isAdvanced)
                    {
                        // Skip pages flagged as Advanced when Default Installation is selected; they will appear when Customize is selected
                        uiSequenceStackOppossiteOrder.Push(nextPage);
                        continue;
                    }

                    return nextPage;
                }
                uiSequenceStackOppossiteOrder.Push(nextPage);
            }

            // When the forward stack runs out, install actions end on the EULA page. Layout and
            // modify actions plan immediately and go to the progress page, so calling this forward
            // on an empty stack starts planning. Backwards, or for other actions, the result is
            // null.
            if (WixInstallBA.SetupViewModel.IsInstallAction && forwards)
            {
                return _eulaPage;
            }
            else if ((WixInstallBA.SetupViewModel.IsLayoutAction || WixInstallBA.SetupViewModel.IsModifyAction) && forwards) // no eula page
            {
                WixInstallBA.Plan();
                return _progressPage;
            }

            return null;
        }

        // This function manages navigation between the user control pages (e.g. Welcome, Progress, Finish...).
        private void Animation_PageChange(Grid thisPage, Grid nextPage)
        {
            if (thisPage == null || nextPage == null)
            {
                return;
            }
            Storyboard story = new Storyboard();

            List<UIElement> elementsToAnimate = new List<UIElement> { nextPage };
            // When both pages host a SetupPanelLayout, only the new page's main content and action
            // buttons fade, so the shared frame does not flicker; otherwise the whole new grid
            // fades.
            if (thisPage.Children.Count > 0 && nextPage.Children.Count > 0 && thisPage.Children[0] is SetupPanelLayout)
            {
                if (nextPage.Children[0] is SetupPanelLayout nextSetupPanel)
                {
                    elementsToAnimate = nextSetupPanel.MainContent.Concat(nextSetupPanel.ActionButtonsContent).ToList();
                }
            }

            foreach (var element in elementsToAnimate)
            {
                // Opacity is set to 0 before the storyboard starts so that nothing shows at full
                // opacity before the animation's first frame.
                element.Opacity = 0;

                DoubleAnimation animLoad = new DoubleAnimation()
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(0.3),
                    AccelerationRatio = 0.2,
                    DecelerationRatio = 0.8
                };

                Storyboard.SetTarget(animLoad, element);
                Storyboard.SetTargetProperty(animLoad, new PropertyPath("Opacity"));
                story.Children.Add(animLoad);
            }

            // The old page is hidden and its host disabled first, so only the new page can take
            // input.
            thisPage.Visibility = Visibility.Collapsed;
            (thisPage.Parent as UserControl).IsEnabled = false;
            // Restores the old page's local opacity to 1, since it was set to 0 if that page was
            // once faded in as a whole grid.
            thisPage.Opacity = 1;
            (nextPage.Parent as UserControl).IsEnabled = true;
            nextPage.Visibility = Visibility.Visible;
            // _currentPage changes only here, after the swap, so callers see the old page until
            // this method runs.
            _currentPage = nextPage;
            story.Begin();
        }

        /// <summary>
        /// Searches the name scope of each UserControl in the SetupPanel of WixInstallBA.SetupView,
        /// returning the first Grid with that name or null.
        /// </summary>
        public Grid GetPageByName(string pageName)
        {
            Grid pageGrid = null;
            foreach (var child in WixInstallBA.SetupView.SetupPanel.Children)
            {
                if (child is UserControl ucItem)
                {
                    pageGrid = ucItem.FindName(pageName) as Grid;
                    if (pageGrid != null)
                    {
                        break;
                    }
                }
            }

            return pageGrid;
        }

        private void StartIllustrationTimer()
        {
            // The timer is built once. Each 30-second tick refreshes the illustration for whatever
            // page is current at that moment, using forwards = true.
            if (_illustrationTimer == null)
            {
                _illustrationTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(30)
                };
                _illustrationTimer.Tick += (s, e) =>
                {
                    WixInstallBA.SetupViewModel.UpdateIllustrationInstance(_currentPage, true);
                };
            }

            // Calls Start only when the timer is stopped, so re-entering the progress page leaves
            // a running timer alone.
            if (!_illustrationTimer.IsEnabled)
            {
                _illustrationTimer.Start();
            }
        }

        private void StopIllustrationTimer()
        {
            if (_illustrationTimer != null && _illustrationTimer.IsEnabled)
            {
                _illustrationTimer.Stop();
            }
        }

        /// <summary>
        /// All animated page switches go through here. The timer runs only for the progress page,
        /// and the illustration is updated for the target page before the visual swap, using the
        /// direction the caller passes.
        /// </summary>
        private void OnPageChanged(Grid nextPage, bool forwards = true)
        {
            if (nextPage == _progressPage)
            {
                StartIllustrationTimer();
            }
            else
            {
                StopIllustrationTimer();
            }

            WixInstallBA.SetupViewModel.UpdateIllustrationInstance(nextPage, forwards);
            Animation_PageChange(_currentPage, nextPage);
        }

        /// <summary>
        /// True while a backward page exists; the view can use this to decide whether Back should
        /// be offered.
        /// </summary>
        public bool IsUISequenceContainsBackPage { get => _uiSequenceBackward.Any(); }
        public bool IsUISequenceContainsForwardPage { get => _uiSequenceForward.Any(); }

        /// <summary>
        /// Empties only the two display stacks; the secondary, primary-product and modal stacks
        /// keep their contents.
        /// </summary>
        public void ClearUISequence()
        {
            _uiSequenceForward.Clear();
            _uiSequenceBackward.Clear();
        }

        /// <summary>
        /// Attempts to open a custom modal alert with provided arguments and executes callback based on the input.
        /// The executor thread pauses till user click one of the button or closes the window
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="message">Message to be displayed in the main rich text box</param>
        /// <param name="quitMessage">Message to be quit</param>
        /// <param name="retryFunction">The method that returns a bool that indicates if the condition is met using the callback method</param>
        /// <param name="cancelFunction">Method to call when the dialog is cancelled (Optional). If not provided then the Cancel button won't be present on the dialog</param>
        public void ShowModalDialog(string title, string message, string quitMessage, Func<(bool, string)> retryFunction, Action cancelFunction = null, DialogType dialogType = DialogType.ErrorDialog, bool disableTitleBarButtons = false)
        {
            WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Displaying custom modal dialog.");

            // Invoke runs the whole dialog on the window's dispatcher and blocks the calling
            // thread until ShowHandlerDialog returns, which makes this usable from engine callback
            // threads.
            this.Dispatcher.Invoke(() =>
            {
                // Gray out Titlebar buttons based on modal dialog Requirements
                if (disableTitleBarButtons)
                {
                    TitleBarButtonsPanel.IsEnabled = false;
                }

                // This only collapses buttons and sets the OK caption and tooltip; no button is
                // made visible here.
                switch (dialogType)
                {
                    case DialogType.HelpDialog:
                        ModalDialog.OkButton.Visibility = Visibility.Collapsed;
                        ModalDialog.CancelButton.Visibility = Visibility.Collapsed;
                        break;
                    case DialogType.InfoDialog:
                        ModalDialog.CancelButton.Visibility = Visibility.Collapsed;
                        ModalDialog.QuitButton.Visibility = Visibility.Collapsed;
                        ModalDialog.OkButton.Content = Properties.Resources.OkButton_Title;
                        ModalDialog.OkButton.ToolTip = Properties.Resources.OkButton_ToolTip;
                        break;
                    case DialogType.WarningDialog:
                        ModalDialog.QuitButton.Visibility = Visibility.Collapsed;
                        ModalDialog.OkButton.Content = Properties.Resources.OkButton_Title;
                        ModalDialog.OkButton.ToolTip = Properties.Resources.OkButton_ToolTip;
                        break;
                }

                // Without a cancel callback the Cancel button is hidden, so the dialog can only
                // end through the retry or quit paths.
                if (cancelFunction == null)
                {
                    ModalDialog.CancelButton.Visibility = Visibility.Collapsed;
                }

                bool currentConditionStatus;
                try
                {
                    // True means the retry condition was met. The finally block re-enables the
                    // title bar buttons even if the dialog throws.
                    currentConditionStatus = ModalDialog.ShowHandlerDialog(title, message, retryFunction, cancelFunction);
                }
                finally
                {
                    // Ensure titlebar buttons are re-enabled even if an exception occurs
                    if (disableTitleBarButtons)
                    {
                        TitleBarButtonsPanel.IsEnabled = true;
                    }
                }

                // A false result marks detection to fail and records quitMessage with code -1.
                // Newlines in the message become ";" so the log entry stays on one line.
                if (currentConditionStatus)
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "User has succeeded retry condition.");
                }
                else
                {
                    // To stop Installation if user has cancelled the Modal Dialog. Only for error messages. Eg: Privileges not available.
                    WixInstallBA.SetupViewModel.ForceFailureAtDetect = true;
                    WixInstallBA.SetupViewModel.SetInstallFailedWithMessage(-1, quitMessage);
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Quitting Installation due to user cancelling custom modal dialog with message '" + message.Replace("\n", ";") + "'");
                }
            });
        }

        /// <summary>
        /// Closes the currently active modal dialog without waiting for user confirmation.
        /// </summary>
        public void CloseActiveModalDialog(bool success)
        {
            WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Closing custom modal dialog without waiting for user interaction.");

            // Runs on the window dispatcher so the dialog can be closed from any thread; success
            // is passed through unchanged.
            this.Dispatcher.Invoke(() =>
            {
                ModalDialog.CloseHandlerDialog(success);
            });
        }

        /// <summary>
        /// Restarts navigation on the named sequence. The Action string must match exactly; a miss
        /// fails the install with ErrorInvalidParameter and leaves the page unchanged. The stacks
        /// are rebuilt before the search, and the old page is still _currentPage during it, so it
        /// lands on the new backward stack unless it is the initializing or progress page.
        /// </summary>
        public void UpdateCurrentPageAndUISequence(string uiSequenceName)
        {
            // reset modal history
            _modalPageHistory.Clear();

            // forward sequence name might not available for file based installation
            var uiSequence = WixInstallBA.SetupModel.LayoutSettings.UISequences.Find(uiSeq => uiSeq.Action == uiSequenceName);

            if (uiSequence == null)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find UI sequence with name " + uiSequenceName + ". Contact vendor for more details.");
                WixInstallBA.SetupViewModel.SetInstallFailedWithMessage(ErrorInvalidParameter, Properties.Resources.Error_InvalidParameter, WixInstallBA.SetupViewModel.InstallState);
                return;
            }

            UpdatePrimaryProductUISequenceItems(uiSequence);

            // Since this is a fresh run of the UI Sequence, reset the currently running page;
            if (_currentPage != null)
            {
                // Hides the old page right away, because the animated switch that follows may not
                // start if no next page is found.
                _currentPage.Visibility = Visibility.Collapsed;
                (_currentPage.Parent as UserControl).IsEnabled = false;
            }

            Grid nextPage = FindNextDisplayPage();
            OnPageChanged(nextPage);
        }

        /// <summary>
        /// Jumps straight to a named page with no animation and no illustration update, leaving the
        /// sequence stacks untouched. An unknown name throws.
        /// </summary>
        public void ShowPage(string pageName)
        {
            // reset modal history
            _modalPageHistory.Clear();

            Grid page = GetPageByName(pageName);
            if (page == null)
            {
                throw new Exception("Not page with name " + pageName + " is found");
            }

            // Since this is a fresh run of the UI Sequence, reset the currently running page;
            if (_currentPage != null)
            {
                _currentPage.Visibility = Visibility.Collapsed;
                (_currentPage.Parent as UserControl).IsEnabled = false;
            }

            _currentPage = page;
            (_currentPage.Parent as UserControl).IsEnabled = true;
            _currentPage.Visibility = Visibility.Visible;
        }

        // Event triggered on changing the plannedAction on the SetupViewModel.PlannedAction;
        private void OnPlannedActionChanged(object sender, LaunchAction newPlannedAction)
        {
            var uiSequence = new UISequence();
            uiSequence.Action = StrValueInterpreter.ActionToStr(LaunchAction.Unknown);
            uiSequence.Sequence = string.Empty;

            // Reset uiSequenceBackward for setting it from next menu.
            _uiSequenceBackward.Clear();

            var currentUISequence = WixInstallBA.SetupModel.LayoutSettings.UISequences.Find(uiSeq =>
                                                                StrValueInterpreter.StrToAction(uiSeq.Action) == newPlannedAction);
            if (currentUISequence == null)
            {
                currentUISequence = uiSequence;
            }

            UpdateUISequenceItems(currentUISequence);
        }

        /// <summary>
        /// Builds a page stack from a comma-separated list, reversed so the first name is popped
        /// first. Names must match grid names exactly, including any spaces. Unknown names are
        /// logged and skipped, and an empty result leaves any earlier stack under that name in
        /// place.
        /// </summary>
        public void UpdateSecondarySequence(SecondarySequence secSequence, string secSeqName)
        {
            if (secSequence == null)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "NULL Secondary sequence is provided.");
                return;
            }
            Stack<Grid> sequencePages = new Stack<Grid>();
            var pageNameArray = secSequence.Sequence.Split(',').Reverse();
            foreach (var pageName in pageNameArray)
            {
                Grid pageGrid = null;
                foreach (var child in WixInstallBA.SetupView.SetupPanel.Children)
                {
                    if (child is UserControl ucItem)
                    {
                        pageGrid = ucItem.FindName(pageName) as Grid;
                        if (pageGrid != null)
                        {
                            break;
                        }
                    }
                }

                if (pageGrid != null)
                {
                    sequencePages.Push(pageGrid);
                }
                else
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find page with Name=" + pageName + ". Continueing with adding next page...");
                }
            }

            if (sequencePages.Count != 0)
            {
                // A sequence loaded again replaces the one stored under its name.
                _secondarySequences[secSeqName] = sequencePages;
            }
        }

        /// <summary>
        /// Same lookup and failure handling as UpdateCurrentPageAndUISequence, but this only
        /// refills the stacks; it neither clears the modal history nor changes the page.
        /// </summary>
        public void UpdatePrimaryUISequence(string uiSequenceName)
        {
            // forward sequence name might not available for file based installation
            var uiSequence = WixInstallBA.SetupModel.LayoutSettings.UISequences.Find(uiSeq => uiSeq.Action == uiSequenceName);

            if (uiSequence == null)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find UI sequence with name " + uiSequenceName + ". Contact vendor for more details.");
                WixInstallBA.SetupViewModel.SetInstallFailedWithMessage(ErrorInvalidParameter, Properties.Resources.Error_InvalidParameter, WixInstallBA.SetupViewModel.InstallState);
                return;
            }

            UpdatePrimaryProductUISequenceItems(uiSequence);
        }

        /// <summary>
        /// Replaces the display stacks of WixInstallBA.SetupView with a secondary sequence's pages.
        /// Both stacks are cleared, so Back cannot reach pages from the earlier sequence.
        /// </summary>
        public void UpdateSecondaryProductUISequenceItems(SecondarySequence uiSequence)
        {
            if (uiSequence == null)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "NULL UI sequence is provided.");
                return;
            }
            WixInstallBA.SetupView._uiSequenceForward.Clear();
            WixInstallBA.SetupView._uiSequenceBackward.Clear();
            var pageNameArray = uiSequence.Sequence.Split(',').Reverse();
            foreach (var pageName in pageNameArray)
            {
                Grid pageGrid = null;
                foreach (var child in WixInstallBA.SetupView.SetupPanel.Children)
                {
                    if (child is UserControl ucItem)
                    {
                        pageGrid = ucItem.FindName(pageName) as Grid;
                        if (pageGrid != null)
                        {
                            break;
                        }
                    }
                }

                if (pageGrid != null)
                {
                    WixInstallBA.SetupView._uiSequenceForward.Push(pageGrid);
                }
                else
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find page with Name=" + pageName + ". Continuing with adding next page...");
                }
            }
        }

        /// <summary>
        /// Refills the display stacks of WixInstallBA.SetupView, _uiSequenceForward and
        /// _uiSequenceBackward, rather than the primary-product stacks. The page list first passes
        /// through CliConfigFile.CheckUISequenceForExport, and its result is reversed so the first
        /// page is on top.
        /// </summary>
        public void UpdatePrimaryProductUISequenceItems(UISequence uiSequence)
        {
            if (uiSequence == null)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "NULL UI sequence is provided.");
                return;
            }
            WixInstallBA.SetupView._uiSequenceForward.Clear();
            WixInstallBA.SetupView._uiSequenceBackward.Clear();
            var pageNameArray = CliConfigFile.CheckUISequenceForExport(uiSequence.Sequence.Split(',')).Reverse();
            foreach (var pageName in pageNameArray)
            {
                Grid pageGrid = null;
                foreach (var child in WixInstallBA.SetupView.SetupPanel.Children)
                {
                    if (child is UserControl ucItem)
                    {
                        pageGrid = ucItem.FindName(pageName) as Grid;
                        if (pageGrid != null)
                        {
                            break;
                        }
                    }
                }

                if (pageGrid != null)
                {
                    WixInstallBA.SetupView._uiSequenceForward.Push(pageGrid);
                }
                else
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find page with Name=" + pageName + ". Continuing with adding next page...");
                }
            }
        }

        /// <summary>
        /// Clears only the forward stack. Any name already on the backward stack is skipped, so
        /// pages the user has passed are not queued again after the planned action changes.
        /// </summary>
        public void UpdateUISequenceItems(UISequence uiSequence)
        {
            if (uiSequence == null)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "NULL UI sequence is provided.");
                return;
            }
            WixInstallBA.SetupView._uiSequenceForward.Clear();

            foreach (string pageName in uiSequence.Sequence.Split(',').Reverse())
            {
                if (_uiSequenceBackward.FirstOrDefault(bkdGrid => bkdGrid.Name == pageName) != null)
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Page is already added in back sequence. Name=" + pageName + ". Continuing with adding next page...");
                    continue;
                }

                Grid pageGrid = null;
                foreach (var child in WixInstallBA.SetupView.SetupPanel.Children)
                {
                    if (child is UserControl ucItem)
                    {
                        pageGrid = ucItem.FindName(pageName) as Grid;
                        if (pageGrid != null)
                        {
                            break;
                        }
                    }
                }

                if (pageGrid != null)
                {
                    WixInstallBA.SetupView._uiSequenceForward.Push(pageGrid);
                }
                else
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find page with Name=" + pageName + ". Continuing with adding next page...");
                }
            }
        }

        public void LoadSequenceForCompanionProduct()
        {
            // Find returns the first secondary sequence with the same Action, so when two entries
            // share an Action, the first entry's pages are stored each time. A miss fails the
            // install and stops loading the remaining sequences.
            foreach (var secondarySequence in WixInstallBA.SetupModel.LayoutSettings.SecondarySequences)
            {
                // forward sequence name might not available for file based installation
                var secSequence = WixInstallBA.SetupModel.LayoutSettings.SecondarySequences.Find(scSeq => scSeq.Action == secondarySequence.Action);

                if (secSequence == null)
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find UI sequence with name " + secondarySequence.Action + ". Contact vendor for more details.");
                    WixInstallBA.SetupViewModel.SetInstallFailedWithMessage(ErrorInvalidParameter, Properties.Resources.Error_InvalidParameter, WixInstallBA.SetupViewModel.InstallState);
                    return;
                }

                UpdateSecondarySequence(secSequence, secondarySequence.Action);
            }
        }

        /// <summary>
        /// Gives the new data context to every page control that has none, keeping any control's
        /// own context. It then binds PlannedAction so that later changes on the view model reach
        /// OnPlannedActionPropertyChanged.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            foreach (var child in SetupPanel.Children)
            {
                if (child is UserControl ucItem)
                {
                    if (ucItem?.DataContext == null)
                    {
                        ucItem.DataContext = e.NewValue;
                    }
                }
            }

            var binding = new Binding()
            {
                Path = new PropertyPath("PlannedAction"),
                Source = e.NewValue
            };
            this.SetBinding(s_plannedActionProperty, binding);
        }

        private void Background_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the window be dragged by its background. DragMove throws
                // InvalidOperationException when the primary button is no longer pressed, so the
                // exception is ignored.
                DragMove();
            }
            catch (Exception)
            {
                // ignore the exception which is being thrown if mouse is pressed and dragged it also calls MouseLeftButtonDown.
                // System.InvalidOperationException: 'Can only call DragMove while primary mouse button is pressed.'
            }
        }

        /// <summary>
        /// Returns the stored stack itself, not a copy, or null for an unknown name. A null name
        /// makes TryGetValue throw, which is caught here and also gives null.
        /// </summary>
        public Stack<Grid> GetSecondarySequence(string sequenceName)
        {
            try
            {
                if (_secondarySequences.TryGetValue(sequenceName, out var pageStack))
                {
                    return pageStack;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        // This function manages specific pages navigation of the secondary product pages as part of  a shared UI scenario
        public Grid FindNextSecondaryProductPage(string sequenceName, bool movingForward = true)
        {
            // Loads the named secondary sequence only while the forward stack is empty; an unknown
            // name leaves it empty.
            if (_secForwardSequence.Count == 0)
            {
                _secForwardSequence = GetSecondarySequence(sequenceName) ?? new Stack<Grid>();
            }

            // Unlike FindNextDisplayPage, the current page is pushed onto the opposite stack
            // unless it is the initializing page, with no top-of-stack check, and there is no
            // Advanced-page skip or fallback page.
            var pageStack = movingForward ? _secForwardSequence : _secBackwardSequence;
            var oppPageStack = movingForward ? _secBackwardSequence : _secForwardSequence;
            if (_currentPage != null
                && _initializingPage.Name != _currentPage.Name)
            {
                oppPageStack.Push(_currentPage);
            }
            while (pageStack.Count > 0)
            {
                Grid nextPage = pageStack.Pop();
                if (!IsPageAvailable(nextPage))
                {
                    oppPageStack.Push(nextPage);
                    continue;
                }
                // A popped page whose name is already on the opposite stack is logged and dropped
                // from both stacks. For example, after current page A is pushed backward, popping
                // A again from the forward stack discards it.
                if (oppPageStack.FirstOrDefault(bkdItem => bkdItem.Name == nextPage.Name) != null)
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find page with name " + nextPage.Name + ". Continue to next page...");
                    continue;
                }
                Dialog dlg = WixInstallBA.SetupModel.LayoutSettings.Pages.Find(dlg => dlg.Name == nextPage.Name);
                if (dlg == null)
                {
                    return nextPage;
                }

                // Same rule as the display walk: a page with no layout entry or an empty Condition
                // is shown, and a page whose condition fails moves to the opposite stack.
                if (string.IsNullOrEmpty(dlg.Condition) || WixInstallBA.SetupModel.Engine.EvaluateCondition(dlg.Condition))
                {
                    return nextPage;
                }
                oppPageStack.Push(nextPage);
            }

            return null;
        }

        public Grid FindNextPrimaryProductPage(bool movingForward = true)
        {
            // The same walk as FindNextSecondaryProductPage over the primary-product stacks, with
            // no reload step, so it returns null once the selected stack is empty.
            var pageStack = movingForward ? _primaryForwardSequence : _primaryBackwardSequence;
            var oppPageStack = movingForward ? _primaryBackwardSequence : _primaryForwardSequence;
            if (_currentPage != null
                && _initializingPage.Name != _currentPage.Name)
            {
                oppPageStack.Push(_currentPage);
            }
            while (pageStack.Count > 0)
            {
                Grid nextPage = pageStack.Pop();
                if (!IsPageAvailable(nextPage))
                {
                    oppPageStack.Push(nextPage);
                    continue;
                }
                if (oppPageStack.FirstOrDefault(bkdItem => bkdItem.Name == nextPage.Name) != null)
                {
                    WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Cannot find page with name " + nextPage.Name + ". Continue to next page...");
                    continue;
                }
                Dialog dlg = WixInstallBA.SetupModel.LayoutSettings.Pages.Find(dlg => dlg.Name == nextPage.Name);
                if (dlg == null)
                {
                    return nextPage;
                }

                if (string.IsNullOrEmpty(dlg.Condition) || WixInstallBA.SetupModel.Engine.EvaluateCondition(dlg.Condition))
                {
                    return nextPage;
                }
                oppPageStack.Push(nextPage);
            }

            return null;
        }

        private static IntPtr HandleWindowsMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WmSyscommand = 0x0112;
            const int ScClose = 0xF060;

            // WM_SYSCOMMAND with SC_CLOSE, raised by Alt+F4 or the system menu; the low four bits
            // of wParam are masked off as Win32 requires. The close is routed to the cancel
            // handler and marked handled, so the window does not close directly.
            if (msg == WmSyscommand && ((int)wParam & 0xFFF0) == ScClose)
            {
                WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(WixInstallBA.SetupView, null);

                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Null is never available. RedefineWixPackageCachePage is available only when either
        /// engine variable IsPackageCachePageAvailable or IsPackageCacheButtonAvailable is exactly
        /// "1"; every other page is always available.
        /// </summary>
        private static bool IsPageAvailable(Grid page)
        {
            if (page == null)
            {
                return false;
            }

            if (string.Equals(page.Name, "RedefineWixPackageCachePage", StringComparison.Ordinal))
            {
                string packageCachePageAvailable = WixInstallBA.SetupModel.SafeStringVariable("IsPackageCachePageAvailable");
                string packageCacheButtonAvailable = WixInstallBA.SetupModel.SafeStringVariable("IsPackageCacheButtonAvailable");
                return string.Equals(packageCachePageAvailable, "1", StringComparison.Ordinal)
                    || string.Equals(packageCacheButtonAvailable, "1", StringComparison.Ordinal);
            }

            return true;
        }

        // This is the window's creating thread, we need to set the event only after the window load is complete.
        // Its dispatcher raises Loaded, so it keeps running while this waits, as ModalDialog.ShowHandlerDialog does.
        public void ShowAndWait()
        {
            // Created signaled on first use and reset just below, so every call waits for a fresh
            // Loaded.
            if (_windowLoadedEvent == null)
            {
                _windowLoadedEvent = new ManualResetEvent(true);
            }

            _windowLoadedEvent.Reset();
            Show();
            // Polls every 20 ms. The empty Background-priority Invoke makes the dispatcher first
            // process pending work of higher priority, which includes raising Loaded.
            while (!_windowLoadedEvent.WaitOne(20))
            {
                Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Width and position are recomputed on every Loaded, and width must be set before
            // centering because centering uses it.
            ApplyResponsiveHorizontalLayout();
            CenterWindowInWorkArea();

            // To make sure that this method is executed only one time.
            if (!_windowInitialSetupExecuted)
            {
                //Adding hook to add support for cancel(Alt+F4) action when the control is in _initializingPage, _progressPage and _cancelPage
                HwndSource source = (HwndSource)PresentationSource.FromDependencyObject(this);
                // The hook is added only once, so close requests go through the cancel handler
                // from the first page onward.
                source.AddHook(HandleWindowsMessages);

                // Shows the initializing page without an animation, then sets the event that
                // releases ShowAndWait.
                WixInstallBA.SetupViewModel.UpdateIllustrationInstance(_initializingPage, true);
                _currentPage = _initializingPage;
                _currentPage.Visibility = Visibility.Visible;
                _windowLoadedEvent?.Set();
                _windowInitialSetupExecuted = true;
            }
        }

        /// <summary>
        /// Fits the window to the work area. When the work area is 1024 wide, the usable width is
        /// 1008 and the content budget 944; the image budget is 492, giving an image of 492 and a
        /// panel width of min(504, 452-32) = 420. When it is 600, the image is raised to its 120
        /// minimum and the panel width is 368. When the work area is at least 1298 wide, or its
        /// width minus the margin is not positive, the window stays 1282 wide and the columns are
        /// left as they are.
        /// </summary>
        private void ApplyResponsiveHorizontalLayout()
        {
            double preferredWindowWidth = DefaultWindowWidth;
            double availableWidth = preferredWindowWidth;
            double workAreaWidth = SystemParameters.WorkArea.Width - WorkAreaHorizontalMargin;

            if (workAreaWidth > 0)
            {
                availableWidth = Math.Min(preferredWindowWidth, workAreaWidth);
            }

            Width = availableWidth;

            if (availableWidth >= preferredWindowWidth)
            {
                return;
            }

            double horizontalContentBudget = Math.Max(0, availableWidth - HorizontalWindowPadding);
            double minTextWidth = 452d;
            double imageBudget = Math.Max(0, horizontalContentBudget - minTextWidth);
            double imageWidth = Math.Min(DefaultImageWidth, imageBudget);

            if (imageBudget > 0)
            {
                // Any positive image budget is raised to MinImageWidth, even if that leaves less
                // than 452 for the text.
                imageWidth = Math.Max(MinImageWidth, imageWidth);
            }

            double setupBudget = horizontalContentBudget - imageWidth;
            double setupPanelWidth = Math.Max(0, Math.Min(DefaultSetupPanelWidth, setupBudget - SetupPanelLeftMargin));

            SetupImageColumn.Width = new GridLength(imageWidth, GridUnitType.Pixel);
            SetupContentColumn.Width = new GridLength(1, GridUnitType.Star);
            // Stores the computed panel width in the window's resources under
            // SetupPanelLayoutWidth; negative budgets are clamped to 0.
            Resources["SetupPanelLayoutWidth"] = setupPanelWidth;
        }

        private void CenterWindowInWorkArea()
        {
            Rect workArea = SystemParameters.WorkArea;
            // Centers the window in the work area; a window larger than the work area is pinned to
            // the area's left or top edge.
            Left = workArea.Left + Math.Max(0, (workArea.Width - Width) / 2);
            Top = workArea.Top + Math.Max(0, (workArea.Height - Height) / 2);
        }

        // this event handler is to proceed to next UI page when any page detects the plannedAction as Bootstrapper.LAUNCH_ACTION.INSTALL/MODIFY
        private static void OnPlannedActionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (WixInstallBA.SetupModel.Result < 0)
                return;

            if (!(d is SetupView setupView))
                return;

            // Do the Plan and move to the progress UI only in passive modes.
            if (WixInstallBA.SetupModel.Display == Display.Passive)
            {
                // Reset the current grid to avoid using the flag isVisited flag in the catch up at Next item of setupViewModel
                setupView._currentPage.Visibility = Visibility.Collapsed;
                (setupView._currentPage.Parent as UserControl).IsEnabled = false;
                setupView._currentPage = setupView._progressPage;
                (setupView._currentPage.Parent as UserControl).IsEnabled = true;
                setupView._currentPage.Visibility = Visibility.Visible;
                // we need to call plan for Passive mode to avoid Hung Execute Package Begin issue.
                WixInstallBA.Plan();
                return;
            }

            // Update UI with the forward sequence the next to detect and update sequence
            if (!(setupView.DataContext is SetupViewModel setupViewModel))
                return;
            // Need to set back the next plan to forward sequence
            string action = StrValueInterpreter.ActionToStr((LaunchAction)e.NewValue);
            if (setupViewModel.InstallState == InstallState.DetectedPresent)
            {
                setupView._uiSequenceBackward.Clear();
                setupView._uiSequenceForward.Clear();
                return;
            }

            if (WixInstallBA.SetupModel.Display != Display.Passive)
            {
                setupView.UpdateCurrentPageAndUISequence(action);
                setupView.LoadSequenceForCompanionProduct();
            }
        }

        /// <summary>
        /// Grows or shrinks the window and the given pane by 100 each and returns the animation
        /// length in seconds, or 0. The change is refused when the window height would leave
        /// 420-636 or the pane height would leave 0-100. For example, window 536 and pane 100
        /// collapse to 436 and 0, and a second collapse is refused because the window would reach
        /// 336.
        /// </summary>
        public double CollapseButtonPane(bool collapse = true, Grid setupButtonPane = null, bool animateChange = true)
        {
            if (setupButtonPane == null)
            {
                return 0;
            }

            var heightChange = collapse ? -100 : 100;
            // Casting truncates the window height to whole pixels before the bounds check, so
            // 536.7 is treated as 536.
            this.Height = (int)this.Height;
            double newWindowHeight = this.Height + heightChange;
            double newPaneHeight = setupButtonPane.Height + heightChange;
            double duration = 0.5;
            if (newWindowHeight < 420 || newWindowHeight > 636 ||
                newPaneHeight > 100 || newPaneHeight < 0)
            {
                return 0;
            }


            if (!animateChange)
            {
                // Without animation both heights change at once and 0 is returned, since there is
                // nothing to wait for.
                this.Height += heightChange;
                setupButtonPane.Height = setupButtonPane.Height + heightChange;
                return 0;
            }

            DoubleAnimationUsingKeyFrames windowAnimation = new DoubleAnimationUsingKeyFrames();
            windowAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));
            SplineDoubleKeyFrame windowKeyFrame = new SplineDoubleKeyFrame();
            windowAnimation.KeyFrames.Add(windowKeyFrame);
            windowKeyFrame.KeyTime = TimeSpan.FromSeconds(duration);
            windowKeyFrame.Value = this.Height + heightChange;
            windowKeyFrame.KeySpline = new KeySpline(0.2, 0.7, 1, 1);
            Storyboard.SetTargetProperty(windowAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            Storyboard windowStoryboard = new Storyboard();
            windowStoryboard.Children.Add(windowAnimation);

            DoubleAnimationUsingKeyFrames paneAnimation = new DoubleAnimationUsingKeyFrames();
            paneAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));
            SplineDoubleKeyFrame paneKeyFrame = new SplineDoubleKeyFrame();
            paneAnimation.KeyFrames.Add(paneKeyFrame);
            paneKeyFrame.KeyTime = TimeSpan.FromSeconds(duration);
            paneKeyFrame.Value = setupButtonPane.Height + heightChange;
            paneKeyFrame.KeySpline = new KeySpline(0.2, 0.7, 1, 1);
            Storyboard.SetTargetProperty(paneAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            Storyboard paneStoryboard = new Storyboard();
            paneStoryboard.Children = new TimelineCollection { paneAnimation };
            // Both storyboards use the same spline and duration and start one after the other, so
            // the pane and the window resize together.
            paneStoryboard.Begin(setupButtonPane);

            windowStoryboard.Begin(this);
            return duration;

        }

        private void CommandBinding_LaunchHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BAHelpDocument.Launch();
        }

        /// <summary>
        /// Ignored while the view model disables closing; otherwise handled exactly like Alt+F4,
        /// through the cancel handler.
        /// </summary>
        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Do nothing if custom modal dialog is the most recent one present
            if (!WixInstallBA.SetupViewModel.IsCloseButtonEnabled)
            {
                return;
            }

            WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(WixInstallBA.SetupView, e: null);
        }

        public void Dispose()
        {
            // Only the load event holds an unmanaged handle here; the timer and the stacks are
            // left to the garbage collector.
            this._windowLoadedEvent?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
