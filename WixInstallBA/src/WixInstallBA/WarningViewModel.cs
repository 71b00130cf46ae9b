/*
 * Shows warnings to the user and lets a worker thread block until the user chooses retry, continue
 * or cancel. SetWarningMessage creates one shared view model on the setup view model on the first
 * call and only appends messages after that. The commands set Result, whose setter signals a
 * manual-reset event that WaitForResult waits on for up to ten minutes before falling back to
 * DefaultResult. When the display is not full, or the planned action is outside the allowed list,
 * the constructor settles on the default result at once, so the wait returns without user input.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    /// <summary>
    /// Wraps one warning text for the list shown to the user; the text may be null.
    /// </summary>
    public class WarningMessage
    {
        public string WarningMessageData { get; set; } = null;

        public WarningMessage(string warningMessage = null)
        {
            WarningMessageData = warningMessage;
        }
    }

    public sealed class WarningViewModel: SetupNotifyPropertyChanged, IDisposable
    {
        private string _warningMessage;
        private bool _isRetryAllowed;
        private RelayCommand _retryCommand;
        private RelayCommand _continueCommand;
        private RelayCommand _cancelCommand;
        private ObservableCollection<string> _warningMessages = new ObservableCollection<string>();
        /// <summary>
        /// Both read the shared instances on each access instead of keeping a reference.
        /// </summary>
        private static SetupModel SetupModel => WixInstallBA.SetupModel;
        private static SetupViewModel SetupViewModel => WixInstallBA.SetupViewModel;

        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }
            set
            {
                _warningMessage = value;
                OnPropertyChanged(nameof(WarningMessage));
            }
        }

        public ObservableCollection<string> WarningMessages
        {
            get
            {
                return _warningMessages;
            }
            set
            {
                _warningMessages = value;
                OnPropertyChanged(nameof(WarningMessages));
            }
        }

        public bool IsCancelAllowed
        {
            get
            {
                return _isCancelAllowed;
            }
            set
            {
                _isCancelAllowed = value;
                OnPropertyChanged(nameof(IsCancelAllowed));
            }
        }

        public bool IsContinueAllowed
        {
            get
            {
                return _isContinueAllowed;
            }
            set
            {
                _isContinueAllowed = value;
                OnPropertyChanged(nameof(IsContinueAllowed));
            }
        }

        public bool IsRetryAllowed
        {
            get
            {
                return _isRetryAllowed;
            }
            set
            {
                _isRetryAllowed = value;
                OnPropertyChanged(nameof(IsRetryAllowed));
            }
        }

        public RelayCommand RetryCommand
        {
            get
            {
                // Commands are created on first access and then reused; each one only sets Result,
                // which wakes any thread blocked in WaitForResult.
                if (this._retryCommand == null)
                {
                    this._retryCommand = new RelayCommand(param => this.Result = Result.Retry);
                }

                return this._retryCommand;
            }
        }

        public RelayCommand ContinueCommand
        {
            get
            {
                if (this._continueCommand == null)
                {
                    this._continueCommand = new RelayCommand(param => this.Result = Result.Continue);
                }

                return this._continueCommand;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (this._cancelCommand == null)
                {
                    this._cancelCommand = new RelayCommand(param => this.Result = Result.Cancel);
                }

                return this._cancelCommand;
            }
        }

        public WixToolset.BootstrapperApplicationApi.Result Result
        {
            get => this._result;
            private set
            {
                // Setting the same value again does nothing, so the event is signaled only when
                // the result actually changes.
                if (value == this._result)
                {
                    return;
                }

                this._result = value;

                // The event is manual-reset and nothing here resets it, so once it is signaled
                // every later WaitForResult returns at once.
                if (this._resetEventReleaseHoldingThreads != null)
                {
                    this._resetEventReleaseHoldingThreads.Set();
                }
            }
        }

        /// <summary>
        /// Used when the display is not full, when the planned action is not allowed, or when the
        /// wait times out.
        /// </summary>
        public Result DefaultResult { get; private set; }

        public bool ResultIsPending
        {
            get
            {
                return _resultIsPending;
            }
            private set
            {
                _resultIsPending = value;
                OnPropertyChanged(nameof(ResultIsPending));
            }
        }

        /// <summary>
        /// Holds messages in the order SetWarningMessage added them; adding items raises no change
        /// notification, only replacing the whole list does.
        /// </summary>
        public List<WarningMessage> WarningList
        {
            get
            {
                return _warningList;
            }
            set
            {
                _warningList = value;
                OnPropertyChanged(nameof(WarningList));
            }
        }

        public bool IsContainManyWaring
        {
            get
            {
                if (this._warningList.Count > 1)
                {
                    return false;
                }
                return true;
            }

        }

        public static void SetWarningMessage(string warningMessage = null, bool isCancelAllow = true, bool isContinueAllow = true, bool isRetryAllow = false, IEnumerable<LaunchAction> allowedLaunchActions = null, Result defaultResult = Result.Continue)
        {
            try
            {
                // Only the first call builds a view model, and its flags, allowed actions and
                // default result stay in force; later calls just add their message to WarningList
                // and ignore their other arguments.
                if (SetupViewModel.WarningViewModel == null)
                {
                    var viewModel = new WarningViewModel(warningMessage, isCancelAllow, isContinueAllow, isRetryAllow, allowedLaunchActions, defaultResult);
                    //Add first message
                    viewModel.WarningList.Add(new WarningMessage(warningMessage));
                    SetupViewModel.WarningViewModel = viewModel;
                }
                else
                {
                    SetupViewModel.WarningViewModel.WarningList.Add(new WarningMessage(warningMessage));
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so this method never throws to its caller.
                SetupModel.Engine.Log(LogLevel.Error, string.Format("SetInstallWarningWithMessage(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Cancel and continue start allowed, and the result starts pending.
        /// </summary>
        private bool _isCancelAllowed = true;
        private bool _isContinueAllowed = true;
        private Result _result;
        private readonly ManualResetEvent _resetEventReleaseHoldingThreads;
        private bool _resultIsPending = true;

        private List<WarningMessage> _warningList = new List<WarningMessage>();

        private WarningViewModel(string warningMessage = null, bool isCancelAllowed = true, bool isContinueAllowed = true, bool isRetryAllowed = false, IEnumerable<LaunchAction> allowedLaunchActions = null, Result defaultResult = Result.Continue)
        {
            this.WarningMessage = warningMessage;
            this.IsCancelAllowed = isCancelAllowed;
            this.IsContinueAllowed = isContinueAllowed;
            this.IsRetryAllowed = isRetryAllowed;
            // The event is created before the automatic resolution below, so setting Result there
            // can signal it.
            this._resetEventReleaseHoldingThreads = new ManualResetEvent(false);
            this.ResultIsPending = true;
            this.DefaultResult = defaultResult;

            if (SetupModel.Display != Display.Full)
            {
                // In silent and passive mode we can't give the user a chance to respond, 
                // so the automatically proceed with their default choice.
                this.Result = this.DefaultResult;
                // Only these automatic paths clear ResultIsPending; the commands change only
                // Result.
                this.ResultIsPending = false;
            }

            // If the action the user is currently trying to do is not in the allowed list, 
            // automatically proceed with their default choice.
            if (allowedLaunchActions != null && !allowedLaunchActions.Contains(SetupModel.PlannedAction))
            {
                // Reached only with a non-null list; a null list leaves the choice to the user.
                this.Result = this.DefaultResult;
                this.ResultIsPending = false;
            }
        }

        public void WaitForResult()
        {
            // Blocks the calling thread, so Result has to be set from elsewhere, by a command or
            // by the constructor, to release it early.
            if (this._resetEventReleaseHoldingThreads != null)
            {
                // Waits ten minutes, 600000 ms. The timeout result of WaitOne is not used; the
                // Result check below decides what happens.
                this._resetEventReleaseHoldingThreads.WaitOne(Convert.ToInt32(TimeSpan.FromMinutes(10).TotalMilliseconds));

                // If we timed out waiting for the user to respond, proceed with the default result.
                if (this.Result == Result.None)
                {
                    // Set through the property, which signals the event again so any other waiters
                    // are released too.
                    this.Result = this.DefaultResult;
                }
            }
        }

        /// <summary>
        /// Releases any wait handles.
        /// </summary>
        /// <remarks>
        /// This shouldn't be necessary, but protects against potential deadlocks.
        /// </remarks>
        public void Dispose()
        {
            // Disposes only the wait handle; the rest of the view model's state is left as it is.
            _resetEventReleaseHoldingThreads?.Dispose();
        }

    }
}
