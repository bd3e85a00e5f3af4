/*
 * A wizard page that lists which of three mail programs are running, found by process name, and
 * waits until none is. The constructor fills the label at once. DidEnterPage starts a one-second
 * timer whose tick checks again. When the list comes back empty, the tick stops the timer, sets
 * the event shared with the caller and moves forward. HasConflictedApplicationsOpen makes the same
 * check without a page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Localizable = PritaVo.App.Resources.Localizable;

namespace PritaVo.App;

/// <summary>
/// Shown first while a mail program whose data the copy reads is running. Continue stays disabled;
/// once none runs the page sets the event, so the held profiler thread starts, and moves on by itself.
/// </summary>
public class QuitAppsView : Page
{
    // Process name and the name the user knows the program by.
    private static readonly string[,] ConflictingApplications =
    {
        { "OUTLOOK", "Outlook" }, { "msimn", "Outlook Express" }, { "WinMail", "Windows Mail" },
    };

    /// <summary>
    /// Owned by the caller; this page only ever sets it and never resets it.
    /// </summary>
    private readonly ManualResetEvent _noConflictingAppsEvent;

    private IContainer components;
    private Label messageLabel;
    private System.Windows.Forms.Timer watchTimer;

    public QuitAppsView(Page nextPage, ManualResetEvent noConflictingAppsEvent)
    {
        InitializeComponent();
        this.nextPage = nextPage;
        _noConflictingAppsEvent = noConflictingAppsEvent;
        ShowRunningApplications();
    }

    public static bool HasConflictedApplicationsOpen()
    {
        return RunningConflictingApplications().Any();
    }

    private static string[] RunningConflictingApplications()
    {
        // Returns display names in table order, each at most once however many processes share the
        // name; it returns an empty array when none are running.
        return Enumerable.Range(0, ConflictingApplications.GetLength(0))
            .Where(i => Process.GetProcessesByName(ConflictingApplications[i, 0]).Length > 0)
            .Select(i => ConflictingApplications[i, 1]).ToArray();
    }

    private string[] ShowRunningApplications()
    {
        var running = RunningConflictingApplications();
        // The message, a blank line, then one program name per line.
        messageLabel.Text = Localizable.NEED_TO_CLOSE_APPS_FIRST + "\n\n" + string.Join("\n", running);
        return running;
    }

    public override string Title()
    {
        return Localizable.QUIT_OTHER_APPS;
    }

    public override bool CanGoBack()
    {
        return false;
    }

    public override bool CanGoForward()
    {
        return false;
    }

    public override void DidEnterPage(bool forward)
    {
        // Checks start only once the page is entered; a forms Timer ticks on the window's thread,
        // so the label can be set directly.
        watchTimer.Start();
    }

    private void watchTimer_Tick(object sender, EventArgs e)
    {
        // Every tick refreshes the label, so when one of two programs quits the list shrinks
        // before the page moves on.
        if (ShowRunningApplications().Length == 0)
        {
            // Stopped before anything else, so a later tick can't set the event or move forward a
            // second time.
            watchTimer.Stop();
            _noConflictingAppsEvent.Set();
            OnAutopilotForward();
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

    /// <summary>
    /// The timer is created inside components, so Dispose stops and frees it along with the
    /// container.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        var resources = new ComponentResourceManager(typeof(QuitAppsView));
        messageLabel = new Label();
        watchTimer = new System.Windows.Forms.Timer(components);
        SuspendLayout();
        resources.ApplyResources(messageLabel, "messageLabel");
        messageLabel.Name = "messageLabel";
        watchTimer.Interval = 1000;
        watchTimer.Tick += watchTimer_Tick;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.Transparent;
        Controls.Add(messageLabel);
        Name = "QuitAppsView";
        ResumeLayout(false);
    }
}
