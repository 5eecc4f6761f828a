/*
 * Hooks a handler at startup that shows any unhandled exception from the UI dispatcher in a
 * message box, then ends the process.
 */
using System;
using System.Windows;

namespace LanreMex {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            Current.DispatcherUnhandledException += this.Current_DispatcherUnhandledException;
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            MessageBox.Show(e.Exception.ToString(), "Uncaught Exception",
                MessageBoxButton.OK,
                MessageBoxImage.Hand,
                MessageBoxResult.OK);

            // Exits with code 0 after the box is dismissed, so the failed state is never resumed.
            Environment.Exit(0);
        }
	}
}
