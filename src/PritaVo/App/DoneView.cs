/*
 * Shows the final wizard page, with one message label and a forward button titled as Quit; going
 * back is disabled. SetResult picks the message from the outcome flags and the result dictionary.
 * SetMessage runs the label update on the label's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localizable = PritaVo.App.Resources.Localizable;


    namespace PritaVo.App
    {
        public class DoneView : Page
        {
            private IContainer components;
            private Label messageLabel;

            public DoneView()
            {
                InitializeComponent();
            }

            /// <summary>
            /// Sets the message right after the designer controls exist, because the parameterless
            /// constructor runs first.
            /// </summary>
            public DoneView(string message)
                : this()
            {
                SetMessage(message);
            }

            public void SetResult(
              bool fatal,
              bool cancelled,
              bool finished,
              Dictionary<string, object> dictionary)
            {
                // Cases are checked in order: fatal, then cancelled, then a finished result with
                // an "error" entry. For example, fatal and cancelled both true show the generic
                // problem text. When none applies, info stays null and the label keeps its text.
                string info = null;
                if (fatal)
                    info = Localizable.GENERIC_PROBLEM;
                else if (cancelled)
                {
                    info = Localizable.USER_CANCELLED;
                }
                else if (finished && dictionary.ContainsKey("error"))
                {
                    try
                    {
                        // If the entry is not a string, the cast throws and the generic text is
                        // used instead. A null entry casts to null, so the label is left
                        // unchanged.
                        info = (string)dictionary["error"];
                    }
                    catch (Exception)
                    {
                        info = Localizable.GENERIC_PROBLEM;
                    }
                }

                if (info == null)
                    return;
                this.SetMessage(info);
            }

            private void SetMessage(string message)
            {
                // Invoke runs SetMessageMain on the label's thread and waits until it finishes.
                if (this.messageLabel.InvokeRequired)
                    this.messageLabel.Invoke(new SetMessageDelegate(this.SetMessageMain), message);
                else
                    this.SetMessageMain(message);
            }

            private void SetMessageMain(string message)
            {
                this.messageLabel.Text = message;
            }

            public override string Title()
            {
                return Localizable.FINISHED;
            }

            public override bool CanGoBack()
            {
                return false;
            }

            public override string GoForwardText()
            {
                return Localizable.QUIT_TITLE;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && this.components != null)
                    this.components.Dispose();
                base.Dispose(disposing);
            }

            private void InitializeComponent()
            {
                var resources = new ComponentResourceManager(typeof(DoneView));
                this.messageLabel = new Label();
                this.SuspendLayout();
                resources.ApplyResources(this.messageLabel, "messageLabel");
                this.messageLabel.Name = "messageLabel";
                resources.ApplyResources(this, "$this");
                this.AutoScaleMode = AutoScaleMode.Font;
                this.BackColor = Color.Transparent;
                this.Controls.Add(this.messageLabel);
                this.Name = "DoneView";
                this.ResumeLayout(false);
            }

            private delegate void SetMessageDelegate(string message);
        }
    }
