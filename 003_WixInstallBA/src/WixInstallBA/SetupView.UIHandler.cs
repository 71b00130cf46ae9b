namespace WixInstallBA
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using global::WixInstallBA.CLI;

    public abstract class EndUserControlBase : UserControlBase
    {

        /// <summary>
        /// Starts an auto-exit countdown when the command line gives an exit delay. The event fires
        /// on every visibility change, so each change starts another timer.
        /// </summary>
        protected void EndUserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            int? autoExit = CommandLine.GetAutoExitValue();
            if (autoExit == null) { return; }
            SetupModel.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Standard, $"AutoExitValue is set. Will exit application after {autoExit.Value} seconds.");
            int countdownSeconds = autoExit.Value;
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            timer.Tick += (d,l) =>
            {
                // With N seconds the message counts down to 0, and the app closes one tick later,
                // about N+1 seconds after start. A value of 0 or less closes on the first tick.
                if (countdownSeconds > 0)
                {
                    SetupViewModel.CountdownMessage = $"Application will exit in {--countdownSeconds} seconds.";
                }
                else
                {
                    timer.Stop();
                    ButtonClick_CloseApplication(d, new RoutedEventArgs());
                }
            };
            SetupViewModel.CountdownMessage = $"Application will exit in {countdownSeconds} seconds.";
            timer.Start();
        }
    }
}
