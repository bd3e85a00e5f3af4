/*
 * Holds one message hub for the whole app, created when the class is first used.
 */
using PritaVo.Services;
using PritaVo.Services.Messaging;

namespace PritaVo.App;

internal static class Globals
{
    public static IMessageHub MessageHub { get; } = new MessageHub();
}
