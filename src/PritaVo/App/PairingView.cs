/*
 * Displays a pairing passcode and waits for the user to confirm it, while listening for the loss
 * of an unauthenticated client. SetPasscode may be called from any thread: the spaced-out text is
 * marshalled to the label's thread, and the unspaced value is kept for the server. Leaving the
 * page forward reports that passcode as accepted.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;
using PritaVo.App.Properties;
using PritaVo.App.Resources;
using PritaVo.Analytics;
using PritaVo.Core;
using PritaVo.Core.AutoLoader;
using SMUtilities;

namespace PritaVo.App
{
	public class PairingView: Page
	{
        string _currentPasscode;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Label passcodeLabel;

        delegate void SetPasscodeDelegate(string passcode);
        
        public PairingView()
        {
            this.nextPage = new CustomizingView();

            InitializeComponent();
        }

        public void SetPasscode(string passcode)
        {
			_currentPasscode = passcode;
            // Inserting from the end keeps the earlier indexes valid, so "1234" becomes " 1 2 3 4"
            // with a leading space, and an empty passcode stays empty.
            string spacedPasscode = passcode;
            for (int i = passcode.Length -1; i >= 0; i--)
                spacedPasscode = spacedPasscode.Insert(i, " ");

            if (this.passcodeLabel.InvokeRequired)
            {
                this.passcodeLabel.Invoke(
                    new SetPasscodeDelegate(SetPasscodeMain),
                    spacedPasscode);
            }
            else
            {
                SetPasscodeMain(spacedPasscode);
            }
		}

        private void SetPasscodeMain(string passcode)
        {
           passcodeLabel.Text = passcode;
        }
        
        public override string Title()
		{
			return Localizable.PAIRING;
		}

        public override void WillEnterPage(bool forward)
        {
            // The handler is attached on entry and removed in WillExitPage in whichever direction
            // the user leaves.
            sAutoLoader.AutoLoaderLostUnauthenticatedClientEvent += new AutoLoaderServer.AutoLoaderLostUnauthenticatedClientHandler(server_LostUnauthenticatedClient);
        }
		
        public override void WillExitPage(bool forward)
        {
			// The fact that we're moving forward means the user has entered
			// the correct passcode.  We want the server to know that we can
			// trust this particular phone.

			sAutoLoader.AutoLoaderLostUnauthenticatedClientEvent -= new AutoLoaderServer.AutoLoaderLostUnauthenticatedClientHandler(server_LostUnauthenticatedClient);
			if (forward)
			{
				// Sends the raw passcode stored by SetPasscode, not the spaced display string.
				sAutoLoader.UserAcceptedPasscode(_currentPasscode);
			}
		}

        void server_LostUnauthenticatedClient(object sender)
        {
            // Hands a client that dropped before the passcode was accepted to the base page's
            // pairing-lost handling.
            OnPairingLost();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PairingView));
            this.messageLabel = new System.Windows.Forms.Label();
            this.passcodeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            resources.ApplyResources(this.messageLabel, "messageLabel");
            this.messageLabel.Name = "messageLabel";
            // 
            // passcodeLabel
            // 
            resources.ApplyResources(this.passcodeLabel, "passcodeLabel");
            this.passcodeLabel.Name = "passcodeLabel";
            // 
            // PairingView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.passcodeLabel);
            this.Controls.Add(this.messageLabel);
            this.Name = "PairingView";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
