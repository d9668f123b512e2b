using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;

using TalleNia.TorririxPipes.Messages;
using TalleNia.Util;
using System.Text;
using TalleNia.TorririxPipes;

/*! \file TorririxSession.cs
    \date May 26, 2010

    Contains the TorririxSession class and support classes used to manage active calls.
*/

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// <para>Defines the session management class used to control a particular call type.</para>
    /// <para>The Session object derives from this object, but has differences based on the type of session it is expecting.</para>
    /// <para>An example of this is a telephone session.  The DTMF commands are watched.  This class has seperate functions 
    /// to define what menu should be played, what sequence should be watched in this current state.  The functions reacts with the overriden
    /// classes, so they do not need to be overridden themselves.</para>
    /// </summary>
    public abstract class TorririxSession
    {
        //! The default interval for the session timer.  Controls the resolution of the Session Timeouts.
        const double TIMER_INTERVAL_MS = 50.0;

        
        //! <summary>
        //! Event to notify listeners when the state of the Session changes.
        //! </summary>
        //! 
        public event TorririxSessionStateChangeHandler OnStateChange;

        //! <summary>
        //! User/Employee Pin.
        //! </summary>
        //! 
		public Int32 UserPin { get; set; }

		private byte[] streamingServerId;
		
		public byte[] StreamingServerId
		{
			get { return streamingServerId; }
			set { streamingServerId = value; }
		}
		


        
        /// <summary>
        /// Indexed directly by wave id: id 0 is the first path, and an id at or past the end of
        /// this array throws.
        /// </summary>
        protected String[] customPromptFileLocations = new String[] {"/trident/promptfiles/TONE_KEY",
																	"/trident/promptfiles/TONE_UNKEY",
																	"/trident/promptfiles/PROMPT_GREETING",
		        													"/trident/promptfiles/PROMPT_CONNECTING_PLEASE_WAIT",
		        													"/trident/promptfiles/TONE_440_HZ_250_MS",
		        													"/trident/promptfiles/TONE_CALL_CONNECTED",
		        													"/trident/promptfiles/TONE_CALL_DISCONNECTED",
		        													"/trident/promptfiles/PROMPT_ENTER_CALL_TYPE",
		        													"/trident/promptfiles/PROMPT_ENTER_CALL_TYPE_DETAILS",
		        													"/trident/promptfiles/PROMPT_ENTER_RADIO_ID",
		        													"/trident/promptfiles/PROMPT_ENTER_NUMBER",
		        													"/trident/promptfiles/PROMPT_DIAL_TIME_EXPIRED",
		        													"/trident/promptfiles/PROMPT_CALL_TIME_EXPIRED",
		        													"/trident/promptfiles/PROMPT_GOODBYE",
		        													"/trident/promptfiles/PROMPT_INVALID_NUMBER",
		        													"/trident/promptfiles/PROMPT_RADIO_ID_INVALID",
		        													"/trident/promptfiles/PROMPT_PLEASE_TRY_AGAIN",
		        													"/trident/promptfiles/PROMPT_ENTER_PIN",
		        													"/trident/promptfiles/PROMPT_INVALID_PIN",
		        													"/trident/promptfiles/PROMPT_RADIO_NOT_AVAILABLE",
		        													"/trident/promptfiles/PROMPT_CALL_COMPLETE",
		       	 													"/trident/promptfiles/TONE_TELEPHONE_RING",
		       	 													"/trident/promptfiles/TONE_DEKEY",
        															"/trident/promptfiles/TONE_KEYUP",
		       	 													"/trident/promptfiles/TONE_440_HZ_75_MS"
        															};
		
        //! Tracker for the current state with a StopWatch that tracks the time in the current state.
        StateStopwatch<TorririxSessionState> sessionState = new StateStopwatch<TorririxSessionState>(TorririxSessionState.Idle);

        //! Overall running time of the call session.
        Stopwatch sessionStopwatch = new Stopwatch();

        //! <summary>
        //! An internal XSS generated unique callid that is used to track a call as it makes
        //! its way thru the trident and SO.
        //! </summary>
        public readonly String CallId = System.Guid.NewGuid().ToString();

        //! Debug class to manage the debug messagings.
        private TorririxDebug debug = TorririxDebug.GetInstance();
        
        /// <summary>
        /// Shared controller instance that hands out the pipe transactions used for playback.
        /// </summary>
        protected TorririxController controller = TorririxController.GetInstance();

        //! <summary>
        //! Reason for Session Shutdown.
        //! 
        //! </summary>
        //! 
        public TorririxSessionShutdownReason ShutdownReason = TorririxSessionShutdownReason.NormalShutdown;
		
        //! <summary>
        //! Reason for Session Shutdown.
        //! 
        //! </summary>
        //! 
        public TorririxConfigurationLib.Logging.TorririxCallStatusDescription ShutdownDescription = default(TorririxConfigurationLib.Logging.TorririxCallStatusDescription);
		
		
        //! Main internal timer for the session class.
        private Timer sessionTimer;
        
        /// <summary>
        /// Not used; timer ticks are kept apart by stopping the timer instead.
        /// </summary>
        private Object sessionTimerLock = new object();

        //! <summary>
        //! Default Constructor.
        //! </summary>
        //! 
        public TorririxSession()
        {
            // Started here so SessionRunTimeMs counts from construction until the state reaches
            // Shutdown.
            sessionStopwatch.Restart();

            sessionTimer = new Timer(TIMER_INTERVAL_MS);
            sessionTimer.Elapsed += new ElapsedEventHandler(DoSessionTimer);
            
            sessionTimer.Start();
        }
        
        private void DoSessionTimer(object sender, ElapsedEventArgs args)
        {            
            // Stopped before the override runs, so a slow tick cannot overlap the next one on
            // another thread pool thread.
            sessionTimer.Stop();
            
            OnSessionTimer(sender,args);
            
            // Restarted only while the session is live; a switch to Shutdown during the tick ends
            // the ticks.
            if (sessionState != TorririxSessionState.Shutdown)
            {
                sessionTimer.Start();
            }
        }
        //! <summary>
        //! Override for the session timer.  Called at an interval determined by the TIMER_INTERVAL_MS value.
        //! <para>Default resolution for the timer is 50ms.</para> 
        //! </summary>
        //! <param name="sender">Sender of the timer event.</param>
        //! <param name="args">Elapsed Event Args.</param>
        protected abstract void OnSessionTimer(
            Object sender,
            ElapsedEventArgs args);






        //! <summary>
        //! Main Session State.
        //! </summary>
        //! 
        public virtual TorririxSessionState State
        {
            get { return sessionState.Value; }
            set
            {
                if (debug[TalleNia.Util.DebugLvl.TORRIRIX_CLP])
                {
                    // Logs the old and new value before the change is applied.
                    debug.LogClpLine("unknown", CallId, TorririxConfigurationLib.TorririxCallType.Unknown, "Session State Change {0} to {1}", sessionState.Value, value);
                }

                sessionState.Value = value;

                // Shutdown halts the run time and detaches the tick handler; the timer can still
                // be holding a tick in progress.
                if (sessionState == TorririxSessionState.Shutdown)
                {
                    sessionStopwatch.Stop();
                    sessionTimer.Stop();
                    // Removing a fresh delegate works because delegates to the same method and
                    // target compare equal.
                    sessionTimer.Elapsed -= new ElapsedEventHandler(DoSessionTimer);
                }

                // Listeners are raised after the stopwatch and timer are stopped, so they see the
                // final run time.
                if (OnStateChange != null)
                {
                    OnStateChange(this.sessionState.Value, this);
                }
            }
        }

        //! Returns the number of milliseconds that the session has been running.
        public long SessionRunTimeMs { get { return sessionStopwatch.ElapsedMilliseconds; } }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(" Call ID:");
            result.Append(this.CallId);
            result.Append(" State:");
            result.Append(this.State);

            // Reason and description are added only once the session has shut down.
            if (this.State == TorririxSessionState.Shutdown)
            {
                result.Append(" Shutdown Reason:");
                result.Append(this.ShutdownReason);
                result.Append(" Shutdown Description:");
                result.Append(this.ShutdownDescription);
            }

            return result.ToString();

        }
        
        /// <summary>
        /// Blocks the calling thread until the server reports playback is done, refuses the
        /// request, or 10 s pass.
        /// </summary>
        public virtual void BlockPlayWave(UInt32 waveId)
        {
			// With no server id nothing is sent, and the call returns at once.
			if (StreamingServerId != null)
			{
				TorririxNamedPipeServer.TorririxNpsTransaction xt;
				TorririxStreamingServerMessage outMsg = null;
				
				// A prompt file on disk is played as a file message; otherwise the server's
				// built-in wave with the same id is used.
				if(System.IO.File.Exists(customPromptFileLocations[waveId]))
				{
					outMsg = new XssPlayWaveFile();
					((XssPlayWaveFile)outMsg).ServerId = StreamingServerId;
					((XssPlayWaveFile)outMsg).WaveId = waveId;
					((XssPlayWaveFile)outMsg).PlayDirection = TorririxStreamingServerMessage.WAV_DIR_PHONE;
				}
				else
				{
					outMsg = new XssPlayWave();
					((XssPlayWave)outMsg).ServerId = StreamingServerId;
					((XssPlayWave)outMsg).WaveId = waveId;
					((XssPlayWave)outMsg).PlayDirection = TorririxStreamingServerMessage.WAV_DIR_PHONE;
				}
				xt = controller.GetStreamingServerTransaction();
				// Accepts either a send-buffer-dry event for this server, which means playback
				// ended, or a Nak that carries this request's MessageId.
				xt.CustomMsgValidation += (msg) =>
				{
					bool handled = false;
					
					if (msg.OpCode == XssEvent.OP_CODE)
					{
						if (((XssEvent)msg).EventType == XssEventType.SendBufferDry &&
							((XssEvent)msg).ServerId.SequenceEqual(StreamingServerId))
						{
							handled = true;
						}
					}
					if (msg.MessageId == outMsg.MessageId)
					{
						if (msg.OpCode == XssNak.OP_CODE)
						{
							handled = true;
						}
					}
					
	                return handled;
				};
				// Caps the wait so a lost event cannot hold the caller indefinitely.
				xt.TimeoutMs = 10000;
				xt.SendWait(outMsg);
			}
	        
        }


    }
}
