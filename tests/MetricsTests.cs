// Metrics: MetricManager batches what is added and sends it through ServerRequestManager to the server stand-in.
using System;
using System.Net;
using System.Net.Sockets;
using DRAVATRO;
using UnityEngine;
using Xunit;

namespace DRAVATRO.Tests
{
    public class MetricsTests : GameScene
    {
        static int FreePort()
        {
            var l_Listener = new TcpListener(IPAddress.Loopback, 0);
            l_Listener.Start();
            int l_Port = ((IPEndPoint)l_Listener.LocalEndpoint).Port;
            l_Listener.Stop();
            return l_Port;
        }

        /// <summary>
        /// Clearing the address keeps it from reaching the next test, which expects none to be set.
        /// </summary>
        public override void Dispose()
        {
            System.Environment.SetEnvironmentVariable("DRAVATRO_SERVER_ADDRESS", null);
            base.Dispose();
        }

        [Fact]
        public void DueBatch_ReachesTheServerAndLeavesTheQueue()
        {
            int l_Port = FreePort();
            using var l_Server = new StandInProcess("metricsserver", "MetricsServer.dll", l_Port.ToString());
            System.Environment.SetEnvironmentVariable("DRAVATRO_SERVER_ADDRESS", "http://127.0.0.1:" + l_Port);
            MetricManager l_Metrics = MetricManager.Instance;
            Run(121f, 1f);  // the first batch is due 120 s after start, with at least 3 metrics

            // Two metrics stay queued (UnsentCount 2). The third makes the batch of three that is
            // already due, so the queue empties on that call.
            Assert.True(l_Metrics.AddMetric(ValnorexMetricIDs.NONE, false, 1));
            Assert.True(l_Metrics.AddMetric(ValnorexMetricIDs.NONE, false, 2));
            Assert.Equal(2, l_Metrics.UnsentCount);
            Assert.True(l_Metrics.AddMetric(ValnorexMetricIDs.NONE, true, 10, 11, 12, 13, 14));
            Assert.Equal(0, l_Metrics.UnsentCount);

            // The server must log one POST of 3 items, one of them carrying 13 and 14, the third
            // metric's last two values, as a7 and a8.
            Assert.True(l_Server.WaitFor(l => l.Exists(s => s.StartsWith("POST /metric: 3 item(s)") && s.Contains("\"a7\":13,\"a8\":14"))), l_Server.Output);
        }

        [Fact]
        public void WithoutAnAddress_NothingIsQueued()
        {
            // With no server address in the environment, AddMetric returns false and queues
            // nothing.
            Assert.False(MetricManager.Instance.AddMetric(ValnorexMetricIDs.NONE, false, 1));
            Assert.Equal(0, MetricManager.Instance.UnsentCount);
        }
    }
}
