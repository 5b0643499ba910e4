/*
 * Checks the operating system and the runtime at startup, then sends every unhandled exception to
 * a message box and ends the process. OnStartup exits with code 0 if the Windows major version is
 * below 6, or if System.Reflection.ReflectionContext cannot be found, which the message reports as
 * a .NET Framework older than 4.5. After these checks it hooks three exception sources (the
 * dispatcher, the app domain and unobserved tasks), and only then runs the base startup. Each
 * handler shows the exception's type and full text through ShowErrorMessageBox and exits with code
 * 0.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace wellevia
{
    public partial class App : Application
    {
        internal static readonly string AppName = "Wellevia Run";

        protected override void OnStartup(StartupEventArgs e)
        {
            // Major version 6 is Windows Vista, as the message says, so anything older exits
            // before the base startup runs.
            if (Environment.OSVersion.Version.Major < 6)
            {
                MessageBox.Show("Your operating system is not supported. This program requires Windows Vista or a newer version.", AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
                Environment.Exit(0);
            }

            // Type.GetType returns null when the type cannot be loaded, and that null is taken to
            // mean the runtime is too old.
            if (Type.GetType("System.Reflection.ReflectionContext") == null)
            {
                MessageBox.Show("Please update your .NET Framework version. This program requires .NET Framework 4.5 or a newer version.", AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
                Environment.Exit(0);
            }

            Current.DispatcherUnhandledException += CurrentDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;

            base.OnStartup(e);
        }

        private void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs ex)
        {
            ShowErrorMessageBox(ex.Exception.GetType(), ex.Exception.ToString());
            Environment.Exit(0);
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs ex)
        {
            ShowErrorMessageBox(ex.ExceptionObject.GetType(), ex.ExceptionObject.ToString());
            Environment.Exit(0);
        }

        private void CurrentDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs ex)
        {
            ShowErrorMessageBox(ex.Exception.GetType(), ex.Exception.ToString());
            // Marking the exception handled stops WPF's default crash handling, and the process
            // exits right after.
            ex.Handled = true;
            Environment.Exit(0);
        }

        private void ShowErrorMessageBox(object type, string message)
        {
            // The exception type's text is used both in the message and as the window caption.
            MessageBox.Show($"{type} was caught!\n\n{message}\n\nPress OK to exit the installer.", type.ToString(), MessageBoxButton.OK, MessageBoxImage.Stop);
        }
    }
}
