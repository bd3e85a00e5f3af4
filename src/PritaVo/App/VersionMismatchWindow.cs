/*
 * A fixed dialog of image, label and quit button, laid out from the form's resources, that the
 * user can't close: OnFormClosing cancels every close until the hiding Close sets allowClose, and
 * the quit button leaves the choice to QuitButtonClickedEvent subscribers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PritaVo.App
{
    /// <summary>
    /// Shown when the Mac speaks an older protocol than this PC; the only way on is to quit.
    /// </summary>
    public class VersionMismatchWindow : Form
    {
        private IContainer components;
        private PictureBox pictureBox;
        private Button quitButton;
        private Label label;

        public VersionMismatchWindow()
        {
            this.InitializeComponent();
        }

        public event QuitButtonClickedHandler QuitButtonClickedEvent;

        private void quitButton_Click(object sender, EventArgs e)
        {
            // Raises the event only; the window stays open until a handler calls Close.
            QuitButtonClickedEvent?.Invoke(this);
        }

        /// <summary>
        /// The close box and Alt+F4 are cancelled. Only this Close, which sets the flag, lets the
        /// window shut.
        /// </summary>
        private bool allowClose;

        /// <summary>
        /// Because this hides Form.Close rather than overriding it, a call through a Form or
        /// Control reference runs the base Close, leaves allowClose false and is cancelled; callers
        /// must hold a VersionMismatchWindow.
        /// </summary>
        public new void Close()
        {
            allowClose = true;
            base.Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancel is set before the base call, which raises FormClosing, so its subscribers
            // already see the close as cancelled.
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
            var resources = new ComponentResourceManager(typeof(VersionMismatchWindow));
            pictureBox = new PictureBox();
            quitButton = new Button();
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
            resources.ApplyResources(label, "label");
            label.Name = "label";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(label);
            this.Controls.Add(quitButton);
            this.Controls.Add(pictureBox);
            this.Name = "VersionMismatchWindow";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)pictureBox).EndInit();
            this.ResumeLayout(false);
        }

        public delegate void QuitButtonClickedHandler(VersionMismatchWindow sender);
    }
}
