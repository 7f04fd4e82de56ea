/*
 * Tests the node manager's side of agent connections. Each test builds a CloudAgent aimed at the
 * shared GladCloudNodeMgr and does the handshake through Connected. It then drives the registered
 * GladCloudNode with single and multi-packet requests, pings and disconnects. The manager is
 * static, so every test in the class uses the same instance and port. Tests stay apart because
 * each instance gets a fresh node id and a fresh temporary root folder, which Dispose removes.
 * Request bodies are text commands the agent serves from that root, and Text reads the answers
 * back as UTF-8.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudProxy;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// H4, 018's cloud-proxy node connections: a node manager started in the test process on a free
    /// port (the localstor app starts the one on RelayServer's), reached by the agent stand-in
    /// (stubs/CloudAgent) serving a temporary folder. Meters go to the database scripts/start.sh starts.
    /// </summary>
    public class CloudNodeTests : IDisposable
    {
        /// <summary>
        /// Built with port 0 here; agents connect to Mgr.Port, the port the manager actually
        /// listens on.
        /// </summary>
        static readonly GladCloudNodeMgr Mgr = new GladCloudNodeMgr(0);
        const CloudCommand Request = (CloudCommand)100;   // any command the node takes as a request

        /// <summary>
        /// Made in the field initializer, so the folder exists before any agent is built. xUnit
        /// makes a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it recursively along with whatever the agent wrote into it.
        /// </summary>
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cloudagent-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// A new node id for each test; since Mgr is shared, a reused id would find another test's
        /// node or its saved meter.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString();

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Each call opens a new connection to the shared manager; callers dispose the agent, which
        /// closes it, as the last test relies on.
        /// </summary>
        CloudAgent Agent() => new CloudAgent("127.0.0.1", Mgr.Port, root);

        /// <summary>
        /// A handshake that does not answer "200 Ok" fails the test here. Otherwise the node the
        /// manager registered under id is returned.
        /// </summary>
        GladCloudNode Connected(CloudAgent agent, string synced = "0")
        {
            Assert.Equal("200 Ok", agent.Connect(id, "token-1", "proxy-a", "user-1", synced, "1"));
            return Mgr.GetCloudNode(id);
        }

        /// <summary>
        /// A response with a null body reads as the empty string instead of throwing.
        /// </summary>
        static string Text(GladCloudResponse r) => Encoding.UTF8.GetString(r.m_Resp ?? new byte[0]);

        [Fact]
        public void H4_HandshakeRegistersAndABadOneIsRefused()
        {
            using (var agent = Agent())
            {
                // Passing "1" as the synced value shows up as node.Synced being true.
                GladCloudNode node = Connected(agent, "1");
                Assert.Equal(CloudNodeStatus.NODE_STATUS_CONNECTED, node.Status);
                Assert.Equal(new[] { "token-1", "proxy-a", "user-1" }, new[] { node.Token, node.NodeName, node.UserId });
                Assert.True(node.Synced && node.SupportADS);
            }
            using (var bad = Agent())
            {
                // A handshake with only two values is answered 400, and no node is registered
                // under that id.
                Assert.Equal("400 Bad Parameter", bad.Connect(id + "x", "token-only"));
                Assert.Null(Mgr.GetCloudNode(id + "x"));
            }
        }

        /// <summary>
        /// Only the handshake reply is checked: that node lives in the app's own manager, not in
        /// Mgr, so GetCloudNode cannot see it.
        /// </summary>
        [Fact]
        public void H4_TheLocalstorAppsRelayAcceptsAnAgent()
        {
            // scripts/start.sh starts the localstor app, whose start opens the RelayServer port (8888).
            using (var agent = new CloudAgent("127.0.0.1", 8888, root))
                Assert.Equal("200 Ok", agent.Connect(id, "token-1", "proxy-a", "user-1", "0", "1"));
        }

        [Fact]
        public void H4_RequestsAnsweredThroughTheAgentAndAbort()
        {
            // The agent serves paths relative to root, so "GET /a.txt" reads this file.
            File.WriteAllText(Path.Combine(root, "a.txt"), "on premise");
            using (var agent = Agent())
            {
                GladCloudNode node = Connected(agent);
                GladCloudResponse r = node.SendRequestAndGetResponse(Request, CloudRetCode.RESULT_SUCCESS, "GET /a.txt", null);
                Assert.Equal(CloudRetCode.RESULT_SUCCESS, r.m_RetCode);
                Assert.Equal("on premise", Text(r));
                // The byte-array overload works the same as the string one; a missing file comes
                // back as RESULT_BAD_PARA with the agent's "404 Not Found" as the body.
                r = node.SendRequestAndGetResponse(Request, CloudRetCode.RESULT_SUCCESS, Encoding.UTF8.GetBytes("GET /none.txt"), null);
                Assert.Equal(CloudRetCode.RESULT_BAD_PARA, r.m_RetCode);
                Assert.Equal("404 Not Found", Text(r));

                // multi-packet request: Begin, Continue with each part, an empty part ends it
                PendingRequest up = node.BeginRequest(Request, CloudRetCode.RESULT_SUCCESS, Encoding.UTF8.GetBytes("PUT /b.txt"), null);
                // The trailing empty part ends the upload. Only after it does
                // EndRequestAndGetResponse return 201, and the file then holds both parts joined.
                foreach (string part in new[] { "two ", "parts", "" })
                    Assert.Equal(CloudRetCode.RESULT_SUCCESS, node.ContinueRequest(up, Encoding.UTF8.GetBytes(part)));
                Assert.Equal("201 Created", Text(node.EndRequestAndGetResponse(up)));
                Assert.Equal("two parts", File.ReadAllText(Path.Combine(root, "b.txt")));

                // the agent aborts a request it cannot serve: the waiter wakes, later parts are refused
                PendingRequest bad = node.BeginRequest(Request, CloudRetCode.RESULT_SUCCESS, Encoding.UTF8.GetBytes("PUT /no/such/dir.txt"), null);
                // A PUT into a folder that does not exist under root is aborted by the agent. End
                // returns RESULT_ABORTED instead of blocking, and a later Continue on the same
                // request is refused with the same code.
                Assert.Equal(CloudRetCode.RESULT_ABORTED, node.EndRequestAndGetResponse(bad).m_RetCode);
                Assert.Equal(CloudRetCode.RESULT_ABORTED, node.ContinueRequest(bad, new byte[1]));
            }
        }

        [Fact]
        public void H4_PingUpdatesSyncedAndPingingSavesTheMeter()
        {
            // 20000 bytes, which at the 13/10 ratio noted below counts as 26000. The check below
            // is strictly greater than that, so the counted traffic must hold more than this
            // file's bytes.
            File.WriteAllText(Path.Combine(root, "big.bin"), new string('x', 20000));
            using (var agent = Agent())
            {
                GladCloudNode node = Connected(agent);
                Assert.False(node.Synced);
                // Each ping carries the agent's synced flag, and the node's Synced follows it both
                // ways.
                Assert.True(agent.Ping(true));
                Assert.True(node.Synced);
                Assert.True(agent.Ping(false));
                Assert.False(node.Synced);

                node.SendRequestAndGetResponse(Request, CloudRetCode.RESULT_SUCCESS, "GET /big.bin", null);
                // PingNodes writes each node's meter to the database under NodeMeterTag, keyed by
                // node id. The next line reads it back as "bandwidth;calls".
                Mgr.PingNodes();
                string meter = DB.xaf_get_named_value_byuid(Guid.Empty, id, GladCloudNodeMgr.NodeMeterTag).Single().Value;
                Assert.Equal(node.BandwidthUsage + ";" + node.CallCount, meter);
                Assert.True(node.BandwidthUsage > 26000 && node.CallCount == 2);   // 13/10 of the bytes; pings not counted
            }
            using (var again = Agent())
                Assert.True(Connected(again).BandwidthUsage > 26000);   // the meter goes on from the saved one
        }

        [Fact]
        public void H4_ThirtyTwoSlotsThenARequestWaitsForOneToFree()
        {
            File.WriteAllText(Path.Combine(root, "a.txt"), "waited");
            using (var agent = Agent())
            {
                GladCloudNode node = Connected(agent);
                // 32 requests begun but not ended fill every slot the node has, and none of them
                // comes back null.
                PendingRequest[] open = Enumerable.Range(0, 32).Select(i =>
                    node.BeginRequest(Request, CloudRetCode.RESULT_SUCCESS, Encoding.UTF8.GetBytes("PUT /s" + i), null)).ToArray();
                Assert.DoesNotContain(null, open);
                // Run on another task because it blocks until a slot frees; the 2-second wait
                // timing out shows it is waiting, not refused.
                Task<GladCloudResponse> next = Task.Run(() => node.SendRequestAndGetResponse(Request, CloudRetCode.RESULT_SUCCESS, "GET /a.txt", null));
                Assert.False(next.Wait(2000));
                foreach (PendingRequest p in open)
                {
                    // An empty part completes each open PUT and frees its slot. Once all 32 are
                    // ended, the waiting GET gets a slot and its answer.
                    node.ContinueRequest(p, new byte[0]);
                    Assert.Equal(CloudRetCode.RESULT_SUCCESS, node.EndRequestAndGetResponse(p).m_RetCode);
                }
                Assert.True(next.Wait(10000));
                Assert.Equal("waited", Text(next.Result));
            }
        }

        [Fact]
        public void H4_ClosedConnectionIsUnregistered()
        {
            // Not in a using block, because disposing is the step under test.
            var agent = Agent();
            Assert.NotNull(Connected(agent));
            agent.Dispose();
            // The node is unregistered some time after the connection closes, not inside Dispose,
            // so the test polls up to 50 × 100 ms = 5 s before asserting.
            for (int i = 0; i < 50 && Mgr.GetCloudNode(id) != null; i++) Thread.Sleep(100);
            Assert.Null(Mgr.GetCloudNode(id));
        }
    }
}
