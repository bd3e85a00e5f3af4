/*
 * Shows a wizard page that asks whether to send usage data, with the privacy address shown as a
 * link inside the text. The forward button declines. The auxiliary button records the opt-in
 * through Client and then calls the controller's GoForward, so both choices lead on to
 * SearchingView. After the page has been left going forward, SkipPage returns true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using PritaVo.Core.Analytics;
using Localizable = PritaVo.App.Resources.Localizable;

namespace PritaVo.App;

public class AnalyticsOptInView : Page
{
    private bool _skipPage;

    private IContainer components;
    private LinkLabel linkLabel;

    public AnalyticsOptInView()
    {
        InitializeComponent();
        InitializeLabel();
        nextPage = new SearchingView();
    }

    private void InitializeLabel()
    {
        var privacyURL = Localizable.PRIVACY_URL;
        linkLabel.Text = string.Format(Localizable.ANALYTICS_OPT_IN, privacyURL);
        // The link area comes from finding the URL inside the formatted text, so the link covers
        // just the URL wherever the localized text places it.
        var index = linkLabel.Text.IndexOf(privacyURL, StringComparison.Ordinal);
        linkLabel.LinkArea = new LinkArea(index, privacyURL.Length);
        linkLabel.LinkClicked += (sender, args) =>
        {
            const string prefix = "https://";
            if (!privacyURL.StartsWith(prefix))
            {
                privacyURL = prefix + privacyURL;
            }
            Process.Start(privacyURL);
        };
    }

    public override string Title()
    {
        return Localizable.SEND_APP_USAGE;
    }

    public override string GoForwardText()
    {
        return Localizable.DONT_SEND;
    }

    public override AuxiliaryButton GetAuxiliaryButton(MainWindowController controller)
    {
        return new AuxiliaryButton
        {
            Title = Localizable.AUTOMATICALLY_SEND,
            ClickAction = () => OnAutomaticallySendClicked(controller)
        };
    }

    private void OnAutomaticallySendClicked(MainWindowController controller)
    {
        Client.UserOptedIn();
        controller.GoForward(this, EventArgs.Empty);
    }

    /// <summary>
    /// Only a forward exit sets the flag, and nothing clears it. Leaving backward leaves SkipPage
    /// returning false.
    /// </summary>
    public override void DidExitPage(bool forward)
    {
        if (forward)
        {
            _skipPage = true;
        }
    }

    public override bool SkipPage()
    {
        return _skipPage;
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
        var resources = new ComponentResourceManager(typeof(AnalyticsOptInView));
        linkLabel = new LinkLabel();
        SuspendLayout();
        resources.ApplyResources(linkLabel, "linkLabel");
        linkLabel.Name = "linkLabel";
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(linkLabel);
        Name = "AnalyticsOptInView";
        ResumeLayout(false);
    }
}
