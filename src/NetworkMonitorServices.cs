/*
 * Polls network availability on a timer and raises static events only when the state changes
 * between connected and disconnected. StartNetworkMonitor records the current state and starts
 * polling. timer_Elapsed compares each new reading with that stored flag. StopNetworkMonitor tears
 * the timer down so that polling can be started again.
 */
using System.Net.NetworkInformation;
using System.Timers;

namespace ObraRo
{
    public class NetworkMonitorServices
    {
        public delegate void NetworkEventDeleg();

        public static event NetworkEventDeleg NetworkConnectionMade;

        public static event NetworkEventDeleg NetworkConnectionLost;

        public static bool IsNetworkConnected { get { return NetworkInterface.GetIsNetworkAvailable(); } }

        static double interval = 1000 * 15; // 15 seconds
        static Timer timer;
        /// <summary>
        /// Holds the last observed state, which is set at start so that the state already present
        /// then raises no event.
        /// </summary>
        static bool networkConnected;

        /// <summary>
        /// start monitoring for network outages every 15 seconds.
        /// when event occurs some work will have to be done to ensure the program recognizes this as
        /// valid Internet connectivity.
        /// </summary>
        public static void StartNetworkMonitor()
        {
            if (timer == null)
            {
                networkConnected = IsNetworkConnected;
                timer = new Timer(interval);
                timer.AutoReset = true;
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so both events fire
                // there and not on the UI thread.
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
            }
        }

        /// <summary>
        /// stop monitoring for network outages
        /// </summary>
        public static void StopNetworkMonitor()
        {
            if (timer != null)
            {
                // A new delegate for the same static method compares equal, so this removes the
                // handler that was added at start.
                timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }

        static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool connectedNow = IsNetworkConnected;
            if (connectedNow && !networkConnected) 
            {
                networkConnected = true;
                if (NetworkConnectionMade != null)
                {
                    NetworkConnectionMade();
                }
            }
            else if (!connectedNow && networkConnected)
            {
                networkConnected = false;
                if (NetworkConnectionLost != null)
                {
                    NetworkConnectionLost();
                }
            }
        }
    }
}
