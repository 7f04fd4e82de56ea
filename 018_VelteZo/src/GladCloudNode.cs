using System;
using System.IO;
using System.Threading;

namespace VelteZo
{
	// A connection from a Cloud Proxy host as the node manager and its callers see it
	public interface GladCloudNode
	{
		string NodeId { get; }

		string NodeName { get; }

		string UserId { get; }

		string Token { get; }

		bool Synced { get; }

		bool SupportADS { get; }

		CloudNodeStatus Status { get; }

		long BandwidthUsage { get; set; }

		long CallCount { get; set; }

		GladCloudResponse SendRequestAndGetResponse(CloudCommand Cmd, CloudRetCode StatusCode, byte[] Content, GladResponseCallBack Callback);

		GladCloudResponse SendRequestAndGetResponse(CloudCommand Cmd, CloudRetCode StatusCode, string Content, GladResponseCallBack Callback);

		PendingRequest BeginRequest(CloudCommand Cmd, CloudRetCode StatusCode, byte[] Content, GladResponseCallBack Callback);

		CloudRetCode ContinueRequest(PendingRequest Req, byte[] Content);

		GladCloudResponse EndRequestAndGetResponse(PendingRequest Req);

		void Ping();
	}

	public enum CloudNodeStatus
	{
		NODE_STATUS_NONE,
		NODE_STATUS_WAIT_FOR_ID,
		NODE_STATUS_CONNECTED,
		NODE_STATUS_LINK_BROKEN,
		NODE_STATUS_AUTH_BAD_PARA
	}

	// The Cmd field of a packet header (wire values); any other value is a request for the node
	public enum CloudCommand
	{
		CMD_NULL = 0,
		CMD_NODE_CONNECT = 1,
		CMD_NODE_CONNECT_RESPONSE = 2,
		CMD_RESPONSE = 3,
		CMD_ABORT = 4,
		CMD_PING = 5,
		CMD_CONTINUE = 6
	}

	// The RetCode field of a packet header (wire values)
	public enum CloudRetCode
	{
		RESULT_SUCCESS = 0,
		RESULT_ABORTED = 1,
		RESULT_SERVER_ERROR = 2,
		RESULT_BAD_PARA = 3,
		RESULT_TIMEOUT = 4,
		RESULT_TOO_MANY_REQUEST = 5,
		RESEULT_SEND_FAIL = 6
	}

	// Called for each response packet of a request sent with a callback
	public interface GladResponseCallBack
	{
		void OnReceiveData(PendingRequest Req, CloudRetCode NodeCode, CloudRetCode LinkCode, byte[] Data);
	}

	// One request waiting in one of the node's slots for its response
	public class PendingRequest
	{
		public PendingRequest(int PacketId, int Index, ManualResetEvent WaitEvent)
		{
			this.PacketId = PacketId;

			this.Index = Index;

			this.WaitEvent = WaitEvent;

			LastActiveTime = Environment.TickCount;
		}

		public int PacketId;

		public int Index;

		public ManualResetEvent WaitEvent;

		// stays so when no response comes before the wait ends
		public CloudRetCode RetCode = CloudRetCode.RESULT_TIMEOUT;

		public int LastActiveTime;

		public GladResponseCallBack Callback = null;

		public byte[] Resp = null;

		public GladCloudNode Node = null;

		public Stream m_GetStream = null;
	}

	public class GladCloudResponse
	{
		public GladCloudResponse(CloudRetCode RetCode, byte[] Resp)
		{
			m_RetCode = RetCode;

			m_Resp = Resp;
		}

		public CloudRetCode m_RetCode;

		public byte[] m_Resp;

		public Stream m_GetStream = null;
	}
}
