/*
 * Shows the pairing passcode and decides which of two servers carries on once the user moves
 * forward. SetPasscode, called from a listener thread, stores the raw passcode and writes a spaced
 * copy to the label via Invoke. While the page is showing, it listens on both servers for a client
 * that leaves without authenticating and reports that as a lost pairing. Leaving forward hands the
 * stored passcode to the server that sUsingAutoLoader selects and stops the other one.
 */
using System.Windows.Forms;

using SMSlingShot;
using FormsAssistant.Resources;

namespace FormsAssistant {
	public class PairingView : Page {
		/// <summary>
		/// Written on the listener thread and read in WillExitPage when the user goes forward.
		/// </summary>
		private string _currentPasscode;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Label passcodeLabel;

		public PairingView() {
			nextPage = new CustomizingView();
			InitializeComponent();
		}

		/* Called on the Listener thread */
		public void SetPasscode(string passcode) {
			// Remember the passcode for authentication
			//
			_currentPasscode = passcode;

			// Add a space between each character
			//
			string passcodeWithSpace = passcode;
			// Walks from the end so each insert leaves earlier indices in place: "1234" becomes "
			// 1 2 3 4", with a space before every character.
			for (int i = passcode.Length-1; i >= 0; --i) {
				passcodeWithSpace = passcodeWithSpace.Insert(i, " ");
			}

			if (passcodeLabel.InvokeRequired) {
				passcodeLabel.Invoke(new SetPasscodeDelegate(SetPasscodeMain), new object[] { passcodeWithSpace });
				return;
			}
			SetPasscodeMain(passcodeWithSpace);
		}

		private delegate void SetPasscodeDelegate(string passcode);
		private void SetPasscodeMain(string passcode) {
			passcodeLabel.Text = passcode;
		}

		public override string Title() {
			return Localizable.PAIRING;
		}

		public override void WillEnterPage(bool forward) {
			//	Watch to see if someone authenticates to either of our servers without
			//	ever giving us a pass code. This catches DoS from a stray client or
			//	other migration assistant
			//
			sAutoLoader.AutoLoaderLostUnauthenticatedClientEvent += new global::SMSlingShot.AutoLoaderServer.AutoLoaderLostUnauthenticatedClientHandler(server_LostUnauthenticatedClient);
			sSlingShot.SlingShotLostUnauthenticatedClientEvent += new global::SMSlingShot.SlingShotServer.SlingShotLostUnauthenticatedClientHandler(server_LostUnauthenticatedClient);
		}

		public override void WillExitPage(bool forward) {
			// Unsubscribing with a new delegate works because delegates compare equal by target
			// and method; without this step, the handlers would keep firing after the page is
			// left.
			sAutoLoader.AutoLoaderLostUnauthenticatedClientEvent -= new global::SMSlingShot.AutoLoaderServer.AutoLoaderLostUnauthenticatedClientHandler(server_LostUnauthenticatedClient);
			sSlingShot.SlingShotLostUnauthenticatedClientEvent -= new global::SMSlingShot.SlingShotServer.SlingShotLostUnauthenticatedClientHandler(server_LostUnauthenticatedClient);

			// Set flag that says later pages are free to talk to destination
			//
			if (forward) {
				if (sUsingAutoLoader) {
					sAutoLoader.UserAcceptedPasscode(_currentPasscode);
					sSlingShot.Stop();
				}
				else {
					sSlingShot.UserAcceptedPasscode(_currentPasscode);
					sAutoLoader.Stop();
				}
			}
		}

		/* Called on the SlingShot thread */
		private void server_LostUnauthenticatedClient(object sender) {
			OnPairingLost();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PairingView));
			this.messageLabel = new System.Windows.Forms.Label();
			this.passcodeLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AccessibleDescription = null;
			this.messageLabel.AccessibleName = null;
			resources.ApplyResources(this.messageLabel, "messageLabel");
			this.messageLabel.Font = null;
			this.messageLabel.Name = "messageLabel";
			// 
			// passcodeLabel
			// 
			this.passcodeLabel.AccessibleDescription = null;
			this.passcodeLabel.AccessibleName = null;
			resources.ApplyResources(this.passcodeLabel, "passcodeLabel");
			this.passcodeLabel.Name = "passcodeLabel";
			// 
			// PairingView
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.BackgroundImage = null;
			this.Controls.Add(this.passcodeLabel);
			this.Controls.Add(this.messageLabel);
			this.Font = null;
			this.Name = "PairingView";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
