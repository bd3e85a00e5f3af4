using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using FormsAssistant.Resources;
using SMSlingShot;

namespace FormsAssistant
{
    /**
     * Generic abstract class containing logic for navigating and receiving
     * events from the SlingShot.  Each wizard page extends from this class.
     */
    public class Page : UserControl
    {
        //
        // The main window handles transitioning between pages. A page (or a subclass of
        // a page) may trigger a transition by calling OnAutopilotForward() or
        // OnAutopilotBackward(). However, the main window wants to handle catastrophic
        // error conditions just once. It tells each page to notify it of these errors by
        // calling OnPairingLost() etc..
        //
        
        public static event AutopilotForwardHandler    AutopilotForwardEvent;
        public static event AutopilotBackwardHandler   AutopilotBackwardEvent;
        public static event PairingLostHandler         PairingLostEvent;
        public static event TransferInterruptedHandler TransferInterruptedEvent;
        public static event TransferResumedHandler     TransferResumedEvent;
        public static event UnknownDeviceHandler       UnknownDeviceEvent;
        public static event VersionMismatchHandler     VersionMismatchEvent;

        /**
         * The page to push when moving forward.
         */
        protected Page nextPage;

        /**
         * Called by page instances when a navigation event should occur.
         */
        protected void OnAutopilotForward()
        {
            // Static events with no subscribers are null, so invoking one without this check would
            // throw. Handlers get this page as sender and a null EventArgs, so they must not
            // dereference e.
            if (AutopilotForwardEvent != null) {
                AutopilotForwardEvent(this, null);
            }
        }
        /**
         * Called by page instances when a navigation event should occur.
         */
        protected void OnAutopilotBackward()
        {
            // Same null guard as forward; the handler receives a null EventArgs here too.
            if (AutopilotBackwardEvent != null) {
                AutopilotBackwardEvent(this, null);
            }
        }

        /**
         * Called by page instances when a catastrophic event occurs.
         */
        protected void OnPairingLost()
        {
            // These error events carry no sender, so the handler has to read the current page from
            // its own state.
            if (PairingLostEvent != null) {
                PairingLostEvent();
            }
        }
        /**
         * Called by page instances when a catastrophic event occurs.
         */
        protected void OnTransferInterrupted()
        {
            if (TransferInterruptedEvent != null) {
                TransferInterruptedEvent();
            }
        }
        /**
         * Called by page instances when a catastrophic event occurs.
         */
        protected void OnTransferResumed()
        {
            if (TransferResumedEvent != null) {
                TransferResumedEvent();
            }
        }
        /**
         * Called by page instances when a catastrophic event occurs.
         */
        protected void OnUnknownDevice()
        {
            if (UnknownDeviceEvent != null) {
                UnknownDeviceEvent();
            }
        }
        /**
         * Called by page instances when a catastrophic event occurs.
         */
        protected void OnVersionMismatch()
        {
            if (VersionMismatchEvent != null) {
                VersionMismatchEvent();
            }
        }
        //
        // The main application has just one for the following threads.
        //
        public static SMSlingShot.AutoLoaderServer sAutoLoader = null;
        /// <summary>
        /// Both servers are shared by every page for the life of the process. SearchingView creates
        /// each only while its field is null, so re-entering that page reuses running instances.
        /// </summary>
        public static SMSlingShot.SlingShotServer sSlingShot = null;
        //
        // YES if the main app successfully brought the AutoLoader plugin along. Used to
        // decide which steps to show in the wizard.
        //
        public static bool sUsingAutoLoader = false;


        /**
         * Called when MA is told to quit. Effectively releases slingshot's service registration.
         */
        protected void EndSlingShot()
        {
            // Stop is called on both with no null check, so both servers must exist here. Clearing
            // the fields lets a later StartSlingShotThread create fresh servers.
            sAutoLoader.Stop();
            sAutoLoader = null;
            sSlingShot.Stop();
            sSlingShot = null;
        }

