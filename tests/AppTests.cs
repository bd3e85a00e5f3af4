/*
 * End-to-end tests drive AppWindow through the wizard by clicking named buttons and waiting for
 * page types. MacPeer.Program runs in the same process over loopback as the other side of the
 * copy. Other tests run single views, the profiler or a child test process directly. The class
 * acts as its own silent IAlertService, and each test fills the test home folder first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PritaVo.App;
using PritaVo.App.Resources;
using PritaVo.Core;
using PritaVo.Services;
using PritaVo.Services.Messaging;
using Xunit;

namespace PritaVo.Tests;

public class AppTests : IAlertService
{
    /// <summary>
    /// Does nothing, so profiler alerts never hold up a test.
    /// </summary>
    void IAlertService.ShowInformation(string text, string caption)
    {
    }

    [Fact]
    public void TheWizardCopiesTheUsersFoldersToTheMacFromWelcomeToDone()
    {
        // Each argument reads as relative path, then "=", then the file contents.
        TestHome.Fill("Documents/letter.txt=Dear Mac", "Pictures/cat.png=meow", "Desktop/todo/list.txt=copy");
        var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Set only while the window is built and cleared straight after; this test expects the
        // AC-power warning page, while the next test, without the variable, goes from WelcomeView
        // straight to AnalyticsOptInView.
        Environment.SetEnvironmentVariable("PRITAVO_ON_BATTERY", "1");
        using (var app = new AppWindow())
        {
            Environment.SetEnvironmentVariable("PRITAVO_ON_BATTERY", null);
            app.WaitFor<WelcomeView>();
            app.Click("forwardButton");
            Assert.Equal(Localizable.WARN_AC_POWER + "\n\n", AppWindow.Text(app.WaitFor<BeforeYouBeginView>(), "content"));
            app.Click("forwardButton");
            app.WaitFor<AnalyticsOptInView>();
            app.Click("forwardButton");
            app.WaitFor<SearchingView>();

            // The peer starts only after the SearchingView appears, and it writes what it receives
            // under output.
            var peer = Task.Run(() => MacPeer.Program.Main(new[] { "127.0.0.1", ConfigurationManager.AppSettings["AutoLoaderPort"], output }));
            var pairing = app.WaitFor<PairingView>();
            // Four digits, each after a space, such as " 4 0 7 1".
            Assert.Matches("^( [0-9]){4}$", app.Run(() => AppWindow.Text(pairing, "passcodeLabel")));
            app.Click("forwardButton");

            var done = app.WaitFor<DoneView>();
            Assert.Equal("PritaVo has copied your information to your Mac.", app.Run(() => AppWindow.Text(done, "messageLabel")));
            Assert.True(peer.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(0, peer.Result);
        }
        foreach (var relative in new[] { "Documents/letter.txt", "Pictures/cat.png", "Desktop/todo/list.txt" })
            Assert.Equal(File.ReadAllText(Path.Combine(TestHome.Path, relative)), File.ReadAllText(Path.Combine(output, relative)));
        Directory.Delete(output, true);
    }

    [Theory]
    [InlineData("PritaVo has copied your information to your Mac.")]
    [InlineData("There was a problem copying your information to your Mac.", "--stay-away")]
    public void TheWindowCanBeUsedAgainAfterTheReconnectingDialogGoesByItself(string result, params string[] stayAway)
    {
        TestHome.Fill("Music/one.mp3=la", "Music/two.mp3=la la");
        var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        using (var app = new AppWindow())
        {
            app.WaitFor<WelcomeView>();
            app.Click("forwardButton");
            app.WaitFor<AnalyticsOptInView>();
            app.Click("forwardButton");
            app.WaitFor<SearchingView>();
            var peer = Task.Run(() => MacPeer.Program.Main(new[] { "127.0.0.1", ConfigurationManager.AppSettings["AutoLoaderPort"], output, "--drop-after", "1" }.Concat(stayAway).ToArray()));
            app.WaitFor<PairingView>();
            app.Click("forwardButton");

            var done = app.WaitFor<DoneView>();
            Assert.Equal(result, app.Run(() => AppWindow.Text(done, "messageLabel")));
            // The window must be usable again after the reconnecting dialog has gone away.
            Assert.True(app.Enabled);
            Assert.Equal(0, peer.Result);
        }
        Directory.Delete(output, true);
    }

    [Fact]
    public void QuitInTheVersionDialogTakesTheWindowThroughItsClosing()
    {
        TestHome.Fill();
        using var app = new AppWindow();
        app.WaitFor<WelcomeView>();
        app.Click("forwardButton");
        app.WaitFor<AnalyticsOptInView>();
        app.Click("forwardButton");
        app.WaitFor<SearchingView>();
        // The peer returns 2 when it is turned away for its protocol version.
        Assert.Equal(2, MacPeer.Program.Main(new[] { "127.0.0.1", ConfigurationManager.AppSettings["AutoLoaderPort"], Path.GetTempPath(), "--protocol", "0" }));

        app.ClickInDialog<VersionMismatchWindow>("quitButton");
        // Quit must take the window through its closing within ten seconds.
        Assert.True(app.Ends(TimeSpan.FromSeconds(10)));
    }

    [Theory]
    [InlineData("auxiliaryButton", true)]
    [InlineData("forwardButton", false)]
    public void ACrashReachesTheCollectionServiceBeforeTheProcessEndsOnlyAfterAutomaticallySend(string button, bool reported)
    {
        TestHome.Fill("Documents/a.txt=a");
        var log = Path.GetTempFileName();
        // The test executable is run under mono with the button name as its argument, and the
        // analytics log path is passed in the environment.
        var run = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PritaVo.Tests.exe")}\" {button}") { UseShellExecute = false };
        run.EnvironmentVariables["PRITAVO_ANALYTICS_LOG"] = log;
        using (var process = Process.Start(run))
            Assert.True(process.WaitForExit(60000));
        // The fatal crash line must be in the log for auxiliaryButton and absent for
        // forwardButton.
        Assert.Equal(reported, File.ReadAllLines(log).Contains("exception type=System.InvalidOperationException fatal=True message=a crash"));
        File.Delete(log);
    }

    [Fact]
    public void ADialogAskedForFromAnotherThreadShowsOnTheWindowsThread()
    {
        TestHome.Fill();
        using var app = new AppWindow();
        var dialog = new WarnOnQuitWindow();
        var showing = Task.Run(() => app.ShowModalDialog(dialog));
        // Polls up to 100 times, 100 ms apart, on the window's thread, until the dialog shows.
        for (var waited = 0; waited < 100 && !app.Run(() => dialog.Visible); waited++)
            Thread.Sleep(100);
        // False here means the dialog's handle belongs to the window's thread, not the task that
        // asked for it.
        Assert.False(app.Run(() => dialog.InvokeRequired));
        app.Run(() =>
        {
            // Must be this class's Close, because any other close is cancelled and the modal call
            // would never return.
            dialog.Close();
            return 0;
        });
        Assert.True(showing.Wait(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void AProfilerThatCannotRunShowsTheFailurePage()
    {
        TestHome.Fill();
        // With the home folder gone, profiling throws at start-up and the window goes straight to
        // the DoneView with the fatal message.
        Directory.Delete(TestHome.Path);
        try
        {
            using var app = new AppWindow();
            var done = app.WaitFor<DoneView>();
            Assert.Equal(Localizable.GENERIC_FATAL_ERROR, app.Run(() => AppWindow.Text(done, "messageLabel")));
        }
        finally
        {
            // Recreated even if the asserts fail, so later tests still have a home folder.
            Directory.CreateDirectory(TestHome.Path);
        }
    }

    [Fact]
    public void BeforeYouBeginListsTheWarningsThatApplyInOrder()
    {
        // No warnings gives an empty string; all four come out in this fixed order, each followed
        // by a blank line.
        Assert.Equal("", AppWindow.Text(new BeforeYouBeginView(false, false, false, false), "content"));
        Assert.Equal(Localizable.WARN_FIREWALL + "\n\n" + Localizable.WARN_AUTO_UPDATES + "\n\n" + Localizable.WARN_AC_POWER + "\n\n" + Localizable.WARN_BONJOUR,
            AppWindow.Text(new BeforeYouBeginView(true, true, true, true), "content"));
    }

    [Fact]
    public void MigratingViewNamesTheComponentAndTellsTheTimeLeft()
    {
        TestHome.Fill("Music/song.mp3=la");
        // Profiling first lets the view turn component id 3 into "Music".
        SystemProfiler.Initialize(this, new MessageHub());
        var view = new MigratingView();
        string Show(long minutes)
        {
            view.StatusUpdate(new Dictionary<string, object>
            {
                { "percentComplete", 42.7 }, { "statusKey", "COPYING_X" }, { "arguments", new object[] { 3L } }, { "minutesRemaining", minutes },
            });
            return AppWindow.Text(view, "TimeRemainingLabel");
        }

        // 125 minutes reads as 2 hours and 5 minutes; 61 uses the singular for both units; 1 and 0
        // both read as "about a minute".
        Assert.Equal("About 2 hours and 5 minutes remaining", Show(125));
        Assert.Equal("Copying Music…", AppWindow.Text(view, "StatusMessageLabel"));
        Assert.Equal("About 1 hour and 1 minute remaining", Show(61));
        Assert.Equal("About 7 minutes remaining", Show(7));
        Assert.Equal("About a minute remaining", Show(1));
        Assert.Equal("About a minute remaining", Show(0));
    }

    [Fact]
    public void DoneViewReportsFatalBeforeCancelledBeforeTheCopysError()
    {
        string Result(bool fatal, bool cancelled, object error)
        {
            var view = new DoneView();
            view.SetResult(fatal, cancelled, true, error == null ? new Dictionary<string, object>() : new Dictionary<string, object> { { "error", error } });
            return AppWindow.Text(view, "messageLabel");
        }

        // Fatal wins over cancelled, and cancelled wins over the error; a string error is shown as
        // it is, a non-string error such as 42 falls back to the generic problem text, and no
        // error means success.
        Assert.Equal(Localizable.GENERIC_PROBLEM, Result(true, true, "unread.txt"));
        Assert.Equal(Localizable.USER_CANCELLED, Result(false, true, "unread.txt"));
        Assert.Equal("unread.txt", Result(false, false, "unread.txt"));
        Assert.Equal(Localizable.GENERIC_PROBLEM, Result(false, false, 42));
        Assert.Equal("PritaVo has copied your information to your Mac.", Result(false, false, null));
    }

    [Fact]
    public void QuitAppsViewFindsARunningMailProgramByItsProcessName()
    {
        // Assumes that no process with one of the mail names is running when the test starts.
        Assert.False(QuitAppsView.HasConflictedApplicationsOpen());
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        // A copy of /bin/sleep named WinMail gives a process with that name; chmod 755 makes it
        // executable, and the argument 30 keeps it alive for 30 seconds.
        File.Copy("/bin/sleep", Path.Combine(folder, "WinMail"));
        TestHome.Chmod("755", Path.Combine(folder, "WinMail"));
        using (var mail = Process.Start(Path.Combine(folder, "WinMail"), "30"))
        {
            try
            {
                Assert.True(QuitAppsView.HasConflictedApplicationsOpen());
            }
            finally
            {
                // Killed in finally so a failed assert doesn't leave it running; after WaitForExit
                // the check must be false again.
                mail.Kill();
                mail.WaitForExit();
            }
        }
        Assert.False(QuitAppsView.HasConflictedApplicationsOpen());
        Directory.Delete(folder, true);
    }
}
