/*
 * Starts the monitor service by calling its non-public OnStart through reflection and captures its
 * trace output with a listener that queues only lines starting with "[GLMON]". The test then waits
 * on that queue with timeouts long enough to outlast the polling thread's first sleep. It reads
 * the thread from a private field so that the finally block can remove the listener and abort the
 * thread whatever the assertions do.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Enterprise.Tests
{
    public class MonitorServiceTests
    {
        class Lines : TraceListener
        {
            public readonly BlockingCollection<string> Seen = new BlockingCollection<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { if (message.StartsWith("[GLMON]")) Seen.Add(message); }
        }

        // A2: OnStart starts the polling thread; after its two-minute sleep it polls the
        // namespace and quota endpoints and traces each result.
        [Fact]
        public void StartedServicePollsAndTraces()
        {
            var lines = new Lines();
            Trace.Listeners.Add(lines);
            var service = new TorleTor.Service1();
            typeof(TorleTor.Service1).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(service, new object[] { new string[0] });
            var thread = (Thread)typeof(TorleTor.Service1)
                .GetField("m_MonitorThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
            try
            {
                string first = null, last = null;
                // 200 seconds outlasts the two-minute sleep, and TryTake returns false on timeout,
                // so the test fails instead of hanging.
                Assert.True(lines.Seen.TryTake(out first, TimeSpan.FromSeconds(200)));
                Assert.StartsWith("[GLMON]", first);
                Assert.Contains("8080", first + lines.Seen.Take());
                // Skips traced results until one mentions quota; a 60-second gap ends the loop
                // with last null, which fails the next assertion.
                while (lines.Seen.TryTake(out last, TimeSpan.FromSeconds(60)) && !last.Contains("quota")) { }
                Assert.Contains("polling result quota", last);
            }
            finally
            {
                Trace.Listeners.Remove(lines);
                thread.Abort();
            }
        }
    }
}