        public Page()
        {
            // Wizard buttons are controlled by the main window, not by the page
            // instance. Therefore, do not tab to each page such that it steals focus
            // from the button.
            this.TabStop = false;
        }

        /**
         * Called by the main window to determine the title of the next page.
         */
        public virtual string Title()
        {
            // Placeholder only; every page that is actually shown is expected to override it.
            return "Title";
        }
        /**
         * Called by the main window to determine which page to push.
         */
        public virtual Page NextPage()
        {
            // May be null. The controller treats a null next page as the end of the wizard and
            // exits the application.
            return nextPage;
        }
        /**
         * Called to specify which page to push next. 
         */
        public virtual void SetNextPage(Page newNextPage)
        {
            // Used by the controller at startup to chain the first pages together.
            nextPage = newNextPage;
        }

        /**
         * The default functionality for all navigation buttons is to be enabled. If any
         * navigation buttons are to be disabled, the subclass should override the
         * corresponding methods to return false.
         */
        public virtual bool CanGoBack()
        {
            return true;
        }
        /**
         * The default functionality for all navigation buttons is to be enabled. If any
         * navigation buttons are to be disabled, the subclass should override the
         * corresponding methods to return false.  
         */
        public virtual bool CanGoForward()
        {
            return true;
        }
        /// <summary>
        /// When true, the controller passes over this page in both directions. Going forward, the
        /// skipped page's own NextPage is still followed to find the page after it.
        /// </summary>
        public virtual bool SkipPage()
        {
            return false;
        }
        /**
         * The default text that appears in the "Go Back" navigation button. Subclasses may
         * override these methods to set new text.
         */
        public virtual string GoBackText()
        {
            return Localizable.GO_BACK_TITLE;
        }
        /**
         * The default text that appears in the "Go Forward" navigation button. Subclasses
         * may override these methods to set new text.
         */
        public virtual string GoForwardText()
        {
            return Localizable.CONTINUE_TITLE;
        }
        /**
         * The default functionality is to allow the user to close the application using
         * standard window management controls. Subclasses may override this method to
         * prevent such action.
         */
        public virtual bool AllowQuit()
        {
            // Returning false makes the controller cancel the close silently, with no dialog.
            return true;
        }
        /**
         * By default, the application does not warn of closing. Subclasses may override
         * this method to cause a confirmation dialog to appear when a user attempts
         * to close the window.
         */
        public virtual bool ShouldWarnOnQuit()
        {
            // Consulted only after AllowQuit has returned true and only while the controller's own
            // warn flag is still set.
            return false;
        }
        /**
         * Called prior to a page being displayed.
         */
        public virtual void WillEnterPage(bool forward)
        {

        }
        /**
         * Called prior to a new page being displayed.
         */
        public virtual void WillExitPage(bool forward)
        {

        }
        /**
         * Called after a page has been displayed.
         */
        public virtual void DidEnterPage(bool forward)
        {

        }
        /**
         * Called after a new page has been displayed.
         */
        public virtual void DidExitPage(bool forward)
        {
            
        }

        /**
         * Called by the main window to inform the page that the Autopilot requested moving forward.
         */
        public delegate void AutopilotForwardHandler(object sender, EventArgs e);
        /**
         * Called by the main window to inform the page that the Autopilot requested moving backward.
         */
        public delegate void AutopilotBackwardHandler(object sender, EventArgs e);
        /**
         * Called by the main window to inform the page that the pairing with the remote device is lost.
         */
        public delegate void PairingLostHandler();
        /**
         * Called by the main window to inform the page that the transfer of data was interrupted
         * (but looks to be recoverable).
         */
        public delegate void TransferInterruptedHandler();
        /**
         * Called by the main window to inform the page that connections have been restored
         * and transfer of data has resumed.
         */
        public delegate void TransferResumedHandler();
        /**
         * Called by the main window to inform the page that the connection is with an unknown device.
         */
        public delegate void UnknownDeviceHandler();
        /**
         * Called by the main window to inform the page that version mismatch is found.
         */
        public delegate void VersionMismatchHandler();
    }
}
