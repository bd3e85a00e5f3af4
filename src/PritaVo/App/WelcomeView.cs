/*
 * A wizard page showing one resource-defined message, with going back turned off and forward left
 * to the base Page.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localizable = PritaVo.App.Resources.Localizable;

namespace PritaVo.App;

/// <summary>
/// The first page of the wizard, so there is nothing to go back to.
/// </summary>
public class WelcomeView : Page
{
    private IContainer components;
    private Label messageLabel;

    public WelcomeView()
    {
        InitializeComponent();
    }

    public override string Title()
    {
        return Localizable.WELCOME;
    }

    public override bool CanGoBack()
    {
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(WelcomeView));
        messageLabel = new Label();
        SuspendLayout();
        resources.ApplyResources(messageLabel, "messageLabel");
        messageLabel.Name = "messageLabel";
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.Transparent;
        Controls.Add(messageLabel);
        Name = "WelcomeView";
        ResumeLayout(false);
    }
}
