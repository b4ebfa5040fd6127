/*
 * Logs every failure the process reports while keeping startup going: OnStartup enables TLS 1.2
 * and 1.3, then hooks the app domain, task scheduler and WPF dispatcher exception events, and each
 * hook writes a timestamped line through LogException. Only the dispatcher handler also shows the
 * user a message box.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace AlteDex
{
    public partial class App : Application
    {
        private static UnhandledExceptionEventHandler _unhandledExceptionHandler;
        private static EventHandler<UnobservedTaskExceptionEventArgs> _unobservedTaskExceptionHandler;

        protected override void OnStartup(StartupEventArgs e)
        {
            // TLS 1.2 va TLS 1.3 protokollarini yoqamiz
            try
            {
                // The |= adds these protocols to the ones already enabled rather than replacing
                // them, and the empty catch lets startup continue if setting them throws.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            }
            catch { }

            LogException("OnStartup boshlandi");

            // Main Domain unhandled exceptions handler
            _unhandledExceptionHandler = (s, args) =>
            {
                // This handler only logs, because this event cannot keep the process from
                // terminating.
                LogException("Domain Exception: " + args.ExceptionObject);
            };
            AppDomain.CurrentDomain.UnhandledException += _unhandledExceptionHandler;

            // Unobserved Task exceptions handler
            _unobservedTaskExceptionHandler = (s, args) =>
            {
                LogException("TaskScheduler Exception: " + args.Exception);
                // Marking the exception observed stops the runtime from treating it as unhandled.
                try { args.SetObserved(); } catch { }
            };
            TaskScheduler.UnobservedTaskException += _unobservedTaskExceptionHandler;

            DispatcherUnhandledException += App_DispatcherUnhandledException;

            base.OnStartup(e);
            LogException("OnStartup tugadi");
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogException("Dispatcher Exception: " + e.Exception.ToString());
            MessageBox.Show("Xatolik: " + e.Exception.Message, "OBTETRO Xatolik", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops WPF from shutting the application down.
            e.Handled = true;
        }

        /// <summary>
        /// Every I/O error is swallowed so that a failed write cannot throw from inside an
        /// exception handler.
        /// </summary>
        private static void LogException(string message)
        {
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string logPath = Path.Combine(baseDir, "crash.log");
                
                // Auto-rotate if log file exceeds 5MB
                if (File.Exists(logPath))
                {
                    var fi = new FileInfo(logPath);
                    // Above 5,242,880 bytes the old backup is deleted first, since File.Move fails
                    // when the target exists, and the next append starts a fresh crash.log.
                    if (fi.Length > 5 * 1024 * 1024)
                    {
                        string oldPath = Path.Combine(baseDir, "crash.old.log");
                        if (File.Exists(oldPath))
                            File.Delete(oldPath);
                        File.Move(logPath, oldPath);
                    }
                }

                File.AppendAllText(logPath,
                    "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + message + Environment.NewLine);
            }
            catch { }
        }
    }
}
