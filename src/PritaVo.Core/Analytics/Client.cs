using System.Collections.Generic;
using System.Threading;
using PritaVo.Analytics;

namespace PritaVo.Core.Analytics;

/// <summary>
/// Holds analytics events until the user opts in; from then on hands them to the collection
/// service on a background thread.
/// </summary>
public static class Client
{
    private static readonly object ClientLock = new object();
    private static readonly List<Event> HeldEvents = new List<Event>();
    private static bool _userOptedIn;
    private static int _handOffsInFlight;

    public static void SendEvents(params Event[] events)
    {
        lock (ClientLock)
        {
            if (!_userOptedIn)
            {
                HeldEvents.AddRange(events);
                return;
            }
        }
        HandOn(events);
    }

    public static void UserOptedIn()
    {
        Event[] held;
        lock (ClientLock)
        {
            _userOptedIn = true;
            held = HeldEvents.ToArray();
            HeldEvents.Clear();
        }
        HandOn(held);
    }

    /// <summary>
    /// Waits until every hand-off already started has reached the collection service.
    /// </summary>
    public static void WaitForCompletion()
    {
        lock (ClientLock)
        {
            while (_handOffsInFlight > 0)
                Monitor.Wait(ClientLock);
        }
    }

    private static void HandOn(Event[] events)
    {
        if (events.Length == 0)
            return;
        lock (ClientLock)
            _handOffsInFlight++;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                foreach (var analyticsEvent in events)
                    CollectionService.Receive(analyticsEvent);
            }
            finally
            {
                lock (ClientLock)
                {
                    _handOffsInFlight--;
                    Monitor.PulseAll(ClientLock);
                }
            }
        });
    }
}
