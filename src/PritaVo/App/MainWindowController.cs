using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;

using PritaVo.App.Resources;
using SMUtilities;
using SMNativeUtils;
using SMOutlookSupport;
using SMOESupport;
using PritaVo.Core.AutoLoader;
using PritaVo.Core;
using PritaVo.Analytics;
using PritaVo.Services;
using PritaVo.Services.Messaging.Messages;

namespace PritaVo.App {

/// <summary>
/// Drives the wizard: keeps every page it has shown in m_pageStack and tracks which one is current.
/// Only one modal dialog is tracked at a time, in m_modalForm.
/// </summary>
public class MainWindowController {

	private delegate void ShowModalDialogDelegate(MainWindow window, Form modalDialog);
	private delegate void CloseModalDialogDelegate();
	private delegate void GotoPageDelegate(Page newPage);

	private int m_currentPageIndex;
	private List<Page> m_pageStack;
	private MainWindow m_window;
	private Form m_modalForm;
	private bool m_shouldWarnOnQuit = true;
	/// <summary>
	/// Starts signalled, so the profiler thread runs at once unless conflicting apps are found at
	/// startup. It is also set on close so the waiting thread is released.
	/// </summary>
	private readonly ManualResetEvent _noConflictingAppsEvent = new ManualResetEvent(true);

	public MainWindowController(MainWindow ownedWindow) {
		// Log important constants at the start of the log.
		Logging.Log("The working directory is {0}", Directory.GetCurrentDirectory());
		Logging.Log("The current OS version is {0}", Environment.OSVersion);
		Logging.Log("The current MA version is {0}", (Assembly.GetExecutingAssembly().GetName().Version));

		m_window = ownedWindow;

		m_pageStack = new List<Page>();
		m_currentPageIndex = 0;

		// Use the native bit as the definitive value rather than the C# FirewallDetector
		bool openedFirewallSuccessfully = SMNativeUtilities.OpenFirewall();
		
		var firewallDetector = new FirewallDetector(new ManagementClient());

		// A failure to open the firewall natively already counts as a detected firewall. The
		// managed detector can only add a detection, never clear one.
		var didDetectFirewall = !openedFirewallSuccessfully;
		
		try {
			// Deliberately be less conservative in our firewall detection, 
			// we'll be pessimistic that we found a firewall to be safe :P 
			didDetectFirewall = didDetectFirewall || firewallDetector.HasEnabledThirdPartyFirewall();
		}
		catch (Exception e) {
			Logging.Log($"Failed to detect third-party firewall: {e}");
		}
		
		var laptopOnBatteryPower = SMNativeUtilities.IsOnBatteryPower();
		// Battery power, a detected firewall or automatic Windows updates each add the
		// before-you-begin page to the chain.
		var shouldShowBeforeYouBeginPage = didDetectFirewall || laptopOnBatteryPower ||
		                                   SMNativeUtilities.WindowsUpdatesWillInstallAutomatically();

		Page firstPage = null;
		Page lastPage = null;

		// Check if conflicting apps are already open and wait for them to quit before
		// initializing the profiler
		if (QuitAppsView.HasConflictedApplicationsOpen())
		{
			// Blocks InitializeAppThread until QuitAppsView sets the event, so the profiler does
			// not start while conflicting apps run.
			_noConflictingAppsEvent.Reset(); // Reset() == start "off state"
			firstPage = new QuitAppsView(new WelcomeView(), _noConflictingAppsEvent);
			// The QuitAppsView is given the WelcomeView as its next page, so new pages are chained
			// after the welcome page.
			lastPage = firstPage.NextPage();
		}
		else
		{
			firstPage = new WelcomeView();
			lastPage = firstPage;
		}

		if (shouldShowBeforeYouBeginPage)
		{
			lastPage.SetNextPage(new BeforeYouBeginView(didDetectFirewall,
				SMNativeUtilities.WindowsUpdatesWillInstallAutomatically(),
				laptopOnBatteryPower, false));
			lastPage = lastPage.NextPage();
		}
		// The analytics opt-in page always ends the chain built here, with or without the optional
		// pages.
		lastPage.SetNextPage(new AnalyticsOptInView());
		lastPage = lastPage.NextPage();

		// Set up hooks for cleanup logic
		m_window.FormClosing += MainWindowClosing;
		// These are static events on Page, so any page instance can drive this controller. They
		// are never unsubscribed here.
		Page.AutopilotForwardEvent += GoForward;
		Page.AutopilotBackwardEvent += GoBackward;
		Page.PairingLostEvent += PairingLost;
		Page.TransferInterruptedEvent += TransferInterrupted;
		Page.TransferResumedEvent += TransferResumed;
		Page.UnknownDeviceEvent += UnknownDevice;
		Page.VersionMismatchEvent += VersionMismatch;

		// The first page goes in with a null current page, so m_pageStack gets its first entry
		// before any navigation handler reads it.
		DoPageTransition(null, firstPage, true);

		// Profiler startup runs off the UI thread because it can block on _noConflictingAppsEvent.
		var initThread = new Thread(InitializeAppThread);
		initThread.Start();
		
		Globals.MessageHub.Subscribe<ProfilingCompleteMessage>(m_window.OnProfilingComplete);
	}

