using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PritaVo.App;
using PritaVo.Core;
using Xunit;

namespace PritaVo.Tests;

/// <summary>
/// The app's MainWindow, created and run on a UI thread of its own as Program runs it.
/// </summary>
internal sealed class AppWindow : IDisposable
{
    private readonly Thread _thread;
    private MainWindow _window;

    public AppWindow()
    {
        var shown = new ManualResetEvent(false);
        _thread = new Thread(() =>
        {
            _window = new MainWindow();
            _window.Shown += (sender, e) => shown.Set();
            Application.Run(_window);
        });
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
        Assert.True(shown.WaitOne(TimeSpan.FromSeconds(20)));
    }

    private AppWindow(MainWindow window) => _window = window;

    /// <summary>The MainWindow that Program.Main opened in this process, once it takes calls.</summary>
    public static AppWindow OpenedByProgram()
    {
        for (var waited = 0; waited < 200; waited++, Thread.Sleep(100))
        {
            var window = Application.OpenForms.OfType<MainWindow>().FirstOrDefault();
            if (window != null && window.IsHandleCreated)
                return new AppWindow(window);
        }
        throw new TimeoutException("PritaVo's window did not open.");
    }

    public T Run<T>(Func<T> action) => (T)_window.Invoke(action);

    public void ShowModalDialog(Form dialog) => _window.ShowModalDialog(dialog);

    public bool Enabled => Run(() => _window.Enabled);

    public Page CurrentPage => Run(() => _window.Controls.Find("PageView", true)[0].Controls.OfType<Page>().FirstOrDefault());

    public TPage WaitFor<TPage>() where TPage : Page
    {
        for (var waited = 0; waited < 200 && !(CurrentPage is TPage); waited++)
            Thread.Sleep(100);
        return Assert.IsType<TPage>(CurrentPage);
    }

    public static string Text(Control parent, string name) => parent.Controls.Find(name, true)[0].Text;

    public void Click(string button) => Run(() =>
    {
        ((Button)_window.Controls.Find(button, true)[0]).PerformClick();
        return 0;
    });

    /// <summary>
    /// Clicks a button of the dialog of this type once the dialog shows. The click comes from a
    /// timer's message in the dialog's loop, as a mouse click does, not from inside an Invoke.
    /// </summary>
    public void ClickInDialog<TDialog>(string button) where TDialog : Form
    {
        for (var waited = 0; waited < 200 && !Run(() => Application.OpenForms.OfType<TDialog>().Any(dialog => dialog.Visible)); waited++)
            Thread.Sleep(100);
        Run(() =>
        {
            var timer = new System.Windows.Forms.Timer { Interval = 1 };
            timer.Tick += (sender, e) =>
            {
                timer.Dispose();
                ((Button)Application.OpenForms.OfType<TDialog>().First().Controls.Find(button, true)[0]).PerformClick();
            };
            timer.Start();
            return 0;
        });
    }

    /// <summary>Whether Application.Run returns on the window's thread within this time.</summary>
    public bool Ends(TimeSpan timeout) => _thread.Join(timeout);

    /// <summary>
    /// Closes the window, if it is still open, without the exit a connected run takes, and forgets
    /// the subscriptions of the controller and the pages to static events so that the next window
    /// starts afresh.
    /// </summary>
    public void Dispose()
    {
        Page.sAutoLoader?.Stop();
        Page.sAutoLoader = null;
        if (_window.IsHandleCreated)
        {
            Run(() =>
            {
                _window.Close();
                return 0;
            });
        }
        _thread.Join(TimeSpan.FromSeconds(10));
        foreach (var field in typeof(Page).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
            .Concat(typeof(SystemProfiler).GetFields(BindingFlags.NonPublic | BindingFlags.Static)))
        {
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                field.SetValue(null, null);
        }
    }
}
