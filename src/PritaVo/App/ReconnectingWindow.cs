/*
 * A window with one Cancel button that the user can't close directly: ControlBox is off and any
 * other close is cancelled. Clicking Cancel only raises CancelButtonClickedEvent, and the handler
 * then shuts the window with this class's Close.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PritaVo.App
{
    /// <summary>
    /// Shown while the server waits for the Mac to come back; Cancel gives up the copy.
    /// </summary>
    public class ReconnectingWindow : Form
    {
        private IContainer components;
        private PictureBox pictureBox;
        private Button cancelButton;
        private Label label;

        public ReconnectingWindow()
        {
            this.InitializeComponent();
        }

        public event CancelButtonClickedHandler CancelButtonClickedEvent;

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Raises the event only; the window stays open until a handler calls Close.
            CancelButtonClickedEvent?.Invoke(this);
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
            var resources = new ComponentResourceManager(typeof(ReconnectingWindow));
            pictureBox = new PictureBox();
            cancelButton = new Button();
            label = new Label();
            ((ISupportInitialize)pictureBox).BeginInit();
            this.SuspendLayout();
            pictureBox.Image = Properties.Resources.xibalba_3;
            resources.ApplyResources(pictureBox, "pictureBox");
            pictureBox.Name = "pictureBox";
            pictureBox.TabStop = false;
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += cancelButton_Click;
            resources.ApplyResources(label, "label");
            label.Name = "label";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(label);
            this.Controls.Add(cancelButton);
            this.Controls.Add(pictureBox);
            this.Name = "ReconnectingWindow";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)pictureBox).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The window is passed in so the handler can call this class's Close on it.
        /// </summary>
        public delegate void CancelButtonClickedHandler(ReconnectingWindow sender);
    }
}
