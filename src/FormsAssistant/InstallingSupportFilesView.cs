/*
 * Installs a bundled .msi package as a wizard page that the user can neither leave nor quit while
 * it runs. Entering the page picks the 32- or 64-bit package found near the executable, wraps it
 * in an InstallPlugin and runs the install on a new thread. The plugin's whole-percent status
 * events are scaled into the progress bar through a UI-thread Invoke. On success the page marks
 * itself done, so SkipPage passes over it later; on failure, including a missing package, nextPage
 * becomes an InstallFailedView, and either way the wizard advances by autopilot.
 */
using System;
using System.IO;

using System.Windows.Forms;

using SMNativeUtils;
using SMUtilities;

using FormsAssistant.Resources;

namespace FormsAssistant {
	public class InstallingSupportFilesView : Page {
		/// <summary>
		/// Lets Update hand UpdateMain to Invoke when it is called off the UI thread.
		/// </summary>
		private delegate void UpdateDelegate(double percentComplete);

		/// <summary>
		/// Set by SetFailure; after that, SetPercentComplete ignores progress so the bar stays
		/// full.
		/// </summary>
		private bool installFailed;
		private bool alreadyInstalled;

		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.Label installingLabel;
		public System.Windows.Forms.ProgressBar installingProgressBar;
		
		public InstallingSupportFilesView() {
			// Default next page; InstallFailed replaces it when the install cannot finish.
			nextPage = new SearchingView();
			InitializeComponent();
		}

		public override void DidEnterPage(bool forward) {
			DoInstall();
		}

		public override bool AllowQuit() {
			return false;
		}

		/// <summary>
		/// Marquee shows motion without a value; Continuous uses progMin and progMax as the range
		/// that UpdateMain scales into.
		/// </summary>
		public void SetProgressStyle(bool indeterminate, int progMin, int progMax) {
			if (indeterminate) {
				installingProgressBar.Style = ProgressBarStyle.Marquee;
			}
			else {
				installingProgressBar.Style = ProgressBarStyle.Continuous;
				installingProgressBar.Minimum = progMin;
				installingProgressBar.Maximum = progMax;
			}
		}

		public void SetPercentComplete(double percentComplete) {
			if (installFailed) return;

			Update(percentComplete);
		}

		public void SetFailure(string message) {
			installFailed = true;
			// 100 is far above the 0-to-1 fraction range, so UpdateMain clamps it to Maximum, and
			// later updates then stop.
			Update(100);
		}

		public void Update(double percentComplete) {
			if (installingProgressBar.InvokeRequired) {
				installingProgressBar.Invoke(new UpdateDelegate(UpdateMain), new object[] { percentComplete } );
				return;
			}
			UpdateMain(percentComplete);
		}

		private void UpdateMain(double percentComplete) {
			// A full bar latches: once Value reaches Maximum, no later call can move it back.
			if (installingProgressBar.Value == installingProgressBar.Maximum) return;

			// percentComplete is a fraction of Maximum: with Maximum 100, 0.42 gives 42, and 1.5
			// gives 150, which is clamped to 100.
			int progress = (int) (installingProgressBar.Maximum * percentComplete);
			if (progress > installingProgressBar.Maximum) {
				installingProgressBar.Value = installingProgressBar.Maximum;
			}
			else {
				installingProgressBar.Value = progress;
			}
		}

		public override string Title() {
			return Localizable.INSTALL_SUPPORT_FILES;
		}

		public override bool CanGoForward() {
			return false;
		}

		public override bool CanGoBack() {
			return false;
		}

		#region Actions
		private void DoInstall() {
			string bonjourPath = null;

			// The executable's directory is everything before the last backslash, so
			// C:\App\setup.exe gives C:\App.
			string commonFilesPath = System.Windows.Forms.Application.ExecutablePath.Substring(0, System.Windows.Forms.Application.ExecutablePath.LastIndexOf('\\'));
			if (!SMNativeUtilities.Is64BitOS()) {
				bonjourPath = commonFilesPath + @"\Resources\Bonjour.msi";

				// Falls back to a deeper Resources folder when no package sits beside the
				// executable.
				if (!File.Exists(bonjourPath)) {
					bonjourPath = commonFilesPath + @"\Defenestration\Resources\Bonjour.msi";
				}
				if (!File.Exists(bonjourPath)) {
					InstallFailed(Localizable.COULDNT_FIND_BONJOUR);
					return;
				}
			}
			else {
				bonjourPath = commonFilesPath + @"\Resources\Bonjour64.msi";

				if (!File.Exists(bonjourPath)) {
					bonjourPath = commonFilesPath + @"\Defenestration\Resources\Bonjour64.msi";
				}
				if (!File.Exists(bonjourPath)) {
					InstallFailed(Localizable.COULDNT_FIND_BONJOUR);
					return;
				}
			}

			SMLogging.Log("Installing {0}", bonjourPath);
			InstallPlugin installPlugin = InstallPlugin.InstallForProductAtPath(bonjourPath, null);
			if (installPlugin == null) {
				InstallFailed(null);
				return;
			}

			// Without progress events the bar switches to marquee so it still shows activity.
			if (!installPlugin.ProvidesProgress()) SetProgressStyle(true, 0, 0);

			installPlugin.InstallStatus += new global::SMNativeUtils.InstallPlugin.InstallStatusHandler(InstallStatus);
			// The install runs off the UI thread so the page stays responsive; DidEnterPage
			// returns at once, and results arrive through InstallStatus and InstallThread.
			System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(InstallThread));
			thread.Start(installPlugin);
		}

		private void InstallThread(object theObject) {
			InstallPlugin plugin = (InstallPlugin)theObject;

			string alternate = null;
			// Whatever DoInstall writes to alternate becomes the message shown by
			// InstallFailedView.
			if (plugin.DoInstall(out alternate)) {
				InstallSucceeded();
			}
			else {
				InstallFailed(alternate);
			}
		}

		private void InstallStatus(int percentComplete) {
			// The plugin reports whole percents; Update takes a fraction.
			Update(percentComplete / 100.0);
		}

		private void InstallFailed(string failureMessage) {
			// This must be set before the autopilot step, so the wizard moves to the failure page
			// rather than SearchingView.
			nextPage = new InstallFailedView(failureMessage);
			OnAutopilotForward();
		}

		private void InstallSucceeded() {
			// Marks the page as done so SkipPage passes over it if navigation comes back here.
			alreadyInstalled = true;
			OnAutopilotForward();
		}
		#endregion
		
		public override bool SkipPage() {
			if (alreadyInstalled) return true;
			return false;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallingSupportFilesView));
			this.installingLabel = new System.Windows.Forms.Label();
			this.installingProgressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// installingLabel
			// 
			resources.ApplyResources(this.installingLabel, "installingLabel");
			this.installingLabel.Name = "installingLabel";
			// 
			// installingProgressBar
			// 
			resources.ApplyResources(this.installingProgressBar, "installingProgressBar");
			this.installingProgressBar.Name = "installingProgressBar";
			this.installingProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// InstallingSupportFilesView
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.installingLabel);
			this.Controls.Add(this.installingProgressBar);
			this.Name = "InstallingSupportFilesView";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
