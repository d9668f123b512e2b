/*
 * Holds one user session and marks it unauthenticated after 20 minutes without a ResetTimeout
 * call, then raises SessionExpired. The timer is set up at construction but only starts on the
 * first ResetTimeout.
 */
using System;
using System.Timers;

namespace TorririxConfigurationLib.Logging
{
    public class TorririxUserAccount
    {
        public bool Authenticated = false;
        public string SessionId = string.Empty;
        public DateTime LastCheckIn = DateTime.UtcNow;
        public string User = string.Empty;
        public string EndPoint = string.Empty;

        public delegate void SessionExpiredDelegate(TorririxUserAccount session);
        public event SessionExpiredDelegate SessionExpired;

        private Timer sessionTimer = new Timer();

        public TorririxUserAccount()
        {
            SetUpSessionTimer();
        }

        public TorririxUserAccount(string sessionId)
        {
            SessionId = sessionId;
            SetUpSessionTimer();
        }

        private void SetUpSessionTimer()
        {
            // 20 minutes
            sessionTimer.Interval = 20 * 60 * 1000;
            sessionTimer.Elapsed += new ElapsedEventHandler(OnSessionTimer);
        }

        public void ResetTimeout()
        {
            //stop and start again to reset timer.
            sessionTimer.Stop();
            // Stopping before starting restarts the full interval, so each call moves expiry to 20
            // minutes after now.
            sessionTimer.Start();
        }

        private void OnSessionTimer(object sender, ElapsedEventArgs args)
        {
            sessionTimer.Stop();
            // With the handler detached, later ResetTimeout calls no longer lead to expiry. The
            // handler runs on a timer thread, so SessionExpired subscribers run there as well.
            sessionTimer.Elapsed -= new ElapsedEventHandler(OnSessionTimer);
            Authenticated = false;
            if (SessionExpired != null)
            {
                SessionExpired(this);
            }
        }

    }
}
