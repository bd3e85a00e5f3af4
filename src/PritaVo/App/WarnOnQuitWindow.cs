/*
 * A window offering Quit or Resume that the user can't close directly: ControlBox is off and any
 * other close is cancelled. Each button only raises its event. The handler shuts the window with
 * this class's Close, which the tests also call from the window's thread to dismiss the dialog.
 * The two events are independent.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PritaVo.App
{
    /// <summary>
    /// Asks whether to quit while the copy is under way.
    /// </summary>
    public class WarnOnQuitWindow : Form
    {
        private IContainer components;
        private PictureBox pictureBox;
        private Button quitButton;
        private Button resumeButton;
        private Label label;

        public WarnOnQuitWindow()
        {
            this.InitializeComponent();
        }

        public event QuitButtonClickedHandler QuitButtonClickedEvent;

        private void quitButton_Click(object sender, EventArgs e)
        {
            // Raises the event only; the window stays open until a handler calls Close.
            QuitButtonClickedEvent?.Invoke(this);
        }

        public event ResumeButtonClickedHandler ResumeButtonClickedEvent;

        private void resumeButton_Click(object sender, EventArgs e)
        {
            // Raises the event only; the window stays open until a handler calls Close.
            ResumeButtonClickedEvent?.Invoke(this);
        }

        /// <summary>
        /// The close box and Alt+F4 are cancelled. Only this Close, which sets the flag, lets the
        /// window shut.
        /// </summary>
        private bool allowClose;

        /// <summary>
        /// This hides Form.Close rather than overriding it, so a Close called through a Form-typed
        /// reference doesn't set the flag and gets cancelled.
        /// </summary>
        public new void Close()
        {
            allowClose = true;
            base.Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancelled whatever the close reason, and before the base call, so FormClosing
            // handlers already see Cancel as true.
            if (!allowClose)
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(WarnOnQuitWindow));
            pictureBox = new PictureBox();
            quitButton = new Button();
            resumeButton = new Button();
            label = new Label();
            ((ISupportInitialize)pictureBox).BeginInit();
            this.SuspendLayout();
            pictureBox.Image = Properties.Resources.xibalba_3;
            resources.ApplyResources(pictureBox, "pictureBox");
            pictureBox.Name = "pictureBox";
            pictureBox.TabStop = false;
            resources.ApplyResources(quitButton, "quitButton");
            quitButton.Name = "quitButton";
            quitButton.UseVisualStyleBackColor = true;
            quitButton.Click += quitButton_Click;
            resources.ApplyResources(resumeButton, "resumeButton");
            resumeButton.Name = "resumeButton";
            resumeButton.UseVisualStyleBackColor = true;
            resumeButton.Click += resumeButton_Click;
            resources.ApplyResources(label, "label");
            label.Name = "label";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(label);
            this.Controls.Add(quitButton);
            this.Controls.Add(resumeButton);
            this.Controls.Add(pictureBox);
            this.Name = "WarnOnQuitWindow";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)pictureBox).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Both handlers get the window so they can call this class's Close on it.
        /// </summary>
        public delegate void QuitButtonClickedHandler(WarnOnQuitWindow sender);
        public delegate void ResumeButtonClickedHandler(WarnOnQuitWindow sender);
    }
}