	/// <summary>
	/// Closing is cancelled while a modal dialog is up, when the current page refuses to quit, or
	/// when a quit warning is shown. In the last case the warning's Quit button clears
	/// m_shouldWarnOnQuit, and the window closes again once that dialog has ended.
	/// </summary>
	private void MainWindowClosing(object sender, FormClosingEventArgs e) {
		if (m_modalForm != null) {
			e.Cancel = true;
			return;
		}

		if (!(m_pageStack[m_currentPageIndex].AllowQuit()))
		{
			e.Cancel = true;
			return;
		}

		if (m_shouldWarnOnQuit && m_pageStack[m_currentPageIndex].ShouldWarnOnQuit()) {
			var window = new WarnOnQuitWindow();
			window.QuitButtonClickedEvent += _warnOnQuitWindow_QuitButtonClickedEvent;
			window.ResumeButtonClickedEvent += _warnOnQuitWindow_ResumeButtonClickedEvent;
			m_modalForm = window;
			if (m_window.InvokeRequired) {
				m_window.Invoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), new object[] {m_window, m_modalForm});
			}
			else {
				ShowModalDialogOnWindow(m_window, m_modalForm);
			}
			e.Cancel = true;
			return;
		}

		// Releases the waiting profiler thread before profiling is cancelled, so that thread does
		// not stay blocked after close.
		_noConflictingAppsEvent.Set(); // Set() == end "off state"
		SMNativeUtilities.EnableSleep();
		SystemProfiler.CancelProfiling();
		
