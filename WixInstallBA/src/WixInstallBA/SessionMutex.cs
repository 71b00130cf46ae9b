/*
 * Holds one named mutex per bundle and per action kind, so that a second run of the same bundle
 * doing the same kind of action finds the mutex already owned. GetSessionMutex lazily creates the
 * single instance on the dispatcher thread. ReleaseMutex releases it on that same thread, because
 * a mutex can only be released by the thread that acquired it.
 */
using System;
using System.Threading;

namespace WixInstallBA
{
    public class SessionMutex : IDisposable
    {
        private Mutex _sessionMutex;
        private static SessionMutex s_sessionMutex;
        private static SetupModel SetupModel => WixInstallBA.SetupModel;

        public bool IsMutexOwned { get => _isMutexOwned; }

        private bool _isDisposed;
        /// <summary>
        /// Defaults to true, so both the skip path and a failed creation report the mutex as owned.
        /// </summary>
        private bool _isMutexOwned = true;

        private SessionMutex()
        {
            if (SetupModel.Engine.ContainsVariable("BeSkipSessionMutex"))
            {
                _isMutexOwned = true;
                SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Error, "SessionMutex: Skipping checking Mutex as BeSkipSessionMutex is defined");
                return;
            }

            try
            {
                // Layout and install runs use different names, so a layout run does not block an
                // install of the same bundle, or the reverse.
                string mutexId = (SetupModel.PlannedAction == WixToolset.BootstrapperApplicationApi.LaunchAction.Layout) ? "LayoutMutex" : "InstallMutex";

                string mutexName = SetupModel.Engine.GetVariableString("WixBundleProviderKey") + "-" + mutexId;
                SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard, "SessionMutex: Creating Mutex with Name=" + mutexName);
                // Requests initial ownership; the out value is false when another process already
                // holds a mutex with this name.
                _sessionMutex = new Mutex(true, mutexName, out _isMutexOwned);
            }
            catch(Exception e)
            {
                SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Error, string.Format("SessionMutex: Failed to create mutex with error {0}", e));
            }
        }

        /// <summary>
        /// The instance is created on the dispatcher thread so that ownership belongs to that
        /// thread, matching the release in ReleaseMutex.
        /// </summary>
        public static SessionMutex GetSessionMutex()
        {
            if (s_sessionMutex == null)
            {
                SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard, "SessionMutex: Creating new SessionMutex");
                WixInstallBA.ExecuteOnDispatcherThread(() =>
                {
                    s_sessionMutex = new SessionMutex();
                });
                SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard, string.Format("SessionMutex: Created new SessionMutex with IsMutexOwned={0}", s_sessionMutex.IsMutexOwned));
            }
            return s_sessionMutex;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            ReleaseMutex();
        }

        /// <summary>
        /// Releases the mutex only if it is owned, then disposes the handle and nulls it, so any
        /// later call returns early. Errors are logged rather than thrown.
        /// </summary>
        public void ReleaseMutex()
        {
            try
            {
                if (_sessionMutex == null)
                    return;

                if (_isMutexOwned)
                {
                    SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard, "Release the mutex.");

                    WixInstallBA.ExecuteOnDispatcherThread(() =>
                    {
                        _sessionMutex.ReleaseMutex();
                    });
                    _isMutexOwned = false;
                }
                _sessionMutex.Dispose();
                _sessionMutex = null;
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Error, string.Format("Cannot release Mutex with error {0}", ex));
            }
        }
    }
}
