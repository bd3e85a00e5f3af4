using System;

namespace PritaVo.Analytics;

/// <summary>
/// One analytics event: an exception the program met, and whether it ended the program's work.
/// </summary>
public class Event
{
    private Event(string exceptionType, string message, bool fatal, string detail)
    {
        ExceptionType = exceptionType;
        Message = message;
        Fatal = fatal;
        Detail = detail;
    }

    public string ExceptionType { get; }

    public string Message { get; }

    public bool Fatal { get; }

    public string Detail { get; }

    /// <summary>
    /// The exception reached the top of the program, so it is recorded as fatal.
    /// </summary>
    public static Event ForException(Exception e)
    {
        return ForException(e, true, null);
    }

    public static Event ForException(Exception e, bool fatal, string detail)
    {
        return new Event(e.GetType().FullName, e.Message, fatal, detail);
    }

    public override string ToString()
    {
        var line = $"exception type={ExceptionType} fatal={Fatal} message={Message}";
        return Detail == null ? line : line + " detail=" + Detail;
    }
}
