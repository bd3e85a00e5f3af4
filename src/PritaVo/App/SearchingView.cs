using System;
using System.Windows.Forms;
using SMUtilities;
using PritaVo.App.Resources;
using PritaVo.Core.AutoLoader;

namespace PritaVo.App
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
         * Starts the AutoLoader server.
         */
        private void StartSlingShotThread() {
            // A creation failure shows the fatal-error page instead of letting the exception
            // escape DidEnterPage. In that case the server is not started.
            if (sAutoLoader == null) {
                try {
                    sAutoLoader = new AutoLoaderServer();
                } catch (Exception e) {
                    Logging.Log("Exception creating autoloader: {0}", e);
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
            // Unlike the passcode handlers, these two are removed only when going back, so they
            // keep firing after this page is left forward. Only the autoloader reports a version
            // mismatch.
            sAutoLoader.AutoLoaderUnknownDeviceEvent +=
                new AutoLoaderServer.AutoLoaderUnknownDeviceHandler(ServerUnknownDevice);
            sAutoLoader.AutoLoaderVersionMismatchEvent +=
                new AutoLoaderServer.AutoLoaderVersionMismatchHandler(ServerVersionMismatch);

            // Subscribing first means a passcode raised as soon as a server starts is not lost.
            sAutoLoader.Start();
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
                    sAutoLoader.AutoLoaderUnknownDeviceEvent -=
                        new AutoLoaderServer.AutoLoaderUnknownDeviceHandler(ServerUnknownDevice);
                    sAutoLoader.AutoLoaderVersionMismatchEvent -=
                        new AutoLoaderServer.AutoLoaderVersionMismatchHandler(ServerVersionMismatch);
                }
            }
        }

        /**
         * Hands the passcode to the next page (PairingView) and moves forward.
         */
        private void ServerReceivedPasscode(object sender, String passcode) {
            ((PairingView)nextPage).SetPasscode(passcode);
            // The passcode is handed over before navigating, so PairingView already has it when
            // its enter hooks run.
            OnAutopilotForward();
        }

        private void ServerUnknownDevice(object sender) {
            sAutoLoader.Stop();
            OnUnknownDevice();
        }

        private void ServerVersionMismatch(object sender) {
            sAutoLoader.Stop();
            OnVersionMismatch();
        }
    }
}
