/*
 * Base control for the wizard's pages. Each page links to the next through nextPage, forming the
 * chain the controller walks, and its virtual members tell the controller whether to skip it and
 * whether to allow or warn on quit. Pages raise static events that the controller subscribes to,
 * so one handler serves every page.
 */
namespace PritaVo.App {

using System;
using System.Windows.Forms;

using PritaVo.App.Resources;
using PritaVo.Core;
using PritaVo.Core.AutoLoader;

public class Page : UserControl {

	// Static 
	public class AuxiliaryButton {
		public string Title { get; set; }
		public Action ClickAction { get; set; }
	}

	public delegate void AutopilotForwardHandler(object sender, EventArgs e);
	public static event AutopilotForwardHandler AutopilotForwardEvent;
	public delegate void AutopilotBackwardHandler(object sender, EventArgs e);
	public static event AutopilotBackwardHandler AutopilotBackwardEvent;
	public delegate void PairingLostHandler();
	public static event PairingLostHandler PairingLostEvent;
	public delegate void TransferInterruptedHandler();
	public static event TransferInterruptedHandler TransferInterruptedEvent;
	public delegate void TransferResumedHandler();
	public static event TransferResumedHandler TransferResumedEvent;
	public delegate void UnknownDeviceHandler();
	public static event UnknownDeviceHandler UnknownDeviceEvent;
	public delegate void VersionMismatchHandler();
	public static event VersionMismatchHandler VersionMismatchEvent;

	/// <summary>
	/// Shared by all pages and read by the controller, which checks it for null before stopping it
	/// on close.
	/// </summary>
	public static AutoLoaderServer sAutoLoader = null;		//indication we have a connection

	public Page() 
	{
		// Prevent orange outline from showing up around buttons
		TabStop = false; 
	}

	/// <summary>
	/// The static events pass this page as sender and null EventArgs; with no subscriber nothing
	/// happens.
	/// </summary>
	protected void OnAutopilotForward() {
		if (AutopilotForwardEvent != null) {
			AutopilotForwardEvent(this, null);
		}
	}

	protected void OnAutopilotBackward() {
		if (AutopilotBackwardEvent != null) {
			AutopilotBackwardEvent(this, null);
		}
	}

	protected void OnPairingLost() {
		if (PairingLostEvent != null) {
			PairingLostEvent();
		}
	}

	protected void OnTransferInterrupted() {
		if (TransferInterruptedEvent != null) {
			TransferInterruptedEvent();
		}
	}

	protected void OnTransferResumed() {
		if (TransferResumedEvent != null) {
			TransferResumedEvent();
		}
	}

	protected void OnUnknownDevice() {
		if (UnknownDeviceEvent != null) {
			UnknownDeviceEvent();
		}
	}

	protected void OnVersionMismatch() {
		if (VersionMismatchEvent != null) {
			VersionMismatchEvent();
		}
	}

	//Members
	protected Page nextPage = null;

	//Inheritables:
	public virtual string Title() {
		return("Title");
	}

	/// <summary>
	/// Null here ends the wizard: GoForward exits the application when the chain runs out, skipped
	/// pages included.
	/// </summary>
	public virtual Page NextPage() {
		return(nextPage);
	}

	public virtual void SetNextPage(Page newNextPage) {
		nextPage = newNextPage;
	}

	public virtual bool CanGoBack() {
		return(true);
	}

	public virtual bool CanGoForward() {
		return(true);
	}

	/// <summary>
	/// Skipped pages are passed over both forward and backward.
	/// </summary>
	public virtual bool SkipPage() {
		return(false);
	}

	public virtual string GoBackText() {
		return(Localizable.GO_BACK_TITLE);
	}

	public virtual string GoForwardText() {
		return(Localizable.CONTINUE_TITLE);
	}

	public virtual AuxiliaryButton GetAuxiliaryButton(MainWindowController controller) {
		return(null);
	}

	/// <summary>
	/// Returning false cancels the window's closing outright.
	/// </summary>
	public virtual bool AllowQuit() {
		return(true);
	}
	
	public virtual bool ShouldWarnOnQuit() {
		return(false);
	}
	
	/// <summary>
	/// A transition calls WillExit on the old page, WillEnter on the new, shows it, then DidExit
	/// and DidEnter.
	/// </summary>
	public virtual void WillEnterPage(bool forward) {
	}
	
	public virtual void WillExitPage(bool forward) {
	}
	
	public virtual void DidEnterPage(bool forward) {
	}
	
	public virtual void DidExitPage(bool forward)
	{
	}

	/// <summary>
	/// Clearing the reference makes the controller's null checks skip stopping it again on close.
	/// </summary>
	protected void EndSlingShot() {
		sAutoLoader.Stop();
		sAutoLoader = null;
	}

}	// end Page class
}	// end PritaVo namespace
