/*
 * A dialog with an image, a message label and an OK button, and no control box. Clicking OK only
 * raises OKButtonClickedEvent. The window closes only through this class's Close, because
 * OnFormClosing cancels every other close.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PritaVo.App.Properties;

namespace PritaVo.App
{
    public class LostPairedMacWindow : Form
    {
        private IContainer components;
        private PictureBox pictureBox;
        private Button okButton;
        private Label label;

        public LostPairedMacWindow()
        {
            this.InitializeComponent();
        }

        public event OKButtonClickedHandler OKButtonClickedEvent;

        private void okButton_Click(object sender, EventArgs e)
        {
            OKButtonClickedEvent?.Invoke(this);
        }

        /// <summary>
        /// Set only by the Close declared here. That method hides Form.Close, so a Close call
        /// through a Form reference does not set the flag and is cancelled.
        /// </summary>
        private bool allowClose;

        public new void Close()
        {
            allowClose = true;
            base.Close();
        }

        /// <summary>
        /// Cancelling here blocks any close request that did not come through this class's Close.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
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
            var resources = new ComponentResourceManager(typeof(LostPairedMacWindow));
            pictureBox = new PictureBox();
            okButton = new Button();
            label = new Label();
            ((ISupportInitialize)pictureBox).BeginInit();
            this.SuspendLayout();
            pictureBox.Image = Properties.Resources.xibalba_3;
            resources.ApplyResources(pictureBox, "pictureBox");
            pictureBox.Name = "pictureBox";
            pictureBox.TabStop = false;
            resources.ApplyResources(okButton, "okButton");
            okButton.Name = "okButton";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;
            resources.ApplyResources(label, "label");
            label.Name = "label";
            label.Tag = "";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(label);
            this.Controls.Add(okButton);
            this.Controls.Add(pictureBox);
            this.Name = "LostPairedMacWindow";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)pictureBox).EndInit();
            this.ResumeLayout(false);
        }

        public delegate void OKButtonClickedHandler(LostPairedMacWindow sender);
    }
}
