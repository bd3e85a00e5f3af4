/*
 * Shows a running migration's progress by listening to auto-loader events while the page is
 * displayed. WillEnterPage attaches the handlers. Each status dictionary either ends the run, when
 * it holds a "fatal", "cancelled" or "finished" key, or carries progress that is marshalled to the
 * UI thread and shown on the bar and labels. An ending dictionary goes to the done page, the
 * handlers are detached, the loader and MAPI cache are shut down, and the page advances by itself.
 * Fatal-error events join that same path.
 */
using System;
using System.Collections.Generic;
using PritaVo.App.Properties;
using PritaVo.App.Resources;
using PritaVo.Analytics;
using PritaVo.Core;
using PritaVo.Core.AutoLoader;
using SMUtilities;

namespace PritaVo.App
{
    public class MigratingView: Page
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label StatusMessageLabel;
        private System.Windows.Forms.ProgressBar ProgressBar;
        private System.Windows.Forms.Label TimeRemainingLabel;

        delegate void StatusUpdateMainDelegate(Dictionary<string, object> dictionary);
        
        public MigratingView()
        {
            // The done page is created up front so the status handler can give it the final result
            // before navigating to it.
            this.nextPage = new DoneView();

            InitializeComponent();
        }

		public override string Title()
		{
			return Localizable.MIGRATING;
		}

        /// <summary>
        /// Both navigation buttons stay disabled, and the page moves on through the autopilot step
        /// taken when an ending status arrives.
        /// </summary>
        public override bool CanGoForward()
        {
            return false;
        }

        public override bool CanGoBack()
        {
            return false;
        }

        public override bool ShouldWarnOnQuit()
        {
            return true;
        }

        public override void WillEnterPage(bool forward)
        {
            sAutoLoader.AutoLoaderStatusUpdateEvent += new AutoLoaderServer.AutoLoaderStatusUpdateHandler(server_StatusUpdate);

            sAutoLoader.AutoLoaderReconnectingEvent += new AutoLoaderServer.AutoLoaderReconnectingHandler(server_ReconnectingEvent);
            sAutoLoader.AutoLoaderReconnectedEvent += new AutoLoaderServer.AutoLoaderReconnectedHandler(server_ReconnectedEvent);
            sAutoLoader.AutoLoaderFatalErrorEvent += new AutoLoaderServer.AutoLoaderFatalErrorHandler(server_FatalErrorEvent);
        }

        void server_StatusUpdate(object sender, Dictionary<string, object> dictionary)
        {
            // Only the presence of these keys matters, not their values, so a dictionary holding {
            // "fatal", false } still ends the run.
            bool cancelled = dictionary.ContainsKey("cancelled");
            bool finished = dictionary.ContainsKey("finished");
            bool fatal = dictionary.ContainsKey("fatal");

            if (fatal || cancelled || finished)
            {
                ((DoneView)nextPage).SetResult(fatal, cancelled, finished, dictionary);
                
                // Removing a freshly built delegate works because delegates compare equal by
                // target and method, so later events no longer reach this page.
                sAutoLoader.AutoLoaderReconnectingEvent -= new AutoLoaderServer.AutoLoaderReconnectingHandler(server_ReconnectingEvent);
                sAutoLoader.AutoLoaderReconnectedEvent -= new AutoLoaderServer.AutoLoaderReconnectedHandler(server_ReconnectedEvent);
                sAutoLoader.AutoLoaderStatusUpdateEvent -= new AutoLoaderServer.AutoLoaderStatusUpdateHandler(server_StatusUpdate);
                sAutoLoader.AutoLoaderFatalErrorEvent -= new AutoLoaderServer.AutoLoaderFatalErrorHandler(server_FatalErrorEvent);

                try
                {
                    // A failure while stopping is logged and swallowed so the page still advances
                    // to the result.
                    sAutoLoader.Stop();
                    SMOutlookSupport.OutlookMessageCache.CloseMAPI();
                }
                catch (Exception e)
                {
                    Logging.Log("Exception thrown while stopping networking: {0}", e);
                }

                OnTransferResumed();
                OnAutopilotForward();
                return;
            }
            else
            {
                StatusUpdate(dictionary);
            }
        }

        internal void StatusUpdate(Dictionary<string, object> dictionary)
		{
            // Invoke runs StatusUpdateMain on the control's thread and blocks until it returns, so
            // events raised on another thread can touch the controls.
            if (InvokeRequired)
            {
                Invoke(new StatusUpdateMainDelegate(StatusUpdateMain), dictionary);
            }
            else
            {
                StatusUpdateMain(dictionary);
            }
		}

