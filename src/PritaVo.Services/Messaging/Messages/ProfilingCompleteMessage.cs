namespace PritaVo.Services.Messaging.Messages;

/// <summary>
/// The profiler has sized every component.
/// </summary>
public class ProfilingCompleteMessage
{
}
