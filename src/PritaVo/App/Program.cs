/*
 * Starts the desktop app so that only one copy runs at a time, by holding a named system mutex
 * while the main window's message loop runs. A --locale= argument is applied to the thread's
 * culture before the window is created. Exceptions that escape the loop are sent as analytics
 * events and logged, the mutex is released, and the exception is rethrown. Exceptions raised
 * elsewhere go through an AppDomain handler that also sends events. Exits wait for the analytics
 * client, so queued events are handed off before the process ends.
 */
using PritaVo.Core;
using System;
using System.Threading;
using System.Windows.Forms;
using SMUtilities;
using System.Runtime.InteropServices;
using PritaVo.Core.Analytics;
using PritaVo.Analytics;
using System.Linq;
using PritaVo.App.Resources;

namespace PritaVo.App
{
    /// <summary>
    /// Provides entry point to the pritavo process
    /// </summary>
    static class Program
    {
        /// <summary>
        /// ShowWindow command values used by HideConsole and ShowConsole.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Kept in a static field for the whole run, so the mutex stays held until it is released
        /// on exit.
        /// </summary>
        private static Mutex _MultiCopyLock;

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Set only by a successful WaitOne and cleared on release, so unlocking only releases a
        /// mutex this process acquired.
        /// </summary>
        private static bool _lockSuccess = false;

        /// <summary>
        /// Attach, and run the pritavo process by creating a new instance of the <see cref="MainWindow"/>
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // Runs before any form exists, so forms built later use the requested culture for
            // formatting and resource lookup.
            SetLocaleIfRequested(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // False means another copy holds the mutex and the user has been told, so Main
                // returns without opening a window.
                if (LockSingleCopy() == false)
                {
                    Logging.Log("Multiple copies launced, terminating");
                    return;
                }

                Application.Run(new MainWindow());

                // Reached only when the message loop ends normally, and on the same thread that
                // acquired the mutex.
                UnlockSingleCopy();
            }
            catch (Exception e)
            {
                // If reporting or logging throws, the outer catch still tries to release the
                // mutex; a failed release is swallowed so the original exception can still be
                // rethrown.
                try
                {
                    Client.SendEvents(Event.ForException(e));
                    Logging.Log("--------------------------------");
                    Logging.Log("PritaVo has crashed!\nUnhandled exception.");
                    Logging.Log("--------------------------------");
                    Logging.Log("Source:");
                    Logging.Log("--------------------------------");
                    Logging.Log(e.Source);
                    Logging.Log("--------------------------------");
                    Logging.Log("Message:");
                    Logging.Log("--------------------------------");
                    Logging.Log(e.Message);
                    Logging.Log("--------------------------------");
                    Logging.Log("Stack Trace:");
                    Logging.Log("--------------------------------");
                    Logging.Log(e.StackTrace);
                    Logging.Log("--------------------------------");

                    UnlockSingleCopy();
                }
                catch
                {
                    try
                    {
                        UnlockSingleCopy();
                    }
                    catch
                    {
                    }
                }
                // Reported above, so the unhandled-exception handler is let go before the rethrow
                // and only the hand-off is waited for.
                AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
                Client.WaitForCompletion();
                throw e;
            }
            // On a normal exit, waits for events queued during the run.
            Client.WaitForCompletion();
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Client.SendEvents(Event.ForException((Exception)args.ExceptionObject));
            // The process ends when this handler returns, so the hand-off is waited for here.
            Client.WaitForCompletion();
        }

        /// <summary>
        /// Hides the Console window
        /// </summary>
        static void HideConsole()
        {
            // A null class name makes FindWindow match on the window title alone; if no window has
            // the console's title, nothing is changed.
            IntPtr mHandle = FindWindow(null, Console.Title);
            if (mHandle != IntPtr.Zero)
            {
                ShowWindow(mHandle, SW_HIDE);
            }
        }

        static void ShowConsole()
        {
            IntPtr mHandle = FindWindow(null, Console.Title);
            if (mHandle != IntPtr.Zero)
            {
                ShowWindow(mHandle, SW_SHOWNORMAL);
            }
        }

        private static bool LockSingleCopy()
        {
            try
            {
                // Opens the mutex if another process already made it, otherwise creates it
                // unowned; ownership is decided only by the wait below.
                _MultiCopyLock = Mutex.OpenExisting("com.apple.PritaVo.process_lock");
            }
            catch
            {
                _MultiCopyLock = new Mutex(false, "com.apple.PritaVo.process_lock");
            }

            try
            {
                if (_MultiCopyLock != null)
                {
                    // Waits at most 10 ms, so a second copy fails at once while the first copy
                    // holds the mutex.
                    _lockSuccess = _MultiCopyLock.WaitOne(10, false);
                    if (_lockSuccess == false)
                    {
                        System.Windows.Forms.MessageBox.Show(Localizable.ONEINSTANCE, Localizable.MIGRATION_ASSISTANT);
                        return false;
                    }
                }
                else
                {
                    Logging.Log("Failed to create single instance lock");
                }
            }
            catch (Exception e)
            {
                // Any error while taking the lock is logged and start-up continues without holding
                // it.
                Logging.Log("Got Exception Locking System: {0}", e);
            }

            return true;
        }

        static void UnlockSingleCopy()
        {
            try
            {
                if (_lockSuccess)
                {
                    _MultiCopyLock.ReleaseMutex();
                    _lockSuccess = false;
                }
            }
            catch (Exception e)
            {
                Logging.Log("Got Exception Unlocking System: {0}", e);
            }
        }

        private static void SetLocaleIfRequested(string[] args)
        {
            // Only the first matching argument counts; for example "--locale=fr-FR" splits on '='
            // into "--locale" and "fr-FR", and the thread culture becomes fr-FR.
            var lcArg = args.FirstOrDefault(m => m.StartsWith("--locale="));
            if (lcArg != null)
            {
                var locale = lcArg.Split('=')[1];
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = 
                    new System.Globalization.CultureInfo(locale);
            }
        }
    }
}
