/*
 * Starts the WPF application through the Bootstrapper and reports exceptions left unhandled on the
 * UI dispatcher in a message box and the Prism logger.
 */
using QuateRix.BluetoothLE.Verasense.Models;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Unity;

namespace QuateRix.BluetoothLE.DiagnosisApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        Bootstrapper bootstrapper;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Subscribed before Run so that exceptions thrown during bootstrapping are also
            // reported.
            this.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message);
            // The null-conditional chain skips logging when the bootstrapper or its container does
            // not exist yet, as in an early startup failure; the message box above still appears.
            bootstrapper?.Container?.Resolve<Prism.Logging.ILoggerFacade>()?.Log($"Message={e.Exception.Message}\r\nStackTrace={e.Exception.StackTrace}", Prism.Logging.Category.Exception, Prism.Logging.Priority.High);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }
    }
}
