/*
 * Tests three library pieces on their own: the message hub's per-type delivery and unsubscribing,
 * the analytics client holding events until the user opts in, and the firewall detector reading
 * products from an environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PritaVo.Analytics;
using PritaVo.Core;
using PritaVo.Core.Analytics;
using PritaVo.Services.Messaging;
using Xunit;

namespace PritaVo.Tests;

public class LibraryTests
{
    private class Message
    {
    }

    /// <summary>
    /// Both handlers append here, so the assertion checks the order in which the hub called them.
    /// </summary>
    private readonly List<string> _received = new List<string>();

    private void First(object sender, Message message) => _received.Add("first");

    private void Second(object sender, Message message) => _received.Add("second");

    [Fact]
    public void MessageHubDeliversToEveryCurrentSubscriberUntilUnsubscribed()
    {
        var hub = new MessageHub();
        hub.Subscribe<Message>(First);
        hub.Subscribe<Message>(Second);
        hub.Publish(this, new Message());
        hub.Unsubscribe<Message>(First);
        hub.Publish(this, new Message());
        // A string matches no Message subscription, so this publish adds nothing.
        hub.Publish(this, "a message of another type");

        Assert.Equal(new[] { "first", "second", "second" }, _received);
    }

    [Fact]
    public void AnalyticsClientHandsNothingOnBeforeOptInAndTheHeldEventsAfterIt()
    {
        var log = Path.GetTempFileName();
        // Deleting the temp file lets File.Exists show whether anything was written before opt-in.
        File.Delete(log);
        Environment.SetEnvironmentVariable("PRITAVO_ANALYTICS_LOG", log);

        Client.SendEvents(Event.ForException(new InvalidOperationException("held")));
        Client.WaitForCompletion();
        Assert.False(File.Exists(log));

        Client.UserOptedIn();
        // The expected lines show the one-argument ForException logged as fatal=True; this call
        // passes false.
        Client.SendEvents(Event.ForException(new TimeoutException("after"), false, null));
        Client.WaitForCompletion();

        var lines = File.ReadAllLines(log);
        Assert.Contains("exception type=System.InvalidOperationException fatal=True message=held", lines);
        Assert.Contains("exception type=System.TimeoutException fatal=False message=after", lines);
    }

    [Fact]
    public void FirewallDetectorReadsWhetherAProductIsEnabledFromItsProductState()
    {
        var detector = new FirewallDetector(new ManagementClient());

        // The Wall entry's state is expected to count as enabled, and the Sleeping Guard state
        // alone gives false.
        Environment.SetEnvironmentVariable("PRITAVO_FIREWALL_PRODUCTS", "Sleeping Guard=393216;Wall=397312");
        Assert.True(detector.HasEnabledThirdPartyFirewall());
        Environment.SetEnvironmentVariable("PRITAVO_FIREWALL_PRODUCTS", "Sleeping Guard=393216");
        Assert.False(detector.HasEnabledThirdPartyFirewall());
        // Clearing the variable keeps the fake product list out of later tests.
        Environment.SetEnvironmentVariable("PRITAVO_FIREWALL_PRODUCTS", null);
    }
}
