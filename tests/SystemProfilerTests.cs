/*
 * Runs the static system profiler over a prepared home folder and records sizing events, hub
 * status and completion messages, alerts and initialization in one list, in arrival order. The
 * class passes itself as the alert service, and Profile attaches the profiler's static events
 * around a single Initialize call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PritaVo.Core;
using PritaVo.Services;
using PritaVo.Services.Messaging;
using PritaVo.Services.Messaging.Messages;
using Xunit;

namespace PritaVo.Tests;

public class SystemProfilerTests : IAlertService
{
    private readonly List<string> _seen = new List<string>();
    private readonly MessageHub _hub = new MessageHub();

    public SystemProfilerTests()
    {
        _hub.Subscribe<ProfilerStatusChangedMessage>((sender, m) => _seen.Add($"status {m.ComponentName} {m.CompletedItems}/{m.TotalItems}"));
        _hub.Subscribe<ProfilingCompleteMessage>((sender, m) => _seen.Add("complete"));
    }

    void IAlertService.ShowInformation(string text, string caption) => _seen.Add("alert " + text);

    private void Sizing(string name) => _seen.Add("sizing " + name);

    private void Initialized() => _seen.Add("initialized");

    private void Profile()
    {
        // The events are static, so they are detached in finally; otherwise handlers would pile up
        // across tests and record twice.
        SystemProfiler.SizingComponentEvent += Sizing;
        SystemProfiler.SystemProfileInitializedEvent += Initialized;
        try
        {
            SystemProfiler.Initialize(this, _hub);
        }
        finally
        {
            SystemProfiler.SizingComponentEvent -= Sizing;
            SystemProfiler.SystemProfileInitializedEvent -= Initialized;
        }
    }

    private static string Sizes() => string.Join("; ", SystemProfiler.GetCurrentProfile().Components
        .Select(c => $"{c.Id} {c.Name()} {c.FileCount} files {c.Size} bytes"));

    [Fact]
    public void SizesEveryUserFolderThatExistsAndReportsEachStepInOrder()
    {
        // Only known folders that exist are sized: Documents gets 3+5=8 bytes from the text after
        // each '=', Music gets 7, and empty Desktop gets 0, while Other is not listed.
        TestHome.Fill("Documents/a.txt=123", "Documents/deep/er/b.txt=12345", "Music/c.mp3=1234567",
            "Desktop/x/", "Other/d.txt=12");

        Profile();

        Assert.Equal("1 Documents 2 files 8 bytes; 3 Music 1 files 7 bytes; 5 Desktop 0 files 0 bytes", Sizes());
        // Each status message carries the number of folders already finished, giving 0/3, 1/3 and
        // 2/3, and completion comes before initialized.
        Assert.Equal(new[]
        {
            "sizing Documents", "status Documents 0/3", "sizing Music", "status Music 1/3",
            "sizing Desktop", "status Desktop 2/3", "complete", "initialized",
        }, _seen);
        Assert.Null(SystemProfiler.CurrentlyPopulatingComponentDescription());
        Assert.Equal("Music", SystemProfiler.GetCurrentProfile().ComponentWithID(3).Name());
    }

    [Fact]
    public void LeavesOutAFolderItCannotReadAndTellsTheUserOnce()
    {
        TestHome.Fill("Documents/a.txt=1", "Pictures/p.png=22", "Videos/v/w.mov=333");
        TestHome.Chmod("000", Path.Combine(TestHome.Path, "Pictures"));
        TestHome.Chmod("000", Path.Combine(TestHome.Path, "Videos/v"));

        // Runs without privileges, as a privileged user could still read mode-000 folders.
        TestHome.AsUnprivilegedUser(Profile);
        // Permissions are restored before asserting, so a failed assertion leaves no unreadable
        // folders behind.
        TestHome.Chmod("755", Path.Combine(TestHome.Path, "Pictures"));
        TestHome.Chmod("755", Path.Combine(TestHome.Path, "Videos/v"));

        Assert.Equal("1 Documents 1 files 1 bytes", Sizes());
        // One unreadable subfolder drops all of Videos, and both skipped folders share a single
        // alert.
        Assert.Single(_seen, s => s.StartsWith("alert"));
        Assert.Contains("alert PritaVo could not read these folders and will not copy them: Pictures, Videos", _seen);
        Assert.Contains("initialized", _seen);
    }

    [Fact]
    public void CancellingStopsSizingAndInitializeReturnsWithoutCompleting()
    {
        TestHome.Fill("Documents/a.txt=1", "Music/b.txt=2");
        // Attached before Profile adds its handler, so profiling is cancelled at the first sizing
        // event, leaving no components and no completion or initialized entry.
        SystemProfiler.SizingComponentEvent += Cancel;
        try
        {
            Profile();
        }
        finally
        {
            SystemProfiler.SizingComponentEvent -= Cancel;
        }

        Assert.Equal("", Sizes());
        Assert.Equal(new[] { "sizing Documents", "status Documents 0/2" }, _seen);
    }

    private static void Cancel(string name) => SystemProfiler.CancelProfiling();
}
