using System;
using System.Threading;
using PritaVo.App;

namespace PritaVo.Tests;

/// <summary>
/// The test assembly run as a program, for the crash test: it starts PritaVo through Program.Main,
/// answers Send Usage Reports with the button named in its argument and, once Waiting for Your Mac
/// shows, lets an exception go unhandled while the thread pool is busy.
/// </summary>
internal static class CrashingRun
{
    [STAThread]
    private static void Main(string[] args)
    {
        new Thread(() =>
        {
            var app = AppWindow.OpenedByProgram();
            app.WaitFor<WelcomeView>();
            app.Click("forwardButton");
            app.WaitFor<AnalyticsOptInView>();
            app.Click(args[0]);
            app.WaitFor<SearchingView>();
            // Every worker of the thread pool is kept busy for two seconds, so that a hand-off left
            // to the pool has not run yet when the process ends.
            ThreadPool.GetMinThreads(out var workers, out var ports);
            ThreadPool.SetMaxThreads(workers, ports);
            for (var worker = 0; worker < workers; worker++)
                ThreadPool.QueueUserWorkItem(_ => Thread.Sleep(2000));
            throw new InvalidOperationException("a crash");
        }) { IsBackground = true }.Start();
        typeof(MainWindow).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
    }
}
