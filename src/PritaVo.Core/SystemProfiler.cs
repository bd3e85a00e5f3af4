/*
 * Walks the user profile folder's six known subfolders, counting the files and bytes in each one
 * that exists, and gathers them as components of a new profile that GetCurrentProfile returns.
 * Initialize does the walk on the caller's thread. It announces each folder through
 * SizingComponentEvent and a ProfilerStatusChangedMessage. CancelProfiling, called from another
 * thread, sets a volatile flag that is checked between files. Folders that throw IO or access
 * errors are skipped and reported together in one alert. Only a run that isn't cancelled publishes
 * ProfilingCompleteMessage, sets ProfileComplete and raises SystemProfileInitializedEvent, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PritaVo.Core.Resources;
using PritaVo.Services;
using PritaVo.Services.Messaging;
using PritaVo.Services.Messaging.Messages;

namespace PritaVo.Core;

/// <summary>
/// Builds the profile of the current user: one component per user folder, sized by walking its files.
/// </summary>
public static class SystemProfiler
{
    public delegate void SizingComponentHandler(string localizedName);
    public static event SizingComponentHandler SizingComponentEvent;
    public delegate void SystemProfileInitializedHandler();
    public static event SystemProfileInitializedHandler SystemProfileInitializedEvent;

    // Folder under the user profile folder, and the resource key of its localized name.
    private static readonly string[,] UserFolders =
    {
        { "Documents", "DOCUMENTS" }, { "Pictures", "PICTURES" }, { "Music", "MUSIC" },
        { "Videos", "VIDEOS" }, { "Desktop", "DESKTOP" }, { "Downloads", "DOWNLOADS" },
    };

    /// <summary>
    /// Only Initialize clears this, so after CancelProfiling the profiler stays cancelled until the
    /// next Initialize.
    /// </summary>
    private static volatile bool _cancelled;
    private static volatile string _currentComponentDescription;
    /// <summary>
    /// Replaced before any folder is sized, so a reader can get a partly filled profile during a
    /// run, and a cancelled run leaves its partial profile in place.
    /// </summary>
    private static SystemProfile _profile;

    /// <summary>Set once a profile is complete; the AutoLoaderServer waits on it.</summary>
    internal static readonly ManualResetEvent ProfileComplete = new ManualResetEvent(false);

    public static void Initialize(IAlertService alerts, IMessageHub hub)
    {
        _cancelled = false;
        // Makes waiters block again until this run completes, so a signal from an earlier run
        // doesn't carry over.
        ProfileComplete.Reset();
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!Directory.Exists(home))
            throw new DirectoryNotFoundException("No user profile folder: " + home);

        var profile = new SystemProfile();
        _profile = profile;
        // Row indices of the folders that exist, found once up front so the status count is the
        // number actually sized; with only Documents and Music present this is [0, 2] and messages
        // report 0 of 2, then 1 of 2.
        var present = Enumerable.Range(0, UserFolders.GetLength(0))
            .Where(i => Directory.Exists(Path.Combine(home, UserFolders[i, 0]))).ToList();
        var unreadable = new List<string>();
        for (var done = 0; done < present.Count && !_cancelled; done++)
        {
            var index = present[done];
            var name = Localizable.ResourceManager.GetString(UserFolders[index, 1]);
            _currentComponentDescription = name;
            SizingComponentEvent?.Invoke(name);
            hub.Publish(null, new ProfilerStatusChangedMessage(name, done, present.Count));

            // The id is the table row plus one, so Music is always 3, whichever other folders
            // exist.
            var component = new Component(index + 1, name, Path.Combine(home, UserFolders[index, 0]));
            try
            {
                SizeComponent(component);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // The partly counted component is dropped: continue skips the Add below.
                unreadable.Add(name);
                continue;
            }
            // A component whose walk was cut short by cancelling is left out, so the profile holds
            // only fully sized ones.
            if (!_cancelled)
                profile.Components.Add(component);
        }
        _currentComponentDescription = null;

        // Shown even after a cancel, because this comes before the early return.
        if (unreadable.Count > 0)
            alerts.ShowInformation(string.Format(Localizable.FOLDERS_NOT_READ, string.Join(", ", unreadable)), Localizable.PRITAVO);
        if (_cancelled)
            return;
        hub.Publish(null, new ProfilingCompleteMessage());
        ProfileComplete.Set();
        SystemProfileInitializedEvent?.Invoke();
    }

    private static void SizeComponent(Component component)
    {
        // Enumerates lazily through every subfolder, so an IO or access error deep in the tree is
        // thrown from inside this loop and reaches the catch in Initialize.
        foreach (var file in new DirectoryInfo(component.Folder).EnumerateFiles("*", SearchOption.AllDirectories))
        {
            if (_cancelled)
                return;
            component.FileCount++;
            // Bytes add up across the tree; files of 10 and 6 bytes give FileCount 2 and Size 16.
            component.Size += file.Length;
        }
    }

    /// <summary>Stops sizing at the next file; Initialize then returns.</summary>
    public static void CancelProfiling()
    {
        _cancelled = true;
    }

    /// <summary>The localized name of the component being sized; null when none is.</summary>
    public static string CurrentlyPopulatingComponentDescription()
    {
        return _currentComponentDescription;
    }

    public static SystemProfile GetCurrentProfile()
    {
        return _profile;
    }
}
