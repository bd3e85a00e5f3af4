/*
 * Builds the wizard's first chain of pages from environment checks, shows the first page, and
 * starts a background thread that sets up the certificate and the profiler. After that it drives
 * navigation in response to the static Page events. Every page change goes through
 * DoPageTransition, which records the page in _pageStack and moves _currentPageIndex. Forward
 * moves follow NextPage links, while backward moves walk the recorded stack. Error events open a
 * dialog held in _modalForm; each dialog's button handlers clear that field, unhook themselves,
 * and may close the window or jump to a DoneView. Calls that arrive off the window's thread are
 * marshalled onto it with Invoke or BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SMUtilities;
using SMSlingShot;
using System.Reflection;
using System.Threading;
using System.Runtime.Remoting;
using FormsAssistant.Resources;
using SMOutlookSupport;
using SMNativeUtils;
using SMOESupport;
using SMBonjour;
using System.Diagnostics;
using System.Collections;
using SMProfiles;

namespace FormsAssistant
{
    /**
     * Manages the transitions between the wizard pages and the modal dialogs shown
     * over the main window.
     */
    public class MainWindowController
    {
        /// <summary>
        /// Signature used to marshal ShowModalDialogOnWindow onto the window's thread through
        /// Invoke or BeginInvoke.
        /// </summary>
        private delegate void ShowModalDialogDelegate(MainWindow window, Form modalDialog);

        /**
         * Set to YES if the user should be asked for confirmation when quitting.
         */
        private bool _shouldWarnOnQuit = true;
        /**
         * An array of all <Page>s to push to the stack when we transition to the forward
         * state.
         */
        private int _currentPageIndex;
        /// <summary>
        /// Pages in the order they were first shown. DoPageTransition appends a page the first time
        /// it is entered and nothing here removes entries, so revisiting a page only moves
        /// _currentPageIndex back to its existing slot.
        /// </summary>
        private List<Page> _pageStack;
        /**
         * The window we are controlling
         */
        private MainWindow _window;
        /**
         * The current form that is being shown modul
         */
        private Form _modalForm;
        
        /// <summary>
        /// Guards against starting InitializeAppThread twice, since both the constructor and
        /// GoForward check it before starting the thread.
        /// </summary>
        private bool _initThreadStarted;

        /// <summary>
        /// Order matters here: the page chain must be linked before DoPageTransition shows the
        /// first page. The Page handlers are subscribed before that transition, so any event the
        /// first page raises while entering reaches this controller.
        /// </summary>
        public MainWindowController(MainWindow ownedWindow)
        {
            SMLogging.Log("The working directory is {0}", Directory.GetCurrentDirectory());
            SMLogging.Log("The current OS version is {0}", Environment.OSVersion);
            SMLogging.Log("The current MA version is {0}", Assembly.GetExecutingAssembly().GetName().Version);

            _window = ownedWindow;

            _pageStack = new List<Page>();
            _currentPageIndex = 0;

            // The firewall result is used twice: it feeds the decision to show BeforeYouBeginView,
            // and its negation is that page's first argument.
            bool openedFirewall = SMNativeUtilities.OpenFirewall();

            // Check to see if Bonjour is installed.
            string bonvers = InstallPlugin.GetProductVersion("Bonjour");
            // A null product version means the plugin is not installed. IsEnabled is queried only
            // when it is installed, so bonjourIsEnabled stays false otherwise.
            bool bonjourInstalled = (bonvers!=null);

            // Check to see if bonjour is enabled
            bool bonjourIsEnabled = false;
            if (bonjourInstalled)
            {
                bonjourIsEnabled = Bonjour.IsEnabled();
            }
            
            // We are on DC power.
            bool runningOnBatteryPower = SMNativeUtilities.IsOnBatteryPower();

            // Will be true if we need to show the before you begin page.
            bool needBeforeYouBeginPage = (!openedFirewall || (bonjourInstalled && !bonjourIsEnabled) || runningOnBatteryPower || SMNativeUtilities.WindowsUpdatesWillInstallAutomatically());
                
            Page firstWizardPage = null;
            Page current = null;

            // When conflicting applications are open, QuitAppsView goes first with WelcomeView as
            // its next page. In both branches current ends on the WelcomeView, so the later pages
            // are linked after it, giving for example QuitAppsView, WelcomeView,
            // AcceptSupportFilesView, then BeforeYouBeginView if needed.
            if (QuitAppsView.HasConflictedApplicationsOpen())
            {
                firstWizardPage = new QuitAppsView(new WelcomeView());
                current = firstWizardPage.NextPage();
            }
            else
            {
                firstWizardPage = new WelcomeView();
                current = firstWizardPage;
            }

            current.SetNextPage(new AcceptSupportFilesView());
            current = current.NextPage();

            // The page is added when the firewall could not be opened, Bonjour is installed but
            // disabled, the machine is on battery, or updates install automatically. Example: with
            // Bonjour absent and the machine on battery, the page is added, and its last argument
            // is true because bonjourIsEnabled never left false.
            if (needBeforeYouBeginPage)
            {
                current.SetNextPage(new BeforeYouBeginView(!openedFirewall, SMNativeUtilities.WindowsUpdatesWillInstallAutomatically(), runningOnBatteryPower, !bonjourIsEnabled));
                current = current.NextPage();
            }

            _window.FormClosing += new FormClosingEventHandler(MainWindowClosing);
            
            // The Page events are static, so this controller hears navigation and error events
            // from every Page instance. Only UnknownDevice later removes its own handler.
            Page.AutopilotForwardEvent += new Page.AutopilotForwardHandler(GoForward);
            Page.AutopilotBackwardEvent += new Page.AutopilotBackwardHandler(GoBackward);
            Page.PairingLostEvent += new Page.PairingLostHandler(PairingLost);
            Page.TransferInterruptedEvent += new Page.TransferInterruptedHandler(TransferInterrupted);
            Page.TransferResumedEvent += new Page.TransferResumedHandler(TransferResumed);
            Page.UnknownDeviceEvent += new Page.UnknownDeviceHandler(UnknownDevice);
            Page.VersionMismatchEvent += new Page.VersionMismatchHandler(VersionMismatch);

            // With no current page, no exit callbacks run and the first page is appended at index
            // 0 of _pageStack.
            DoPageTransition(null, firstWizardPage, true);
            
            if(!_initThreadStarted)
            {
                // Certificate and profiler setup run alongside the first pages. A failure there
                // navigates on the window's thread.
                new Thread(new ThreadStart(InitializeAppThread)).Start();
                _initThreadStarted = true;
            }
        }


        /**
         * Invoked when window is asked to close.
         */
        private void MainWindowClosing(object sender, FormClosingEventArgs e)
        {
            // While any dialog is recorded, closing is refused; that dialog's own buttons decide
            // whether the window closes.
            if (_modalForm != null)
            {
                e.Cancel = true;
                return;
            }

            if (!_pageStack[_currentPageIndex].AllowQuit())
            {
                e.Cancel = true;
                return;
            }

            // Example: the user closes the window on a page that warns, so the dialog is shown and
            // the close is cancelled. Pressing Quit clears _modalForm and _shouldWarnOnQuit and
            // calls _window.Close again, which now passes this check and reaches the shutdown
            // steps below.
            if (_shouldWarnOnQuit && _pageStack[_currentPageIndex].ShouldWarnOnQuit())
            {
                WarnOnQuitWindow warnOnQuitWindow = new WarnOnQuitWindow();
                warnOnQuitWindow.QuitButtonClickedEvent += new
                    WarnOnQuitWindow.QuitButtonClickedHandler(_warnOnQuitWindow_QuitButtonClickedEvent);
                warnOnQuitWindow.ResumeButtonClickedEvent += new
                    WarnOnQuitWindow.ResumeButtonClickedHandler(_warnOnQuitWindow_ResumeButtonClickedEvent);
                // The dialog is recorded before it is shown, so a second close attempt in the
                // meantime is refused by the first check.
                this._modalForm = warnOnQuitWindow;
                if (_window.InvokeRequired)
                {
                    _window.Invoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), _window,
                        _modalForm);
                }
                else
                {
                    ShowModalDialogOnWindow(_window, _modalForm);
                }

                e.Cancel = true;
                return;
            }

            // Reached only when the close goes ahead: sleep is re-enabled, profiling is flagged as
            // cancelled, and both static servers are stopped if they exist.
            SMNativeUtils.SMNativeUtilities.EnableSleep();
            SystemProfiler.ProfilingIsCancelled = true;

            if (Page.sSlingShot != null) {
                Page.sSlingShot.Stop();
            }

            if (Page.sAutoLoader != null) {
                Page.sAutoLoader.Stop();
                // The process is killed only when the autoloader has ever connected; otherwise
                // e.Cancel stays false and the window closes normally.
                if (Page.sAutoLoader.HasEverBeenConnected) {
                    ExitNow();
                }
            }
        }
        /**
         * Called from MainWindowClosing.
         * Clean up OutlookSupport stuff here...
         */
        private void ExitNow() {
            // Shuts down the message cache's MAPI session and the shared OE manager, then waits
            // for pending autoloader writes. Process.Kill ends the process at once, so nothing
            // after this call runs, including the rest of the closing handler.
            SMLogging.Log("-");

            // Clean up OutlookSupport stuff here...
            OutlookMessageCache.CloseMAPI();
            if (OEManager.SharedManager() != null) {
                OEManager.SharedManager().Disconnect();
            }
            // Wait until Mail* operations have send OK back to client before exiting
            if (Page.sAutoLoader != null) {
                Page.sAutoLoader.WaitForPendingWrites();
            }
                    
            Process.GetCurrentProcess().Kill();
        }
        
        /**
         * Invoked when asked to move forward within the wizard.
         */
        public void GoForward(object sender, EventArgs e)
        {
            SMLogging.Log("Navigating forward to next pane...");
            
            // The page is captured before the search so DoPageTransition can send it the exit
            // callbacks.
            Page current = _pageStack[_currentPageIndex];

            if (current is CloseAppsView && !_initThreadStarted)
            {
                new Thread(new ThreadStart(InitializeAppThread)).Start();
                _initThreadStarted = true;
            }

            // Follows NextPage links from the current page, passing over pages whose SkipPage
            // returns true. Example: if the current page's next page skips and its next page does
            // not, that later page is shown. If the chain runs out, the application exits instead.
            Page toPage = _pageStack[_currentPageIndex].NextPage();
            while (toPage != null && toPage.SkipPage())
            {
                toPage = toPage.NextPage();
            }

            if (toPage == null)
            {
                SMLogging.Log("Shutting down");
                Application.Exit();
                return;
            }


            DoPageTransition(current, toPage, true);
        }

        /**
         * Invoked when asked to move backward within the wizard.
         */
        public void GoBackward(object sender, EventArgs e)
        {
            SMLogging.Log("Navigating backward to previous pane...");
            // Walks the recorded stack, not the NextPage links, starting one entry before the
            // current one and passing over entries whose SkipPage is now true. Example: with index
            // 3 and entry 2 skipping, entry 1 is shown. If every earlier entry skips, or the
            // current index is 0, the application exits.
            int oldPageIndex = _currentPageIndex - 1;
            while (oldPageIndex >= 0)
            {
                if (!_pageStack[oldPageIndex].SkipPage())
                {
                    break;
                }
                oldPageIndex--;
            }

            if (oldPageIndex < 0)
            {
                SMLogging.Log("Shutting down");
                Application.Exit();
                return;
            }


            // Passing false lets pages react to leaving backward. SearchingView.WillExitPage uses
            // this to stop the autoloader and drop its device handlers.
            DoPageTransition(_pageStack[_currentPageIndex], _pageStack[oldPageIndex], false);
        }

        /// <summary>
        /// Jumps straight to newPage as a forward move, ignoring NextPage and SkipPage; the error
        /// paths use it to show a DoneView. It changes the window's controls, so callers on other
        /// threads marshal it with GotoPageDelegate.
        /// </summary>
        public void GotoPage(Page newPage)
        {
            DoPageTransition(_pageStack[_currentPageIndex], newPage, true);
        }

        /**
         * Actually transition the current page to a new page.
         */
        private void DoPageTransition(Page currentPage, Page newPage, bool forward)
        {
            // The lock serializes transitions with TransferInterrupted, which also locks this
            // object and reads the current page.
            lock (this)
            {
                SMLogging.Log("Transitioning from {0} to {1}...", currentPage, newPage);

                if (currentPage != null)
                {
                    // Callback order is WillExit on the old page, WillEnter on the new one,
                    // display and button update, index bookkeeping, then DidExit and DidEnter.
                    // This lets SearchingView start its server in DidEnterPage only after it is on
                    // screen.
                    currentPage.WillExitPage(forward);
                }

                newPage.WillEnterPage(forward);

                // show the new page
                _window.ShowMainControl(newPage);

                // set the window's title
                _window.Update(null, newPage.CanGoBack(), newPage.GoBackText(),
                    newPage.CanGoForward(), newPage.GoForwardText());

                // A page already in the stack, as when going back, only moves the index and keeps
                // later entries. A new instance such as each fresh DoneView is appended at the
                // end.
                int index = _pageStack.IndexOf(newPage);
                if (index >= 0)
                {
                    _currentPageIndex = index;
                }
                else
                {
                    _pageStack.Add(newPage);
                    _currentPageIndex = _pageStack.Count - 1;
                }

                if (currentPage != null)
                {
                    currentPage.DidExitPage(forward);
                }

                newPage.DidEnterPage(forward);
            }
        }
        /**
         * Creates the session certificate and initializes the system profiler in the
         * background.
         */
        private void InitializeAppThread()
        {
            try
            {
                // Any exception from either call ends in a DoneView on the window. The logging
                // block has its own empty catch so that a failure while logging does not stop the
                // recovery steps.
                SlingShotServer.SessionCertificate();
                SystemProfiler.Initialize();
            }
            catch (Exception e)
            {
                try
                {
                    // A profiling exception! This beast must be handled delicately since we
                    // don't know that MA will be kind-hearted enough to not crash under
                    // extreme conditions (bad file permissions, low memory, flaky network
                    // connection). The DoneView in this case only informs that there was
                    // Some error. If the user screwed up something, the error will go away
                    // when they realize what happened.  Otherwise, there could have been
                    // possibly a legit bug and will be fixed ASAP.
                    SMLogging.Log("--------------------------------");
                    SMLogging.Log("Profiler thread has crashed!\nUnhandled exception.");
                    SMLogging.Log("--------------------------------");
                    SMLogging.Log("Source:");
                    SMLogging.Log("--------------------------------");
                    SMLogging.Log(e.Source);
                    SMLogging.Log("--------------------------------");
                    SMLogging.Log("Message:");
                    SMLogging.Log("--------------------------------");
                    SMLogging.Log(e.Message);
                    SMLogging.Log("--------------------------------");
                    SMLogging.Log("Stack Trace:");
                    SMLogging.Log("--------------------------------");
                    SMLogging.Log(e.StackTrace);
                    SMLogging.Log("--------------------------------");
                }
                catch 
                {
                
                }

                // Both servers are stopped, when present, before the error page is shown.
                if (Page.sSlingShot != null)
                {
                    Page.sSlingShot.Stop();
                }

                if (Page.sAutoLoader != null)
                {
                    Page.sAutoLoader.Stop();
                }
                String msg = Localizable.GENERIC_FATAL_ERROR;
                // Example: a missing library surfaces as FileNotFoundException and selects
                // LIBRARY_LOAD_ERROR; any other exception keeps GENERIC_FATAL_ERROR.
                if (e is FileNotFoundException)
                {
                    msg = Localizable.LIBRARY_LOAD_ERROR;
                }
                Page done = new DoneView(msg);
                // The transition changes the window's controls, so it runs on the window's thread.
                if (_window.InvokeRequired)
                {
                    // Invoke blocks this background thread until GotoPage has finished on the
                    // window's thread.
                    _window.Invoke(new GotoPageDelegate(GotoPage), done);
                }
                else
                {
                    GotoPage(done);
                }
            }
        }

        /// <summary>
        /// Unlike TransferInterrupted and VersionMismatch, this shows its dialog even when
        /// _modalForm is already set, replacing that reference. Its OK button only closes the
        /// dialog and leaves the current page in place.
        /// </summary>
        private void PairingLost()
        {
            LostPairedMacWindow lostPairedMacWindow = new LostPairedMacWindow();
            lostPairedMacWindow.OKButtonClickedEvent += new LostPairedMacWindow.OKButtonClickedHandler
                (_lostPairedMacWindow_OKButtonClickedEvent);
            this._modalForm = lostPairedMacWindow;
            if (_window.InvokeRequired)
            {
                _window.Invoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), _window,
                    _modalForm);
            }
            else
            {
                ShowModalDialogOnWindow(_window, _modalForm);
            }
        }

        private void TransferInterrupted()
        {
            lock (this)
            {
                // We sometimes get network down notices when we only lost one connection.
                if (_modalForm != null)
                {
                    return;
                }

                // Read under the same lock DoPageTransition holds, so the index cannot change
                // mid-check.
                Page currentPage = _pageStack[_currentPageIndex];

                // Once the wizard has reached its final page there is nothing to reconnect.
                if (currentPage is DoneView)
                {
                    return;
                }

                ReconnectingWindow reconnectingWindow = new ReconnectingWindow();
                reconnectingWindow.CancelButtonClickedEvent += new
                    ReconnectingWindow.CancelButtonClickedHandler(_reconnectingWindow_CancelButtonClickedEvent);
                this._modalForm = reconnectingWindow;

                SMLogging.Log("Showing reconnect modal...");
                if (_window.InvokeRequired)
                {
                    // BeginInvoke returns without waiting, so this thread can leave the lock even
                    // if the window's thread is blocked entering DoPageTransition, which takes the
                    // same lock.
                    _window.BeginInvoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), _window,
                        _modalForm);
                }
                else
                {
                    ShowModalDialogOnWindow(_window, _modalForm);
                }
            }
        }

        private void TransferResumed()
        {
            // Closes only the reconnecting dialog; any other dialog waits for its own buttons.
            if (!(_modalForm is ReconnectingWindow))
            {
                return;
            }

            SMLogging.Log("Dismissing reconnect modal...");

            // The type check above runs without the lock, so CloseModalDialog checks again on the
            // window's thread.
            if (_window.InvokeRequired)
            {
                _window.Invoke(
                    new CloseModalDialogDelegate(CloseModalDialog)
                    );
            }
            else
            {
                CloseModalDialog();
            }
        }

        private delegate void CloseModalDialogDelegate();
        /// <summary>
        /// Used by InitializeAppThread to run GotoPage on the window's thread.
        /// </summary>
        private delegate void GotoPageDelegate(Page newPage);
        
        private void UnknownDevice()
        {
            //
            // Ya know, I think we get this call more than once under certain circumstances.
            // Let's not show the dialog twice.
            //
            Page.UnknownDeviceEvent -= new Page.UnknownDeviceHandler(UnknownDevice);
            
            // client's too old to migrate; offer to send the user to the update page.
            UpdatePCWindow updatePcWindow = new UpdatePCWindow();
            updatePcWindow.UpdateButtonClickedEvent += new UpdatePCWindow.UpdateButtonClickedHandler(_updatePCWindow_UpdateButtonClickedEvent);
            updatePcWindow.QuitButtonClickedEvent += new UpdatePCWindow.QuitButtonClickedHandler(_updatePCWindow_QuitButtonClickedEvent);
            this._modalForm = updatePcWindow;
            if (_window.InvokeRequired)
            {
                _window.Invoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), _window,
                    _modalForm);
            }
            else
            {
                ShowModalDialogOnWindow(_window, _modalForm);
            }
        }

        private void VersionMismatch()
        {
            // Any open dialog suppresses this event, including a reconnecting dialog that is still
            // waiting for a resume.
            if (_modalForm != null)
            {
                return;
            }
            
            // Source and target version mismatch 
            VersionMismatchWindow versionMismatchWindow = new VersionMismatchWindow();
            versionMismatchWindow.QuitButtonClickedEvent += new VersionMismatchWindow.QuitButtonClickedHandler(_versionMismatchWindow_QuitButtonClickedEvent);
            this._modalForm = versionMismatchWindow;
            if (_window.InvokeRequired)
            {
                // Posted rather than sent, so the caller is not held until the dialog is shown.
                _window.BeginInvoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), _window,
                    _modalForm);
            }
            else
            {
                ShowModalDialogOnWindow(_window, _modalForm);
            }
        }

        private void LoadUpdatePage()
        {
            string site = "http://www.vendor.example/migrate-to-mac";
            // Process.Start hands the address to the system's default handler.
            Process.Start(site);
        }

        private void ShowModalDialogOnWindow(MainWindow window, Form modalDialog)
        {
            window.ShowModalDialog(modalDialog);
        }

        private void CloseModalDialog() {
            // A dialog button may have cleared or replaced _modalForm since TransferResumed looked.
            if (!(_modalForm is ReconnectingWindow)) {
                return;
            }
            // The dialog is hidden, disposed and cleared, so later close attempts and
            // TransferInterrupted see no dialog.
            _modalForm.Hide();
            _modalForm.Dispose();
            _modalForm = null;
        }

        private void _updatePCWindow_UpdateButtonClickedEvent(UpdatePCWindow sender)
        {
            // _modalForm is cleared and the quit warning is turned off so the _window.Close call
            // below is not refused or turned into another dialog. The update page is opened before
            // the window closes.
            _modalForm = null;
            sender.UpdateButtonClickedEvent -= new UpdatePCWindow.UpdateButtonClickedHandler(
                _updatePCWindow_UpdateButtonClickedEvent);
            sender.QuitButtonClickedEvent -= new UpdatePCWindow.QuitButtonClickedHandler(
                _updatePCWindow_QuitButtonClickedEvent);
            sender.Close();
            LoadUpdatePage();
            _shouldWarnOnQuit = false;
            _window.Close();
        }

        private void _updatePCWindow_QuitButtonClickedEvent(UpdatePCWindow sender)
        {
            _modalForm = null;
            sender.UpdateButtonClickedEvent -= new UpdatePCWindow.UpdateButtonClickedHandler(
                _updatePCWindow_UpdateButtonClickedEvent);
            sender.QuitButtonClickedEvent -= new UpdatePCWindow.QuitButtonClickedHandler(
                _updatePCWindow_QuitButtonClickedEvent);
            sender.Close();
            // Same close path as the update button, without opening the update page.
            _shouldWarnOnQuit = false;
            _window.Close();
        }

        private void _versionMismatchWindow_QuitButtonClickedEvent(VersionMismatchWindow sender)
        {
            _modalForm = null;
            sender.QuitButtonClickedEvent -= new VersionMismatchWindow.
                QuitButtonClickedHandler(_versionMismatchWindow_QuitButtonClickedEvent);
            sender.Close();
            // Clearing the warning lets this close pass straight to shutdown, subject only to the
            // current page's AllowQuit.
            _shouldWarnOnQuit = false;
            _window.Close();
        }

        private void _lostPairedMacWindow_OKButtonClickedEvent(LostPairedMacWindow sender)
        {
            // Only the dialog closes; the wizard keeps its current page.
            _modalForm = null;
            sender.OKButtonClickedEvent -= new LostPairedMacWindow.OKButtonClickedHandler(
                _lostPairedMacWindow_OKButtonClickedEvent);
            sender.Close();
        }

        private void _reconnectingWindow_CancelButtonClickedEvent(ReconnectingWindow sender)
        {
            _modalForm = null;
            sender.CancelButtonClickedEvent -= new
                ReconnectingWindow.CancelButtonClickedHandler(_reconnectingWindow_CancelButtonClickedEvent);
            sender.Close();
            // Both static servers must be set here, because Stop is called on them without the
            // null checks used elsewhere. The wizard then jumps to a DoneView with the
            // user-cancelled message.
            Page.sSlingShot.Stop();
            Page.sAutoLoader.Stop();
            Page done = new DoneView(Localizable.USER_CANCELLED);
            GotoPage(done);
        }

        private void _warnOnQuitWindow_QuitButtonClickedEvent(WarnOnQuitWindow sender)
        {
            _modalForm = null;
            sender.Close();
            // With _modalForm cleared and the warning off, the following Close passes
            // MainWindowClosing's first and third checks; the page's AllowQuit still applies.
            _shouldWarnOnQuit = false;
            _window.Close();
        }

        private void _warnOnQuitWindow_ResumeButtonClickedEvent(WarnOnQuitWindow sender)
        {
            // The original close was already cancelled, so closing the dialog leaves the wizard
            // where it was.
            _modalForm = null;
            sender.Close();
        }
    }
}
