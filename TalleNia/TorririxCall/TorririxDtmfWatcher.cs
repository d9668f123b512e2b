using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Timers;

/*! \file TorririxDtmfWatcher.cs
    \date Apr 16, 2010

    Helper class used to watch and maintain state for DTMF input.
*/

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// Helper class that watches over DTMF inputs in the session layer.
    /// <para>
    /// Checks to see if the current input matchs the coniguration file for the incomming
    /// DTMF.  Also tracks hold down time of the DTMF to detmine what the potential valid
    /// inputs should be for the current sequence/menu item.
    /// </para>
    /// </summary>
    public class TorririxDtmfWatcher
    {
        //! The amount of time in milliseconds to determine if a key press is a hold down event.
        const int LONG_KEYPRESS_MS = 750;
        /// <summary>
        /// Gap allowed between releasing one key of the sequence and pressing the next; when it
        /// runs out, matching starts over from the first entry.
        /// </summary>
        const int INTER_DIGIT_TIMEOUT_MS = 1000;


        //! Debug object for getting debug settings set in the configuration file. 
        Util.TorririxDebug debug = Util.TorririxDebug.GetInstance();

        //! The current button that is being watched for a match to the current dtmf button press.
        TorririxConfigurationLib.XssTelephoneEvents curbutton = TorririxConfigurationLib.XssTelephoneEvents.KEYPAD_UNKNOWN_KEY;

        //! Tracks the hold down time of the current button to determine a long vs. short key press.
        Stopwatch buttonDownTimer = new Stopwatch();

        //! Tracks the current position in the list of dtmf inputs to watch for an event.
        int trackingButtonIdx = 0;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the reset and a key
        /// event both lock the timer.
        /// </summary>
        Timer interdigitTimer = new Timer(INTER_DIGIT_TIMEOUT_MS);

        //! The list of dtmf inputs to watch for.  Is a Trident specific version of what is
        //! recieved from the XSS thru the StreamingServerRouter
        public List<TorririxConfigurationLib.TorririxDtmfButtonPress> WatchSequence = new List<TorririxConfigurationLib.TorririxDtmfButtonPress>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TorririxDtmfWatcher()
        {
            // Start() is only called after a partial match, so this handler fires only when the
            // caller stops mid-sequence.
            interdigitTimer.Elapsed += (sender, args) => OnTimerReset();
        }

        /// <summary>
        /// Watches for the given sequence of key presses.
        /// </summary>
        /// <param name="watchSeq"><see cref="TorririxConfigurationLib.TorririxDtmfButtonPress" /> input sequence that needs to be matched.</param>
        public TorririxDtmfWatcher(List<TorririxConfigurationLib.TorririxDtmfButtonPress> watchSeq)
            : this()
        {
            // The list is kept by reference, not copied, so later changes by the caller alter what
            // this watcher matches.
            WatchSequence = watchSeq;
        }

        
        /// <summary>
        /// Called when a button is pressed or released from the XSS.
        /// </summary>
        /// <param name="button">The <a href="P_TalleNia_TorririxConfigurationLib_XssTelephoneEvents.htm">XssTelephoneEvents</a> received from the XSS.</param>
        /// <param name="ev">DTMF Press event (start, end) to determine when the button was pressed down and when the button was released.</param>
        /// <returns>True if the <paramref name="button"/> press matched the current input sequence.</returns>
        public bool HandleButtonEvent(
            TorririxConfigurationLib.XssTelephoneEvents button,
            DtmfPressEventType ev)
        {
            bool matched = false;
            TorririxConfigurationLib.TorririxDtmfButtonPress p;
            // The timer's reset takes the same lock, so it never runs in the middle of a key event
            lock (interdigitTimer)
            if (ev == DtmfPressEventType.Start)
            {
                if (debug[Util.DebugLvl.TORRIRIX_DTE])
                {
                    debug.LogLine(Util.DebugLvl.TORRIRIX_DTE, "DTMF Key Down:{0}", button);
                }

                curbutton = button;
                
                // Hold time is measured from key-down to key-up; at or over 750 ms counts as Long,
                // so a press of exactly 750 ms is Long.
                buttonDownTimer.Restart();

                // A new key arrived inside the gap, so the pending timeout must not reset the
                // index while this key is still held.
                interdigitTimer.Stop();
            }
            else if (ev == DtmfPressEventType.End)
            {
                // Create a temp button press to compare against.
                p = new TorririxConfigurationLib.TorririxDtmfButtonPress();
                p.Button = button;
                // Key-up with no earlier key-down measures from the last restart (or zero if never
                // started), which gives Short.
                p.Length = buttonDownTimer.ElapsedMilliseconds >= LONG_KEYPRESS_MS ?
                    TorririxConfigurationLib.DtmfButtonPressLength.Long :
                    TorririxConfigurationLib.DtmfButtonPressLength.Short;

                if (debug[Util.DebugLvl.TORRIRIX_DTE])
                {
                    debug.LogLine(Util.DebugLvl.TORRIRIX_DTE, "DTMF Key Up:{0}-{1}", p.Button, p.Length);
                }

                // An empty WatchSequence makes this index out of range; the list must hold at
                // least one entry.
                if (p.Equals(WatchSequence[trackingButtonIdx]))
                {
                    // Increment the tracking index to check the next button press
                    // in the sequence.
                    trackingButtonIdx++;

                    // If the tracking index matches the size of the WatchSquence, then we have a match.
                    if (trackingButtonIdx == WatchSequence.Count)
                    {
                        if (debug[Util.DebugLvl.TORRIRIX_DTE])
                        {
                            debug.LogLine(Util.DebugLvl.TORRIRIX_DTE, "DTMF Seqence Match!");
                        }

                        // A full match resets to the start with the timer left stopped, so the
                        // same sequence can match again from its first key.
                        matched = true;
                        // end of list match, reset the index tracker.
                        trackingButtonIdx = 0;
                    }
                    else
                    {
                        if (debug[Util.DebugLvl.TORRIRIX_DTE])
                        {
                            debug.LogLine(Util.DebugLvl.TORRIRIX_DTE, "DTMF button match looking for next button.");
                        }

                        // Restarted only after a partial match; if no key-down arrives within 1000
                        // ms, OnTimerReset clears the progress.
                        interdigitTimer.Start();
                    }
                }
                else
                {
                    // Reset the current button watch list, because we failed to find a match.
                    
                    trackingButtonIdx = 0;
                    // The press that broke the sequence may start it again
                    if (p.Equals(WatchSequence[0]))
                    {
                        trackingButtonIdx = 1;
                        interdigitTimer.Start();
                    }
                }
            }

            return matched;
        }

        /// <summary>
        /// Runs on the timer thread and only clears progress; it never raises a match.
        /// </summary>
        void OnTimerReset()
        {
            if (debug[Util.DebugLvl.TORRIRIX_DTE])
            {
                debug.LogLine(Util.DebugLvl.TORRIRIX_DTE, "DTMF interdigit timeout reset.");
            }

            lock (interdigitTimer)
            {
                // A key pressed since the timeout fired has stopped the timer and keeps its progress
                if (!interdigitTimer.Enabled)
                {
                    return;
                }
                // Stopped so that a single timeout does not keep firing on later intervals.
                interdigitTimer.Stop();

                trackingButtonIdx = 0;
            }
        }
    }
}
