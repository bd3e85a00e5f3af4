/*
 * Shows a page that lists setup warnings chosen by four flags, and it leads on to
 * AnalyticsOptInView.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Localizable = PritaVo.App.Resources.Localizable;

namespace PritaVo.App;

public class BeforeYouBeginView : Page
{
    private IContainer components;
    private Label content;

    public BeforeYouBeginView(bool warnFirewall, bool autoUpdatesOn, bool warnBattery, bool bonjourDisabled)
    {
        InitializeComponent();
        nextPage = new AnalyticsOptInView();

        // Warnings are added in a fixed order: firewall, auto updates, AC power, Bonjour. Each of
        // the first three is followed by a blank line. For example, firewall and battery set gives
        // the firewall text, a blank line, the power text and a trailing blank line. With no flags
        // set the label is empty.
        var text = "";
        if (warnFirewall)
        {
            text += Localizable.WARN_FIREWALL;
            text += "\n\n";
        }

        if (autoUpdatesOn)
        {
            text += Localizable.WARN_AUTO_UPDATES;
            text += "\n\n";
        }

        if (warnBattery)
        {
            text += Localizable.WARN_AC_POWER;
            text += "\n\n";
        }
        if (bonjourDisabled)
        {
            text += Localizable.WARN_BONJOUR;
        }

        content.Text = text;
    }

    public override string Title()
    {
        return Localizable.BEFORE_YOU_BEGIN;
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
        var resources = new ComponentResourceManager(typeof(BeforeYouBeginView));
        content = new Label();
        SuspendLayout();
        resources.ApplyResources(content, "content");
        content.Name = "content";
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(content);
        Name = "BeforeYouBeginView";
        ResumeLayout(false);
    }
}
