using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PritaVo.Tests;

/// <summary>
/// The user profile folder the tests run with: HOME, set to a temporary folder before the runner starts.
/// </summary>
internal static class TestHome
{
    public static string Path => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    /// <summary>Empties the folder and writes each "relative/path=content" file (or "folder/") in it.</summary>
    public static void Fill(params string[] files)
    {
        Assert.StartsWith(System.IO.Path.GetTempPath(), Path + "/");
        Directory.CreateDirectory(Path);
        foreach (var directory in Directory.GetDirectories(Path))
            Directory.Delete(directory, true);
        foreach (var file in files.Select(spec => spec.Split('=')))
        {
            var path = System.IO.Path.Combine(Path, file[0]);
            Directory.CreateDirectory(file.Length == 1 ? path : System.IO.Path.GetDirectoryName(path));
            if (file.Length == 2)
                File.WriteAllText(path, file[1]);
        }
    }

    public static void Chmod(string mode, string path)
    {
        System.Diagnostics.Process.Start("chmod", $"{mode} \"{path}\"").WaitForExit();
    }

    [DllImport("libc")]
    private static extern int setfsuid(uint fsuid);

    /// <summary>
    /// Runs the action with the file system rights of the user nobody on this thread, so that a
    /// folder's permissions count even where the tests run as root.
    /// </summary>
    public static void AsUnprivilegedUser(Action action)
    {
        Chmod("755", Path);
        var previous = (uint)setfsuid(65534);
        try
        {
            action();
        }
        finally
        {
            setfsuid(previous);
        }
    }
}
