using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using SMUtilities;
using PritaVo.Analytics;
using PritaVo.Services;
using PritaVo.Services.Messaging;
using PritaVo.Services.Messaging.Messages;
using System;
using System.Threading;

namespace PritaVo.Ui.Wpf;

public partial class App : Application
{
	private Mutex? _applicationMutex;

	public static new App Current => (App)Application.Current;

	public new MainWindow MainWindow => (MainWindow)base.MainWindow!;

	/// <summary>
	/// A named event is shared across processes. Auto-reset means each Set wakes the waiting
	/// monitor once.
	/// </summary>
	private readonly EventWaitHandle _activationEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "com.example.wma.activation-event");

	public App()
	{
		// Services must exist before startup and before the unhandled-exception handler can
		// resolve anything.
		ServiceHost.Initialize();

		AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

		// Set before any window is created, so the whole process renders in software.
		RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
	}

	private void OnStartup(object sender, StartupEventArgs e)
	{
		PreventMultipleInstances(out bool shouldExit);

		if (shouldExit)
		{
			Shutdown();
			return;
		}

		MainWindow mainWindow = new();
		mainWindow.SetUpLanguageAndFlowDirection();

		mainWindow.Show();
	}

	protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
	{
		// Asks Windows to cancel every logoff or shutdown while the app is running.
		e.Cancel = true;
		base.OnSessionEnding(e);
	}

	/// <summary>
	/// The field keeps the mutex referenced for the life of the process. Only the instance that
	/// created it owns it.
	/// </summary>
	private void PreventMultipleInstances(out bool shouldExit)
	{
		// Because this is a single-instance app, the WMA may be in background mode and may appear to be not running,
		// in which case we raise an event to bring the existing window to foreground instead of starting a new process.
		_applicationMutex = new Mutex(true, "com.example.wma.single-instance-lock", out bool createdNew);

		if (createdNew)
		{
			// Only the first instance listens. Background, so the thread never keeps the process
			// alive.
			new Thread(ActivationMonitorThreadProc) { IsBackground = true }.Start();
			shouldExit = false;
		}
		else
		{
			// Allow the target instance to bring itself foreground
			Win32Api.AllowSetForegroundWindow(-1);

			// Send a notification to the running instance so that it can bring itself to foreground
			_activationEvent.Set();
			shouldExit = true;
		}
	}

	private void ActivationMonitorThreadProc()
	{
		while (true)
		{
			// Wait for the event to be raised
			_activationEvent.WaitOne();

			// MainWindow must be touched on the UI thread, so activation is marshalled through the
			// dispatcher.
			Dispatcher.InvokeAsync(() => MainWindow.Activate());
		}
	}

	private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		// The cast assumes the thrown object is an Exception.
		ServiceHost.Services.GetRequiredService<IMessageHub>()
			.Publish<FatalErrorMessage>(this, new((Exception)e.ExceptionObject));
		ServiceHost.Services.GetRequiredService<IAnalyticsClient>()
			.TriggerCollection();
	}
}
