using System;
using System.Windows;
using System.Windows.Threading;
using MineTro.Utils.Logging;

namespace MineTro.ErrorReporting
{
    /// <summary>
    /// Logs every exception that nothing else handles and tells the user about it, then ends the
    /// program; ShutdownApplication is the one way the program ends.
    /// </summary>
    public static class GlobalExceptionHandler
    {
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report(e.ExceptionObject as Exception);
            Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            Report(e.Exception);
            ShutdownApplication(1);
        }

        private static void Report(Exception exception)
        {
            Logger.Shared.Log(LogSeverity.Error, "Unhandled exception", exception);
            MessageBox.Show(exception == null ? "" : exception.Message, "MineTro", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShutdownApplication(int exitCode)
        {
            Application.Current.Shutdown(exitCode);
        }
    }
}
