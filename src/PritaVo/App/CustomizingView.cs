/*
 * Shows a waiting page with a marquee bar while the system profile is sized, and passes transfer
 * status on to the MigratingView that follows. Entering the page subscribes to five SystemProfiler
 * and sAutoLoader events, and leaving it removes all five. Callbacks may arrive off the UI thread,
 * so label changes go through SetMessageMain on the label's thread. Back and forward are both
 * disabled, and the page moves on through OnAutopilotForward when a status dictionary contains
 * "started".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PritaVo.Core;
using PritaVo.Core.AutoLoader;
using Localizable = PritaVo.App.Resources.Localizable;

namespace PritaVo.App;

public class CustomizingView : Page
{
    /// <summary>
    /// Becomes true once SetMessageMain receives both texts non-null. After that, the labels are no
    /// longer changed.
    /// </summary>
    private bool initialized;

    private IContainer components;
    private ProgressBar progressBar1;
    private Label messageLabel;
    private Label waitingLabel;

    public CustomizingView()
    {
        nextPage = new MigratingView();
        InitializeComponent();
    }

    public override string Title()
    {
        return Localizable.CUSTOMIZE;
    }

    public override bool CanGoForward()
    {
        return false;
    }

    public override bool CanGoBack()
    {
        return false;
    }

    public override bool ShouldWarnOnQuit()
    {
        return true;
    }

    public override void WillEnterPage(bool forward)
    {
        SystemProfiler.SizingComponentEvent += SizingComponentEvent;
        sAutoLoader.AutoLoaderStatusUpdateEvent += server_StatusUpdate;
        sAutoLoader.AutoLoaderReconnectingEvent += server_ReconnectingEvent;
        sAutoLoader.AutoLoaderReconnectedEvent += server_ReconnectedEvent;
        SystemProfiler.SystemProfileInitializedEvent += SystemProfileInitialized;

        // If a component is being sized when the page opens, its name is shown. Otherwise the
        // profile is treated as ready.
        var componentDescription = SystemProfiler.CurrentlyPopulatingComponentDescription();
        if (componentDescription != null)
            SizingComponentEvent(componentDescription);
        else
            SystemProfileInitialized();
    }

    public override void WillExitPage(bool forward)
    {
        sAutoLoader.AutoLoaderStatusUpdateEvent -= server_StatusUpdate;
        sAutoLoader.AutoLoaderReconnectingEvent -= server_ReconnectingEvent;
        sAutoLoader.AutoLoaderReconnectedEvent -= server_ReconnectedEvent;
        SystemProfiler.SizingComponentEvent -= SizingComponentEvent;
        SystemProfiler.SystemProfileInitializedEvent -= SystemProfileInitialized;
    }

    /// <summary>
    /// Every status update is passed to nextPage, which the constructor sets to a MigratingView,
    /// before the "started" check runs.
    /// </summary>
    private void server_StatusUpdate(object sender, Dictionary<string, object> dictionary)
    {
        ((MigratingView)nextPage).StatusUpdate(dictionary);
        if (dictionary.ContainsKey("started")) OnAutopilotForward();
    }

    private void server_ReconnectingEvent(object sender)
    {
        OnTransferInterrupted();
    }

    private void server_ReconnectedEvent(object sender)
    {
        OnTransferResumed();
    }

    /// <summary>
    /// A null message text leaves messageLabel unchanged, so only the waiting line shows the
    /// component being sized.
    /// </summary>
    private void SizingComponentEvent(string localizedName)
    {
        var waitingText = string.Format(Localizable.SIZING_X, localizedName);

        if (waitingLabel.InvokeRequired)
            waitingLabel.Invoke(new SetMessageDelegate(SetMessageMain), null, waitingText);
        else
            SetMessageMain(null, waitingText);
    }

    private void SystemProfileInitialized()
    {
        var messageText = Localizable.READY_TO_MIGRATE;
        var waitingText = "";
        if (waitingLabel.InvokeRequired)
            waitingLabel.Invoke(new SetMessageDelegate(SetMessageMain), messageText, waitingText);
        else
            SetMessageMain(messageText, waitingText);
    }

    /// <summary>
    /// A null argument leaves that label as it is. Labels change only while initialized is false.
    /// The first call with both texts non-null, such as SystemProfileInitialized with the ready
    /// text and an empty waiting text, still applies and then sets the flag, so a later sizing
    /// event cannot overwrite the ready state.
    /// </summary>
    private void SetMessageMain(string messageText, string waitingText)
    {
        if (!initialized)
        {
            if (messageText != null)
            {
                messageLabel.Text = messageText;
            }
            if (waitingText != null)
            {
                waitingLabel.Text = waitingText;
            }
        }
        if (messageText != null && waitingText != null)
        {
            initialized = true;
        }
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
        var resources = new ComponentResourceManager(typeof(CustomizingView));
        progressBar1 = new ProgressBar();
        messageLabel = new Label();
        waitingLabel = new Label();
        SuspendLayout();
        resources.ApplyResources(progressBar1, "progressBar1");
        progressBar1.Name = "progressBar1";
        progressBar1.Style = ProgressBarStyle.Marquee;
        resources.ApplyResources(messageLabel, "messageLabel");
        messageLabel.Name = "messageLabel";
        resources.ApplyResources(waitingLabel, "waitingLabel");
        waitingLabel.Name = "waitingLabel";
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.Transparent;
        Controls.Add(waitingLabel);
        Controls.Add(progressBar1);
        Controls.Add(messageLabel);
        Name = "CustomizingView";
        ResumeLayout(false);
    }

    private delegate void SetMessageDelegate(string messageText, string waitingText);
}
