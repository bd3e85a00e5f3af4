/*
 * A window offering Update or Quit that the user can't close directly: ControlBox is off and any
 * other close is cancelled. Each button only raises its event. The handler decides what happens
 * next and shuts the window with this class's Close, which is the only way it closes. The two
 * events are independent, and nothing stops both buttons from being clicked before the window
 * closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PritaVo.App
{
    /// <summary>
    /// Shown when the Mac speaks a newer protocol than this PC: update PritaVo, or quit.
    /// </summary>
    public class UpdatePCWindow : Form
    {
        private IContainer components;
        private PictureBox pictureBox;
        private Button updateButton;
        private Button quitButton;
        private Label label;

        public UpdatePCWindow()
        {
            this.InitializeComponent();
        }

        public event UpdateButtonClickedHandler UpdateButtonClickedEvent;

        private void updateButton_Click(object sender, EventArgs e)
        {
            // Raises the event only; the window stays open until a handler calls Close.
            UpdateButtonClickedEvent?.Invoke(this);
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
            var resources = new ComponentResourceManager(typeof(UpdatePCWindow));
            pictureBox = new PictureBox();
            updateButton = new Button();
            quitButton = new Button();
            label = new Label();
            ((ISupportInitialize)pictureBox).BeginInit();
            this.SuspendLayout();
            pictureBox.Image = Properties.Resources.xibalba_3;
            resources.ApplyResources(pictureBox, "pictureBox");
            pictureBox.Name = "pictureBox";
            pictureBox.TabStop = false;
            resources.ApplyResources(updateButton, "updateButton");
            updateButton.Name = "updateButton";
            updateButton.UseVisualStyleBackColor = true;
            updateButton.Click += updateButton_Click;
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
            this.Controls.Add(updateButton);
            this.Controls.Add(quitButton);
            this.Controls.Add(pictureBox);
            this.Name = "UpdatePCWindow";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)pictureBox).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Both handlers get the window so they can call this class's Close on it.
        /// </summary>
        public delegate void UpdateButtonClickedHandler(UpdatePCWindow sender);
        public delegate void QuitButtonClickedHandler(UpdatePCWindow sender);
    }
}
