/*
 * Hosts the wizard: a fixed-size form whose group box shows one page at a time, with Back and
 * Continue buttons wired to a MainWindowController. Its public methods may be called from worker
 * threads, so each checks InvokeRequired and runs its body on the form's thread through Invoke,
 * which blocks the caller until done. Update changes only the parts it is given: a null text or a
 * -1 flag leaves that part as it is.
 */
using System.Windows.Forms;

namespace FormsAssistant {
	public class MainWindow : Form {
		delegate void SetPageCallback(Page page);
		delegate void ShowModalDialogCallback(Form modalDialog);

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button ContinueButton;
		private System.Windows.Forms.Button BackButton;
		private System.Windows.Forms.GroupBox PageView;
		private System.Windows.Forms.PictureBox pictureBox1;

		public MainWindow() {
			InitializeComponent();
			// Must follow InitializeComponent, since it attaches handlers to buttons that method
			// creates.
			RegisterController();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
			this.ContinueButton = new System.Windows.Forms.Button();
			this.BackButton = new System.Windows.Forms.Button();
			this.PageView = new System.Windows.Forms.GroupBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// ContinueButton
			// 
			resources.ApplyResources(this.ContinueButton, "ContinueButton");
			this.ContinueButton.Name = "ContinueButton";
			this.ContinueButton.UseVisualStyleBackColor = true;
			// 
			// BackButton
			// 
			resources.ApplyResources(this.BackButton, "BackButton");
			this.BackButton.Name = "BackButton";
			this.BackButton.UseVisualStyleBackColor = true;
			// 
			// PageView
			// 
			this.PageView.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.PageView, "PageView");
			this.PageView.Name = "PageView";
			this.PageView.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.Image = global::FormsAssistant.Properties.Resources.xibalba_3;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// MainWindow
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.PageView);
			this.Controls.Add(this.BackButton);
			this.Controls.Add(this.ContinueButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainWindow";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}

		void RegisterController() {
			MainWindowController controller = new MainWindowController(this);
			ContinueButton.Click += controller.GoForward;
			BackButton.Click += controller.GoBackward;
			PageView.TabStop = false;
		}

		public void ShowMainControl(Page page) {
			//	Maybe this page exits on another thread
			//
			if (PageView.InvokeRequired) {
				SetPageCallback pageDel = new SetPageCallback(SetPage);
				// Invoke blocks until SetPage has run, so the new page is in place when
				// ShowMainControl returns.
				Invoke(pageDel, new object[] { page });
				return;
			}
			SetPage(page);
		}

		private void SetPage(Page page) {
			// Clearing first keeps exactly one page in the group box, and the box's caption then
			// shows the new page's title.
			PageView.Controls.Clear();
			PageView.Controls.Add(page);
			PageView.Text = page.Title();
		}

		/// <summary>
		/// The flags are ints so that a third value, -1, can mean leave the button's Enabled state
		/// unchanged.
		/// </summary>
		public delegate void UpdateDelegate(string pageTitle, int canGoBack, string backTitle, int canGoForward, string forwardTitle);

		/* Called on the Main or Autopilot threads */
		public void Update(string pageTitle, string backTitle, string forwardTitle) {
			// Passes -1 for both flags so only the given texts change; Update("Pairing", null,
			// null) changes only the caption.
			_Update(pageTitle, -1, backTitle, -1, forwardTitle);
		}
		
		/* Called on the Main or Autopilot threads */
		public void Update(string pageTitle, bool canGoBack, string backTitle, bool canGoForward, string forwardTitle) {
			_Update(pageTitle, canGoBack ? 1 : 0, backTitle, canGoForward ? 1 : 0, forwardTitle);
		}

		private void _Update(string pageTitle, int canGoBack, string backTitle, int canGoForward, string forwardTitle) {
			if (InvokeRequired) {
				UpdateDelegate del = new UpdateDelegate(UpdateMain);
				Invoke(del, new object[] { pageTitle, canGoBack, backTitle, canGoForward, forwardTitle });
				return;
			}
			UpdateMain(pageTitle, canGoBack, backTitle, canGoForward, forwardTitle);
		}

		private void UpdateMain(string pageTitle, int canGoBack, string backTitle, int canGoForward, string forwardTitle) {
			// 1 enables, 0 disables and -1 skips; a null text likewise leaves the current text in
			// place.
			if (canGoForward != -1) {
				ContinueButton.Enabled = (canGoForward == 1);
			}
			if (forwardTitle != null) {
				ContinueButton.Text = forwardTitle;
			}
			if (canGoBack != -1) {
				BackButton.Enabled = (canGoBack == 1);
			}
			if (backTitle != null) {
				BackButton.Text = backTitle;
			}
			if (pageTitle != null) {
				PageView.Text = pageTitle;
			}
		}

		/* Called on the Main or Autopilot threads */
		public void ShowModalDialog(Form modalDialog) {
			// Marshals to this window's thread, since a new dialog has no handle to marshal with.
			// Invoke and ShowDialog both block, so the caller waits until the dialog closes.
			if (InvokeRequired) {
				Invoke(new ShowModalDialogCallback(ShowModalDialogMain), new object[] { modalDialog });
				return;
			}
			ShowModalDialogMain(modalDialog);
		}
		private void ShowModalDialogMain(Form modalDialog) {
			modalDialog.ShowDialog(this);
		}
	}
}
