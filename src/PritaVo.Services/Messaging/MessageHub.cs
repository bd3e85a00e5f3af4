using System;
using System.Collections.Generic;

namespace PritaVo.Services.Messaging;

public class MessageHub : IMessageHub
{
    private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

    public void Subscribe<T>(Action<object, T> handler)
    {
        lock (_handlers)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
                _handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
        }
    }

    public void Unsubscribe<T>(Action<object, T> handler)
    {
        // Delegates of the same target and method are equal, so a new delegate removes the old one.
        lock (_handlers)
        {
            if (_handlers.TryGetValue(typeof(T), out var list))
                list.Remove(handler);
        }
    }

    public void Publish<T>(object sender, T message)
    {
        Delegate[] handlers;
        lock (_handlers)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
                return;
            handlers = list.ToArray();
        }
        // Handlers run outside the lock, so they may subscribe or unsubscribe.
        foreach (Action<object, T> handler in handlers)
            handler(sender, message);
    }
}
