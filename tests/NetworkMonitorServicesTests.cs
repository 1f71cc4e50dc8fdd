using System.Reflection;
using System.Threading;
using Xunit;

namespace ObraRo.Tests
{
    public class NetworkMonitorServicesTests
    {
        [Fact]
        public void UnchangedStateRaisesNoEventUntilStopped()
        {
            int events = 0;
            // Interlocked, as the events may be raised on the timer's thread.
            NetworkMonitorServices.NetworkEventDeleg count = delegate { Interlocked.Increment(ref events); };
            NetworkMonitorServices.NetworkConnectionMade += count;
            NetworkMonitorServices.NetworkConnectionLost += count;
            // The private static field is found by name, so renaming it breaks this test.
            FieldInfo timer = typeof(NetworkMonitorServices).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                NetworkMonitorServices.StartNetworkMonitor();
                Assert.NotNull(timer.GetValue(null));
                // The network state should not change during this wait, so neither event may fire.
                Thread.Sleep(16000);
                Assert.Equal(0, events);
            }
            finally
            {
                NetworkMonitorServices.StopNetworkMonitor();
                NetworkMonitorServices.NetworkConnectionMade -= count;
                NetworkMonitorServices.NetworkConnectionLost -= count;
            }
            // Stopping sets the timer back to null.
            Assert.Null(timer.GetValue(null));
        }
    }
}
