namespace PritaVo.Core;

/// <summary>
/// One user folder that can be copied to the Mac, with the size the profiler found.
/// </summary>
public class Component
{
    private readonly string _name;

    public Component(int id, string name, string folder)
    {
        Id = id;
        _name = name;
        Folder = folder;
    }

    public int Id { get; }

    public string Folder { get; }

    public long FileCount { get; internal set; }

    public long Size { get; internal set; }

    /// <summary>The localized name.</summary>
    public string Name()
    {
        return _name;
    }
}
