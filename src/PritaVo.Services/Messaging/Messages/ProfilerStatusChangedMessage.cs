namespace PritaVo.Services.Messaging.Messages;

/// <summary>
/// The profiler started sizing ComponentName, with CompletedItems of TotalItems components done.
/// </summary>
public class ProfilerStatusChangedMessage
{
    public ProfilerStatusChangedMessage(string componentName, int completedItems, int totalItems)
    {
        ComponentName = componentName;
        CompletedItems = completedItems;
        TotalItems = totalItems;
    }

    public string ComponentName { get; }

    public int CompletedItems { get; }

    public int TotalItems { get; }
}
