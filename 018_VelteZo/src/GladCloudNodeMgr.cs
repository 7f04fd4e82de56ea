using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using user;

namespace VelteZo
{
	// Owns the relay port: accepts the Cloud Proxy hosts' connections, keeps the registered
	// nodes by NodeId, pings them and saves their meters
	public class GladCloudNodeMgr
	{
		// Cluster-wide named value (no user) per node: Name = NodeId, Value = "BandwidthUsage;CallCount"
		public const string NodeMeterTag = "node_meter";

		private const int m_PingInterval = 30000;

		private static GladCloudNodeMgr s_NodeMgr = null;

		private static object s_StartLock = new Object();

		private TcpListener m_Listener;

		private Timer m_PingTimer;

		private Dictionary<string, GladCloudNode> m_Nodes = new Dictionary<string, GladCloudNode>();

		// Starts the one manager of this process on the port of the RelayServer setting (host:port),
		// 8888 when it is not set; later calls return the running manager
		public static GladCloudNodeMgr Start()
		{
			lock (s_StartLock)
			{
				if (s_NodeMgr == null)
				{
					string relay = Utils.GetTallanorSetting("RelayServer");

					int port = 8888;

					if (!String.IsNullOrEmpty(relay) && relay.Contains(":"))
						port = int.Parse(relay.Substring(relay.LastIndexOf(':') + 1));

					s_NodeMgr = new GladCloudNodeMgr(port);
				}

				return s_NodeMgr;
			}
		}

		// Listens on Port (0: any free port)
		public GladCloudNodeMgr(int Port)
		{
			m_Listener = new TcpListener(IPAddress.Any, Port);

			m_Listener.Start();

			Trace.WriteLine("[LocalStor]GladCloudNodeMgr: listening on " + this.Port);

			m_Listener.BeginAcceptTcpClient(new AsyncCallback(this.OnAccept), null);

			m_PingTimer = new Timer(delegate(object o) { PingNodes(); }, null, m_PingInterval, m_PingInterval);
		}

		public int Port
		{
			get
			{
				return ((IPEndPoint)m_Listener.LocalEndpoint).Port;
			}
		}

		private void OnAccept(IAsyncResult iar)
		{
			try
			{
				TcpClient client = m_Listener.EndAcceptTcpClient(iar);

				Trace.WriteLine("[LocalStor]GladCloudNodeMgr: connection from " + client.Client.RemoteEndPoint);

				new GladCloudNodeTCP(client, this).Initialize();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[LocalStor]GladCloudNodeMgr: accept failed:" + ex.Message);
			}

			m_Listener.BeginAcceptTcpClient(new AsyncCallback(this.OnAccept), null);
		}

		// The registered node of this id, or null
		public GladCloudNode GetCloudNode(string NodeId)
		{
			lock (m_Nodes)
			{
				GladCloudNode node;

				return m_Nodes.TryGetValue(NodeId, out node) ? node : null;
			}
		}

		// A node that connects again replaces its old connection; its meter goes on from the saved one
		public void RegisterCloudNode(GladCloudNode Node)
		{
			try
			{
				foreach (NamedValue nv in DB.xaf_get_named_value_byuid(Guid.Empty, Node.NodeId, NodeMeterTag))
				{
					string[] meter = nv.Value.Split(';');

					Node.BandwidthUsage += long.Parse(meter[0]);

					Node.CallCount += long.Parse(meter[1]);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[LocalStor][" + Node.NodeName + "]RegisterCloudNode: meter not read:" + ex.Message);
			}

			lock (m_Nodes)
			{
				m_Nodes[Node.NodeId] = Node;
			}

			Trace.WriteLine("[LocalStor][" + Node.NodeName + "]RegisterCloudNode:" + Node.NodeId);
		}

		public void UnregisterCloudNode(GladCloudNode Node)
		{
			lock (m_Nodes)
			{
				GladCloudNode node;

				if (Node.NodeId != null && m_Nodes.TryGetValue(Node.NodeId, out node) && node == Node)
				{
					m_Nodes.Remove(Node.NodeId);

					Trace.WriteLine("[LocalStor][" + Node.NodeName + "]UnregisterCloudNode:" + Node.NodeId);
				}
			}
		}

		public void SaveNodeMeter(GladCloudNode Node)
		{
			try
			{
				DB.xaf_put_named_value2(Guid.Empty, Node.NodeId, Node.BandwidthUsage + ";" + Node.CallCount, NodeMeterTag);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[LocalStor][" + Node.NodeName + "]SaveNodeMeter failed:" + ex.Message);
			}
		}

		// Each registered node pings when idle and saves its meter when it has grown
		public void PingNodes()
		{
			List<GladCloudNode> nodes;

			lock (m_Nodes)
			{
				nodes = new List<GladCloudNode>(m_Nodes.Values);
			}

			foreach (GladCloudNode node in nodes)
			{
				node.Ping();
			}
		}
	}
}
