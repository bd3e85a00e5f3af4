using System;

namespace PritaVo.Services.Messaging;

/// <summary>
/// Hands each published message to every current subscriber of its type.
/// </summary>
public interface IMessageHub
{
    void Subscribe<T>(Action<object, T> handler);

    void Unsubscribe<T>(Action<object, T> handler);

    void Publish<T>(object sender, T message);
}
