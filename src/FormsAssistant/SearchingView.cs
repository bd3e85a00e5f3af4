using System;
using SMSlingShot;
using System.Windows.Forms;
using SMUtilities;
using FormsAssistant.Resources;
using SMNativeUtils;

namespace FormsAssistant
{
    public partial class SearchingView : Page
    {
        public SearchingView() {
            // ServerReceivedPasscode casts nextPage to PairingView. It must stay a PairingView for
            // as long as a passcode can arrive; only the error paths below replace it.
            nextPage = new PairingView();
            InitializeComponent();
        }

        public override string Title()
        {
            return Localizable.SEARCHING;
        }
        public override bool CanGoForward()
        {
            // Forward is disabled because this page advances only when a server reports a passcode
            // or fails to start.
            return false;
        }

        /** 
         * Called after the page has been displayed. Begins the SlingShot thread which
         * will cause this wizard to continue as soon as the remote device contacts us.
         */
        public override void DidEnterPage(bool forward) {
            StartSlingShotThread();
        }

        /**
         * Starts the slingshot or autopilot threads.
         */
        private void StartSlingShotThread() {
            // A creation failure shows the fatal-error page instead of letting the exception
            // escape DidEnterPage. In that case neither server is started.
            if (sAutoLoader == null) {
                try {
                    sAutoLoader = new AutoLoaderServer();
                } catch (Exception e) {
                    SMLogging.Log("Exception creating autoloader: {0}", e);
                    String msg = Localizable.GENERIC_FATAL_ERROR;
                    nextPage = new DoneView(msg);
                    OnAutopilotForward();
                    return;
                }
            }

            if (sSlingShot == null) {
                try {
                    sSlingShot = new SlingShotServer("_smsling._tcp");
                } catch (Exception e) {
                    SMLogging.Log("Exception creating slingshot: {0}", e);
                    String msg = Localizable.GENERIC_FATAL_ERROR;
                    nextPage = new DoneView(msg);
                    OnAutopilotForward();
                    return;
                }
            }

            // Client hands us a passcode through whichever connection it uses. By
            // subscribing to this event, we can set the text in the PairingPage to be this
            // passcode.

            sAutoLoader.AutoLoaderPasscodeEvent +=
                new AutoLoaderServer.AutoLoaderPasscodeHandler(ServerReceivedPasscode);
            // Unlike the passcode handlers, these two are not removed in WillExitPage, so they
            // keep firing after this page is left. Only the autoloader reports a version mismatch.
            sAutoLoader.AutoLoaderUnknownRockEvent +=
                new AutoLoaderServer.AutoLoaderUnknownRockHandler(ServerUnknownRock);
            sAutoLoader.AutoLoaderVersionMismatchEvent +=
                new AutoLoaderServer.AutoLoaderVersionMismatchHandler(ServerVersionMismatch);

            sSlingShot.SlingShotPasscodeEvent +=
                new SlingShotServer.SlingShotPasscodeHandler(ServerReceivedPasscode);
            sSlingShot.SlingShotUnknownRockEvent +=
                new SlingShotServer.SlingShotUnknownRockHandler(ServerUnknownRock);

            // Subscribing first means a passcode raised as soon as a server starts is not lost.
            sAutoLoader.Start();
            sSlingShot.Start();
        }

        /**
         * Called prior to the page being dismissed. This method unsubscribes from the
         * slingshot passcode event so we are no longer notified when the remove device
         * connects.
         */
        public override void WillExitPage(bool forward) {
            if (sAutoLoader != null) {
                // A new delegate with the same target and method compares equal to the one added,
                // so this removes the subscription.
                sAutoLoader.AutoLoaderPasscodeEvent -=
                    new AutoLoaderServer.AutoLoaderPasscodeHandler(ServerReceivedPasscode);
                // Going forward keeps the servers running because the paired connection is still
                // needed; going back stops them.
                if (!forward) {
                    sAutoLoader.Stop();
                }
            }

            if (sSlingShot != null) {
                sSlingShot.SlingShotPasscodeEvent -=
                    new SlingShotServer.SlingShotPasscodeHandler(ServerReceivedPasscode);
                if (!forward) {
                    sSlingShot.Stop();
                    sAutoLoader.Stop();
                }
            }
        }

        /**
         * Remembers which server delivered the passcode, hands the passcode to the next
         * page (PairingView) and moves forward.
         */
        private void ServerReceivedPasscode(object sender, String passcode) {
            // Records which server delivered the passcode; this decides which wizard steps are
            // shown later.
            if (sender is AutoLoaderServer) {
                sUsingAutoLoader = true;
            } else {
                sUsingAutoLoader = false;
            }

            ((PairingView)nextPage).SetPasscode(passcode);
            // The passcode is handed over before navigating, so PairingView already has it when
            // its enter hooks run.
            OnAutopilotForward();
        }

        private void ServerUnknownRock(object sender) {
            // it's possible that both servers give us the unknown rock event.
            sAutoLoader.Stop();
            // Both servers are stopped so neither raises further events.
            sSlingShot.Stop();
            OnUnknownRock();
        }

        private void ServerVersionMismatch(object sender) {
            sAutoLoader.Stop();
            sSlingShot.Stop();
            OnVersionMismatch();
        }
    }
}