        private void StatusUpdateMain(Dictionary<string, object> dictionary)
        {
            if (dictionary.ContainsKey("percentComplete"))
			{
                double percentComplete = Convert.ToDouble(dictionary["percentComplete"]);
                // Any multiple of 100, including 0 and 100, shows an indeterminate marquee. For
                // 42.7 the bar becomes continuous with value 42, and negative values leave the bar
                // unchanged.
                if (percentComplete % 100 == 0)
                {
                    this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                }
                else if (percentComplete > 0)
                {
                    this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
                    this.ProgressBar.Value = (int)(percentComplete % 101);
                }
			}
            if (dictionary.ContainsKey("statusKey"))
			{
				// The key names a string in the core resource table, which is used as a format
				// pattern when arguments are supplied.
				string statusKey = (string)dictionary["statusKey"];
				string message = PritaVo.Core.Resources.Localizable.ResourceManager.GetString(statusKey);
				if (dictionary.ContainsKey("arguments"))
				{
					object[] args = (object[])dictionary["arguments"];
					
					for (int i = 0; i < args.Length; ++i)
				    {
				    	// Boxed long arguments are read as component IDs and replaced in place
				    	// with that component's name from the current profile; other arguments
				    	// pass through unchanged.
				    	if (args[i] is long)
				    	{
				    		int componentID = Convert.ToInt32(args[i]);
				    		Component currentComponent = SystemProfiler.GetCurrentProfile().ComponentWithID(componentID);
				    		
				    		args[i] = currentComponent.Name();
				    	}
				    }
					message = String.Format(message, args);
				}
				
				this.StatusMessageLabel.Text = message;
			}
            if (dictionary.ContainsKey("minutesRemaining"))
            {
                long minutesRemaining = Convert.ToInt64(dictionary["minutesRemaining"]);
                // Zero or negative estimates leave the previous text in place.
                if (minutesRemaining > 0)
                {
                    this.TimeRemainingLabel.Text = TimeRemainingStringFromMinutes(minutesRemaining);
                }
            }
        }

        private string TimeRemainingStringFromMinutes(long minutesRemaining)
		{
			// An exact 1 picks the singular form. For example, 125 gives 2 hours and 5 minutes
			// from the plural formats, and 61 gives HOUR and MINUTE. Under an hour, 2 or more uses
			// the count form and 1 uses the about-a-minute text.
			long hoursFormatted = minutesRemaining / 60;
			long minutesFormatted = minutesRemaining % 60;
			if (hoursFormatted > 0)
			{
				return String.Format(
				    Localizable.ABOUT_HOURX_MINUTEX_REMAINING,
				    hoursFormatted == 1 ? Localizable.HOUR : String.Format(Localizable.HOURS, hoursFormatted),
				    minutesFormatted == 1 ? Localizable.MINUTE : String.Format(Localizable.MINUTES, minutesFormatted));
			}
			if (minutesFormatted > 1)
			{
				return String.Format(Localizable.ABOUT_MINUTES_REMAINING, minutesFormatted);
			}
			return Localizable.ABOUT_A_MIN_REMAINING;
		}

		void server_ReconnectingEvent(object sender)
        {
            // Signal that we are reconnecting
            OnTransferInterrupted();
		}

        void server_ReconnectedEvent(object sender)
        {
            // Signal that we are reconnected
            OnTransferResumed();
        }

        /// <summary>
        /// Builds a dictionary that holds only "fatal", so the error takes the same shutdown and
        /// hand-off path as a reported fatal status.
        /// </summary>
        void server_FatalErrorEvent(object sender, Exception e)
        {
            Logging.Log("Slingshot fatal error: {0}", e);
            server_StatusUpdate(sender, new Dictionary<string, object>() { { "fatal", true } });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MigratingView));
            this.StatusMessageLabel = new System.Windows.Forms.Label();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.TimeRemainingLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // StatusMessageLabel
            // 
            resources.ApplyResources(this.StatusMessageLabel, "StatusMessageLabel");
            this.StatusMessageLabel.Name = "StatusMessageLabel";
            // 
            // ProgressBar
            // 
            resources.ApplyResources(this.ProgressBar, "ProgressBar");
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // TimeRemainingLabel
            // 
            resources.ApplyResources(this.TimeRemainingLabel, "TimeRemainingLabel");
            this.TimeRemainingLabel.Name = "TimeRemainingLabel";
            // 
            // MigratingView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.StatusMessageLabel);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.TimeRemainingLabel);
            this.Name = "MigratingView";
            this.ResumeLayout(false);
        }
    }
}
