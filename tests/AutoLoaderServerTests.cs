/*
 * Each test gets a fresh AutoLoaderServer, started in the constructor over a fixed home folder of
 * three files. Every server event is recorded as a short string in _events from whichever thread
 * raises it. A test runs MacPeer with options, polls EventsUntil a marker string appears and
 * compares the recorded sequence. Dispose stops the server and deletes the output folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using PritaVo.App;
using PritaVo.App.Resources;
using PritaVo.Core;
using PritaVo.Core.AutoLoader;
using PritaVo.Services;
using PritaVo.Services.Messaging;
using Xunit;

namespace PritaVo.Tests;

/// <summary>
/// The test plays the Mac through the MacPeer stand-in, over loopback.
/// </summary>
public class AutoLoaderServerTests : IAlertService, IDisposable
{
    private readonly AutoLoaderServer _server = new AutoLoaderServer();
    private readonly List<string> _events = new List<string>();
    private readonly string _output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// When false, the passcode is recorded but never accepted, so the peer stays untrusted.
    /// </summary>
    private bool _acceptPasscode = true;

    public AutoLoaderServerTests()
    {
        TestHome.Fill("Documents/a.txt=first file", "Documents/sub/b.txt=second", "Music/c.mp3=third file!");
        // Runs to completion here, so the profile exists and ProfileComplete is set before the
        // server starts.
        SystemProfiler.Initialize(this, new MessageHub());
        _server.AutoLoaderPasscodeEvent += (sender, passcode) =>
        {
            // Only the length is recorded, since the passcode itself changes from run to run.
            Record("passcode " + passcode.Length);
            if (_acceptPasscode)
                _server.UserAcceptedPasscode(passcode);
        };
        _server.AutoLoaderUnknownDeviceEvent += sender => Record("unknown device");
        _server.AutoLoaderVersionMismatchEvent += sender => Record("version mismatch");
        _server.AutoLoaderLostUnauthenticatedClientEvent += sender => Record("lost");
        _server.AutoLoaderReconnectingEvent += sender => Record("reconnecting");
        _server.AutoLoaderReconnectedEvent += sender => Record("reconnected");
        _server.AutoLoaderFatalErrorEvent += (sender, e) => Record("fatal " + e.GetType().Name);
        // A status with a key becomes, for example, "COPYING_X 1 37% Int64": the key, the first
        // argument, the whole-number percent and the type of minutesRemaining; one without a key
        // becomes its key names, such as "started" or "finished".
        _server.AutoLoaderStatusUpdateEvent += (sender, status) => Record(status.ContainsKey("statusKey")
            ? $"{status["statusKey"]} {((object[])status["arguments"])[0]} {status["percentComplete"]:F0}% {status["minutesRemaining"].GetType().Name}"
            : string.Join(" ", status.Keys));
        _server.Start();
    }

    void IAlertService.ShowInformation(string text, string caption) => Record("alert " + text);

    public void Dispose()
    {
        _server.Stop();
        if (Directory.Exists(_output))
            Directory.Delete(_output, true);
    }

    private void Record(string e)
    {
        // Locked because server threads add events while the test thread reads them.
        lock (_events)
            _events.Add(e);
    }

    private int Peer(params string[] options)
    {
        // Host, port from the app settings, output folder, then any extra options.
        return MacPeer.Program.Main(new[] { "127.0.0.1", ConfigurationManager.AppSettings["AutoLoaderPort"], _output }
            .Concat(options).ToArray());
    }

    private string[] EventsUntil(string last)
    {
        // Polls up to 100 times, 100 ms apart, and returns everything recorded so far, which may
        // include events after the marker.
        for (var waited = 0; waited < 100; waited++)
        {
            lock (_events)
            {
                if (_events.Contains(last))
                    return _events.ToArray();
            }
            Thread.Sleep(100);
        }
        lock (_events)
            Assert.Fail($"No '{last}' in: {string.Join(", ", _events)}");
        return null;
    }

    private void AssertCopiedIdentically()
    {
        foreach (var relative in new[] { "Documents/a.txt", "Documents/sub/b.txt", "Music/c.mp3" })
            Assert.Equal(File.ReadAllBytes(Path.Combine(TestHome.Path, relative)), File.ReadAllBytes(Path.Combine(_output, relative)));
    }

    [Fact]
    public void APairedMacGetsIdenticalCopiesOfThePickedComponentsWithProgressOnTheWay()
    {
        Assert.Equal(0, Peer());

        // The files hold 10, 6 and 11 bytes, 27 in all, so progress reads 10/27 = 37%, 16/27 =
        // 59%, then 27/27 = 100%, across components 1 (Documents) and 3 (Music).
        Assert.Equal(new[]
        {
            "passcode 4", "started", "COPYING_X 1 37% Int64", "COPYING_X 1 59% Int64", "COPYING_X 3 100% Int64", "finished",
        }, EventsUntil("finished"));
        AssertCopiedIdentically();
    }

    [Theory]
    [InlineData("2", "unknown device")]
    [InlineData("0", "version mismatch")]
    public void AMacOfAnotherProtocolVersionIsTurnedAway(string version, string expected)
    {
        // Turned away: the peer returns 2 and the server raises only the one event.
        Assert.Equal(2, Peer("--protocol", version));

        Assert.Equal(new[] { expected }, EventsUntil(expected));
    }

    [Fact]
    public void AMacThatLeavesBeforeItIsTrustedIsLost()
    {
        _acceptPasscode = false;
        // The exit code isn't checked; only the recorded "lost" counts.
        Peer("--leave-before-trust");

        Assert.Equal(new[] { "passcode 4", "lost" }, EventsUntil("lost"));
    }

    [Fact]
    public void AMacThatCancelsDuringTheCopyEndsIt()
    {
        Assert.Equal(0, Peer("--cancel"));

        var events = EventsUntil("cancelled");
        Assert.Equal(new[] { "passcode 4", "started" }, events.Take(2));
        Assert.Equal("cancelled", events.Last());
        Assert.DoesNotContain("finished", events);
    }

    [Fact]
    public void ATrustedMacThatDropsAndComesBackGoesOnWhereItStopped()
    {
        Assert.Equal(0, Peer("--drop-after", "1"));

        var events = EventsUntil("finished").ToList();
        Assert.True(events.IndexOf("reconnecting") < events.IndexOf("reconnected"), string.Join(", ", events));
        // The second-to-last event must be full progress, so the copy finished after reconnecting.
        Assert.Equal("COPYING_X 3 100% Int64", events[events.Count - 2]);
        AssertCopiedIdentically();
    }

    [Fact]
    public void ATrustedMacThatStaysAwayIsAFatalTimeoutThatEndsOnTheFailurePage()
    {
        // Static, so MigratingView uses this server; cleared in finally so other tests don't see
        // it.
        Page.sAutoLoader = _server;
        var migrating = new MigratingView();
        migrating.WillEnterPage(true);
        // Added after all the other handlers, so waiting for "page told" waits for the handlers
        // subscribed before it, when they are called in the order they were added.
        _server.AutoLoaderFatalErrorEvent += (sender, e) => Record("page told");
        try
        {
            Peer("--drop-after", "1", "--stay-away");

            var events = EventsUntil("page told");
            Assert.DoesNotContain("finished", events);
            Assert.True(Array.IndexOf(events, "reconnecting") >= 0);
            // After the timeout, the page that follows MigratingView shows the generic problem
            // message.
            Assert.Equal(Localizable.GENERIC_PROBLEM, AppWindow.Text(migrating.NextPage(), "messageLabel"));
        }
        finally
        {
            Page.sAutoLoader = null;
        }
    }
}
