/*
 * Gives the end pages of the setup UI an optional auto-exit countdown. When the page becomes
 * visible and the command line supplies an exit delay, a one-second DispatcherTimer updates the
 * view model's countdown message on each tick and finally closes the application through the
 * inherited close handler.
 */
namespace WixInstallBA
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using global::WixInstallBA.CLI;

    public abstract class EndUserControlBase : UserControlBase
    {
        private System.Windows.Threading.DispatcherTimer _autoExitTimer;

        /// <summary>
        /// Starts an auto-exit countdown when the command line gives an exit delay and the page
        /// is shown; hiding the page stops it, and showing it again starts it anew.
        /// </summary>
        protected void EndUserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any earlier timer is stopped first, so repeated visibility changes never leave two
            // countdowns running.
            _autoExitTimer?.Stop();
            int? autoExit = CommandLine.GetAutoExitValue();
            if (autoExit == null || !(bool)e.NewValue) { return; }
            SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard, $"AutoExitValue is set. Will exit application after {autoExit.Value} seconds.");
            int countdownSeconds = autoExit.Value;
            System.Windows.Threading.DispatcherTimer timer = _autoExitTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            // The lambda captures countdownSeconds, so each tick sees the value left by the
            // previous one.
            timer.Tick += (source, args) =>
            {
                // With a delay of 3, the message shows 3 at start, then 2, 1 and 0 on the next
                // three ticks, and the fourth tick closes the application, about four seconds
                // after showing. A delay of 0 closes on the first tick.
                if (countdownSeconds > 0)
                {
                    SetupViewModel.CountdownMessage = $"Application will exit in {--countdownSeconds} seconds.";
                }
                else
                {
                    // The timer is stopped before closing so no further tick can run the close
                    // handler again.
                    timer.Stop();
                    ButtonClick_CloseApplication(source, new RoutedEventArgs());
                }
            };
            SetupViewModel.CountdownMessage = $"Application will exit in {countdownSeconds} seconds.";
            timer.Start();
        }
    }
}
