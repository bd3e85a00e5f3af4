/*
 * Gives non-WPF code synchronous and queued dispatch onto the application's UI thread, thread-pool
 * work and a blocking sleep. When no application exists, the UI-thread methods do nothing.
 */
using System.Threading;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using System;
using PritaVo.Services;

namespace PritaVo.Ui.Wpf;

[Service(ServiceLifetime.Transient)]
public class Threading : IThreading
{
    public void InvokeOnMainThread(Action action)
    {
        App.Current?.Dispatcher.Invoke(action);
    }

    public void InvokeOnMainThreadAsync(Action action)
    {
        App.Current?.Dispatcher.InvokeAsync(action);
    }

    public void InvokeOnBackgroundThread(Action action)
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            action();
        });
    }

    public void Sleep(TimeSpan timeout)
    {
        Thread.Sleep(timeout);
    }
}