		if (Page.sAutoLoader != null) {
			Page.sAutoLoader.Stop();
			// The process is killed only after the loader has once been connected. Otherwise
			// normal form shutdown goes on.
			if (Page.sAutoLoader.HasEverBeenConnected) {
				ExitNow();
			}
		}
	}

    /// <summary>
    /// Closes MAPI and any shared OE manager and joins the loader before killing the process, so
    /// those are handled first.
    /// </summary>
    private void ExitNow()
    {
        Logging.Log("-");

        OutlookMessageCache.CloseMAPI();
        if (OEManager.SharedManager() != null)
            OEManager.SharedManager().Disconnect();

        if (Page.sAutoLoader != null) {
            Page.sAutoLoader.WaitForPendingWrites();
        }

        Process.GetCurrentProcess().Kill();
    }

	public void GoForward(object sender, EventArgs e) {
		Logging.Log("Navigating forward to next pane...");
		Page currentPage = m_pageStack[m_currentPageIndex];
		// Forward steps follow the NextPage chain, not the stack, so pages can be reached that
		// were never shown. Pages that report SkipPage are passed over.
		Page pageToShow = m_pageStack[m_currentPageIndex].NextPage();

		while (pageToShow != null && pageToShow.SkipPage()) {
			pageToShow = pageToShow.NextPage();
		}
		// Running off the end of the chain exits the application.
		if (pageToShow == null) {
			// done
			Logging.Log("Shutting down");
			Application.Exit();
			return;
		}
		DoPageTransition(currentPage, pageToShow, true);
	}


	public void GoBackward(object sender, EventArgs e) {
		Logging.Log("Navigating backward to previous pane...");
		
		// Find the previous page we need to go to
		// Unlike with NextPage, we can't just take the PreviousPage off the
		// m_pageStack, since that might not be where we're going.
		int indexToGoTo = m_currentPageIndex - 1;
		
		// The backward walk goes through pages already shown, skipping those that report SkipPage.
		// If none remain the application exits.
		for (; indexToGoTo >= 0; indexToGoTo--) {
			if (!m_pageStack[indexToGoTo].SkipPage()) {
				break;
			}
		}
		if (indexToGoTo < 0) {
			// done
			Logging.Log("Shutting down");
			Application.Exit();
			return;
		}
			
		DoPageTransition(m_pageStack[m_currentPageIndex], m_pageStack[indexToGoTo], false);
	}
	
	public void GotoPage(Page newPage) {
		DoPageTransition(m_pageStack[m_currentPageIndex], newPage, true);
	}
	
	/// <summary>
	/// Locked because it runs both from the UI and from the profiler thread through GotoPage.
	/// Order: the old page's WillExit, the new page's WillEnter, show the page, update the stack
	/// index, then DidExit and DidEnter.
	/// </summary>
	private void DoPageTransition(Page currentPage, Page newPage, bool forward) {
		lock (this) {
			if (newPage is SearchingView)
				Globals.MessageHub.Subscribe<ProfilerStatusChangedMessage>(m_window.OnProfilerStatusChanged);
			else if (currentPage is CustomizingView)
				Globals.MessageHub.Unsubscribe<ProfilerStatusChangedMessage>(m_window.OnProfilerStatusChanged);

			Logging.Log("Transitioning from {0} to {1}...", currentPage, newPage);
			if (currentPage != null)
				currentPage.WillExitPage(forward);
			newPage.WillEnterPage(forward);
			m_window.ShowMainControl(newPage);
			// A page already in the stack only moves the index, so going back keeps later pages. A
			// new page is appended.
			int pageIndex = m_pageStack.IndexOf(newPage);
			if (pageIndex >= 0) {
				m_currentPageIndex = pageIndex;
			} else {
				m_pageStack.Add(newPage);
				m_currentPageIndex = m_pageStack.Count - 1;
			}
			if (currentPage != null)	// currentPage might be null if first transition
				currentPage.DidExitPage(forward);
			newPage.DidEnterPage(forward);
		}
	}

	private void InitializeAppThread() {
		try {
			// A zero-timeout check only decides whether to log that the thread will wait. The wait
			// itself follows.
			if (!_noConflictingAppsEvent.WaitOne(0)) 
			{
				Logging.Log("Found conflicting applications. Waiting to start profiler...");
			}

			_noConflictingAppsEvent.WaitOne();

			Logging.Log("Profiler starting.");

			SystemProfiler.Initialize(new AlertService(m_window), Globals.MessageHub);
		}
		catch (Exception e) {
			// Reporting and logging errors are swallowed so that the failure screen is still
			// shown.
			try {
				PritaVo.Core.Analytics.Client.SendEvents(Event.ForException(e, true, null));
				// If we're here, that's very, very bad. Need to shut down gracefully.
				// First, log the issue
				Logging.Log("--------------------------------");
				Logging.Log("Profiler thread has crashed!\nUnhandled exception.");
				Logging.Log("--------------------------------");
				Logging.Log("Source:");
				Logging.Log("--------------------------------");
				Logging.Log(e.Source);
				Logging.Log("--------------------------------");
				Logging.Log("Message:");
				Logging.Log("--------------------------------");
				Logging.Log(e.Message);
				Logging.Log("--------------------------------");
				Logging.Log("Stack Trace:");
				Logging.Log("--------------------------------");
				Logging.Log(e.StackTrace);
				Logging.Log("--------------------------------");
			}
			catch {
			}
			if (Page.sAutoLoader != null)
				Page.sAutoLoader.Stop();

			string errorMessage = Localizable.GENERIC_FATAL_ERROR;
			if (e is FileNotFoundException) {
				Logging.Log(e.ToString());
				
				errorMessage = Localizable.LIBRARY_LOAD_ERROR;
			}
			var doneView = new DoneView(errorMessage);
			// The transition changes the window's controls, so it runs on the window's thread.
			if (m_window.InvokeRequired) {
				m_window.Invoke(new GotoPageDelegate(GotoPage), doneView);
			}
			else {
				GotoPage(doneView);
			}
		}
	}

	private void PairingLost() {
		var window = new LostPairedMacWindow();
		window.OKButtonClickedEvent += _lostPairedMacWindow_OKButtonClickedEvent;
		m_modalForm = window;
		if (m_window.InvokeRequired) {
			m_window.Invoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), new object[] {m_window, m_modalForm});
		}
		else {
			ShowModalDialogOnWindow(m_window, m_modalForm);
		}
	}

	private void TransferInterrupted() {
		// Locked, with a check for an open dialog, so repeated interruptions show only one
		// reconnect dialog. Nothing is shown once the done page is current.
		lock(this) {
	
			if (m_modalForm != null) {
				return;
			}

			var view = m_pageStack[m_currentPageIndex];

			if (view is DoneView) {
				return;
			}

			var window = new ReconnectingWindow();
			window.CancelButtonClickedEvent += _reconnectingWindow_CancelButtonClickedEvent;
			m_modalForm = window;
			Logging.Log("Showing reconnect modal...");
			if (m_window.InvokeRequired) {
				// BeginInvoke does not wait for the UI thread while this thread holds the lock.
				m_window.BeginInvoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow),
					new object[] {m_window, m_modalForm});
			}
			else {
				ShowModalDialogOnWindow(m_window, m_modalForm);
			}
		}
	}

	private void TransferResumed() {
		// Only the reconnecting dialog goes; any other dialog waits for its own buttons.
		if (!(m_modalForm is ReconnectingWindow)) {
			return;
		}
		Logging.Log("Dismissing reconnect modal...");
		if (m_window.InvokeRequired) {
			m_window.Invoke(new CloseModalDialogDelegate(CloseModalDialog));
		}
		else {
			CloseModalDialog();
		}
	}

	private void UnknownDevice() {
		// Unsubscribes at once so the update dialog can appear only once per run.
		Page.UnknownDeviceEvent -= UnknownDevice;
		var window = new UpdatePCWindow();
		window.UpdateButtonClickedEvent += _updatePCWindow_UpdateButtonClickedEvent;
		window.QuitButtonClickedEvent += _updatePCWindow_QuitButtonClickedEvent;
		m_modalForm = window;
		if (m_window.InvokeRequired) {
			m_window.Invoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow), new object[] {m_window, m_modalForm});
		}
		else {
			ShowModalDialogOnWindow(m_window, m_modalForm);
		}
	}

	private void VersionMismatch() {
		if (m_modalForm != null) {
			return;
		}

		var window = new VersionMismatchWindow();
		window.QuitButtonClickedEvent += _versionMismatchWindow_QuitButtonClickedEvent;
		m_modalForm = window;
		if (m_window.InvokeRequired) {
			m_window.BeginInvoke(new ShowModalDialogDelegate(ShowModalDialogOnWindow),
				new object[] {m_window, m_modalForm});
		}
		else {
			ShowModalDialogOnWindow(m_window, m_modalForm);
		}
	}

	private void LoadUpdatePage() {
		Process.Start("http://www.vendor.example/migrate-to-mac");
	}

	private void ShowModalDialogOnWindow(MainWindow window, Form modalDialog) {
		window.ShowModalDialog(modalDialog);
		// A dialog's Quit closes the window only now that the dialog's loop has ended: Mono
		// ignores a close of the owner while the dialog is up.
		if (!m_shouldWarnOnQuit) {
			window.BeginInvoke(new MethodInvoker(window.Close));
		}
	}

	/// <summary>
	/// Clears m_modalForm so closing and later dialogs are no longer blocked.
	/// Mono leaves the owner of a hidden modal dialog disabled, so the window is enabled again.
	/// A dialog button may have cleared or replaced m_modalForm since TransferResumed looked.
	/// </summary>
	private void CloseModalDialog() {
		if (!(m_modalForm is ReconnectingWindow))
			return;
		m_modalForm.Hide();
		m_modalForm.Dispose();
		m_modalForm = null;
		m_window.Enabled = true;
	}

	private void _updatePCWindow_UpdateButtonClickedEvent(UpdatePCWindow sender) {
		m_modalForm = null;
		sender.UpdateButtonClickedEvent -= _updatePCWindow_UpdateButtonClickedEvent;
		sender.QuitButtonClickedEvent -= _updatePCWindow_QuitButtonClickedEvent;
		sender.Close();
		LoadUpdatePage();
		// The warning is turned off, so the window closes once this dialog has ended and the quit
		// warning does not appear on top of a choice to quit already made.
		m_shouldWarnOnQuit = false;
	}

	private void _updatePCWindow_QuitButtonClickedEvent(UpdatePCWindow sender) {
		m_modalForm = null;
		sender.UpdateButtonClickedEvent -= _updatePCWindow_UpdateButtonClickedEvent;
		sender.QuitButtonClickedEvent -= _updatePCWindow_QuitButtonClickedEvent;
		sender.Close();
		m_shouldWarnOnQuit = false;
	}

	private void _versionMismatchWindow_QuitButtonClickedEvent(VersionMismatchWindow sender) {
		m_modalForm = null;
		sender.QuitButtonClickedEvent -= _versionMismatchWindow_QuitButtonClickedEvent;
		sender.Close();
		m_shouldWarnOnQuit = false;
	}

	private void _lostPairedMacWindow_OKButtonClickedEvent(LostPairedMacWindow sender) {
		m_modalForm = null;
		sender.OKButtonClickedEvent -= _lostPairedMacWindow_OKButtonClickedEvent;
		sender.Close();
	}

	private void _reconnectingWindow_CancelButtonClickedEvent(ReconnectingWindow sender) {
		m_modalForm = null;
		sender.CancelButtonClickedEvent -= _reconnectingWindow_CancelButtonClickedEvent;
		sender.Close();
		Page.sAutoLoader.Stop();
		var doneView = new DoneView(Localizable.USER_CANCELLED);
		GotoPage(doneView);
	}

	private void _warnOnQuitWindow_QuitButtonClickedEvent(WarnOnQuitWindow sender) {
		m_modalForm = null;
		sender.Close();
		m_shouldWarnOnQuit = false;
	}

	private void _warnOnQuitWindow_ResumeButtonClickedEvent(WarnOnQuitWindow sender) {
		m_modalForm = null;
		sender.Close();
	}
} // end MainWindowController class

} // end PritaVo namespace
