/*
 * Hosts the wizard: a group box for the current page, back, forward and optional auxiliary
 * buttons, and a status label. Button clicks go to the MainWindowController that the constructor
 * creates with this window. ShowMainControl puts a page in the group box and takes the title and
 * button texts and states from it. Profiler messages set the status text. Page changes, status
 * updates and modal dialogs run on the window's thread when they are called from another thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PritaVo.App.Properties;
using PritaVo.App.Resources;
using PritaVo.Services.Messaging;
using PritaVo.Services.Messaging.Messages;

namespace PritaVo.App
{
    public class MainWindow : Form
    {
        private readonly MainWindowController _controller;

        private IContainer components;
        private GroupBox PageView;
        private PictureBox pictureBox1;
        private FlowLayoutPanel buttonFlowLayout;
        private Button forwardButton;
        private Button backButton;
        private Label statusLabel;
        private Button auxiliaryButton;

        public MainWindow()
        {
            InitializeComponent();
            _controller = new MainWindowController(this);

            MinimumSize = Size; // Set minimum size so user can't resize smaller than built size
            PageView.TabStop = false; // Added to prevent accessability from reading out group box title after every page title
        }

        public void ShowMainControl(Page page)
        {
            if (PageView.InvokeRequired)
                Invoke(new SetPageCallback(SetPage), page);
            else
                SetPage(page);
        }

        /// <summary>
        /// Layout is suspended so that swapping the page and updating the buttons lay out once.
        /// Clearing the controls takes the old page out without disposing it.
        /// </summary>
        private void SetPage(Page page)
        {
            this.SuspendLayout();
            PageView.Controls.Clear();
            PageView.Controls.Add(page);
            PageView.Text = page.Title();
            UpdateNavButtons(page);
            this.ResumeLayout();
        }

        private void UpdateNavButtons(Page page)
        {
            backButton.Text = page.GoBackText();
            backButton.Enabled = page.CanGoBack();
            forwardButton.Text = page.GoForwardText();
            forwardButton.Enabled = page.CanGoForward();

            // A null description hides the auxiliary button. Otherwise the description is stored
            // in Tag, which auxiliaryButton_Click reads to run its ClickAction.
            var auxiliaryButtonInfo = page.GetAuxiliaryButton(_controller);
            if (auxiliaryButtonInfo == null)
            {
                if (auxiliaryButton.Visible)
                    auxiliaryButton.Visible = false;
            }
            else
            {
                auxiliaryButton.Visible = true;
                auxiliaryButton.Text = auxiliaryButtonInfo.Title;
                auxiliaryButton.Tag = auxiliaryButtonInfo;
                auxiliaryButton.Focus();
            }
        }

        internal void OnProfilerStatusChanged(object sender, ProfilerStatusChangedMessage message)
        {
            // A positive TotalItems adds a count, for example 3 of 10 items. Zero or fewer items
            // uses the text without a count.
            var status = message.TotalItems > 0
                ? string.Format(Localizable.GATHERING_X_WITH_COUNT, message.ComponentName, message.CompletedItems, message.TotalItems)
                : string.Format(Localizable.GATHERING_X, message.ComponentName);

            UpdateStatusText(status);
        }

        internal void OnProfilingComplete(object sender, ProfilingCompleteMessage message)
        {
            UpdateStatusText(string.Empty);
        }

        private void UpdateStatusText(string statusText)
        {
            // Updates that arrive before the label's handle exists are dropped, not queued.
            if (!statusLabel.IsHandleCreated)
            {
                return;
            }

            // Invoke also runs directly on the UI thread, and it blocks the caller until the text
            // is set.
            this.Invoke(new MethodInvoker(() =>
            {
                statusLabel.Text = statusText;
            }));
        }

        public void ShowModalDialog(Form modalDialog)
        {
            // This window's thread is checked, since a new dialog has no handle to marshal with.
            // ShowDialog blocks until the dialog closes.
            if (InvokeRequired)
                Invoke(new ShowModalDialogCallback(ShowModalDialogMain), modalDialog);
            else
                ShowModalDialogMain(modalDialog);
        }

        private void ShowModalDialogMain(Form modalDialog)
        {
            // Passing this window as owner makes it the dialog's parent window while the dialog is
            // open.
            modalDialog.ShowDialog(this);
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            _controller.GoBackward(sender, e);
        }

        private void forwardButton_Click(object sender, EventArgs e)
        {
            _controller.GoForward(sender, e);
        }

        /// <summary>
        /// Tag holds the description from the last UpdateNavButtons call, so the current page's
        /// action runs. A Tag of any other type does nothing.
        /// </summary>
        private void auxiliaryButton_Click(object sender, EventArgs e)
        {
            if (((Button)sender).Tag is Page.AuxiliaryButton auxiliaryButtonInfo)
                auxiliaryButtonInfo.ClickAction();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MainWindow));
            statusLabel = new Label();
            buttonFlowLayout = new FlowLayoutPanel();
            auxiliaryButton = new Button();
            forwardButton = new Button();
            backButton = new Button();
            PageView = new GroupBox();
            pictureBox1 = new PictureBox();
            var tableLayoutPanel = new TableLayoutPanel();
            tableLayoutPanel.SuspendLayout();
            buttonFlowLayout.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(tableLayoutPanel, "tableLayoutPanel");
            tableLayoutPanel.Controls.Add(statusLabel, 0, 0);
            tableLayoutPanel.Controls.Add(buttonFlowLayout, 1, 0);
            tableLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            tableLayoutPanel.Name = "tableLayoutPanel";
            resources.ApplyResources(statusLabel, "statusLabel");
            statusLabel.AutoEllipsis = true;
            statusLabel.BackColor = SystemColors.Control;
            statusLabel.Name = "statusLabel";
            resources.ApplyResources(buttonFlowLayout, "buttonFlowLayout");
            buttonFlowLayout.Controls.Add(auxiliaryButton);
            buttonFlowLayout.Controls.Add(forwardButton);
            buttonFlowLayout.Controls.Add(backButton);
            buttonFlowLayout.Name = "buttonFlowLayout";
            resources.ApplyResources(auxiliaryButton, "auxiliaryButton");
            auxiliaryButton.Name = "auxiliaryButton";
            auxiliaryButton.UseVisualStyleBackColor = true;
            auxiliaryButton.Click += auxiliaryButton_Click;
            resources.ApplyResources(forwardButton, "forwardButton");
            forwardButton.Name = "forwardButton";
            forwardButton.UseVisualStyleBackColor = true;
            forwardButton.Click += forwardButton_Click;
            resources.ApplyResources(backButton, "backButton");
            backButton.Name = "backButton";
            backButton.UseVisualStyleBackColor = true;
            backButton.Click += backButton_Click;
            PageView.BackColor = Color.Transparent;
            resources.ApplyResources(PageView, "PageView");
            PageView.Name = "PageView";
            PageView.TabStop = false;
            pictureBox1.BackColor = Color.Transparent;
            pictureBox1.Image = Properties.Resources.xibalba_3;
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(tableLayoutPanel);
            this.Controls.Add(pictureBox1);
            this.Controls.Add(PageView);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainWindow";
            this.SizeGripStyle = SizeGripStyle.Hide;
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            buttonFlowLayout.ResumeLayout(false);
            buttonFlowLayout.PerformLayout();
            ((ISupportInitialize)pictureBox1).EndInit();
            this.ResumeLayout(false);
        }

        private delegate void SetPageCallback(Page page);

        private delegate void ShowModalDialogCallback(Form modalDialog);
    }
}
