/*
 * Runs one accepted TCP connection from a proxy host using a framed binary protocol. Each packet
 * is a 16-byte header of four little-endian UInt32 values (body length, packet id, command, status
 * code) followed by the body. Receiving is a chain of async callbacks: OnReceiveHdrData, then
 * OnReceiveContentData, then ProcessCmd, which dispatches the packet and starts the next header
 * read. Outgoing requests take one of 32 slots keyed by packet id, and HandleResponse wakes the
 * waiting caller or invokes its callback when a reply carries that id. The node registers with the
 * manager on CMD_NODE_CONNECT. On close or socket error it is unregistered, but only if it had
 * reached the connected state.
 */
#define TRACE
#define TRACE

using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Web;


namespace VelteZo
{
	// This class represent a connection from a Cloud Proxy host
	// manage the status of the connection
	// Dispatch request response
	class GladCloudNodeTCP : GladCloudNode
	{
		/// <summary>
		/// Stores the socket and manager but starts no I/O; Initialize must be called to begin
		/// reading.
		/// </summary>
		public GladCloudNodeTCP(TcpClient Client, GladCloudNodeMgr NodeMgr)
		{
			
			
			
			m_TCPClient = Client;
			
			m_CloudNodeMgr = NodeMgr;
			
			// Starts the idle clock so Ping does not see a fresh connection as idle.
			m_LastMsgTick = Environment.TickCount;
			
			// A null event marks a slot as free for AllocateRequestPacketId.
			for(int i=0;i<m_MaxPendingRequest; i++)
			{
				m_OutStandingRequestEvents[i] = null;
				
				m_PendingRequests[i] = null;
				
			}
			
		}
		
		public string NodeId
		{
			get
			{
				return m_NodeId;
			}
			set
			{
				m_NodeId = value;
			}
		}
		
		public string NodeName
		{
			get
			{
				return m_NodeName;
			}			
		}
		
		public long BandwidthUsage
		{
			get
			{
				return m_BandwidthUsage;
			}
			set
			{
				m_BandwidthUsage = value;
			}
		}
		
		public long CallCount
		{
			get
			{
				return m_CallCount;
			}
			set
			{
				m_CallCount = value;
			}
		}
		
		public string UserId
		{
			get
			{
				return m_UserId;
			}
			set
			{
				m_UserId = value;
			}			
		}
		
		public string Token
		{
			get
			{
				return m_Token;
			}
			set
			{
				m_Token = value;
			}
		}
		
		public bool Synced
		{
			get
			{
				return m_Synced;
			}
		}
		
		public bool SupportADS
		{
			get
			{
				return m_SupportADS;
			}
			
		}
		
		

		public CloudNodeStatus Status
		{
			get
			{
				return m_CloudStatus;
			}
		}

		// Initialize is called after accepting the
		// a node connection, it starts to read the packet cmd hdr
		public bool Initialize()
		{
			// The node stays unregistered until a CMD_NODE_CONNECT packet with at least three
			// fields arrives.
			m_CloudStatus = CloudNodeStatus.NODE_STATUS_WAIT_FOR_ID;
			
			try
			{
				m_RecvHdrSize = 0;
				
				// Starts the read loop for a full 16-byte header. Every later read is re-armed
				// from the callbacks, so this is the only call needed.
				m_TCPClient.Client.BeginReceive(m_PacketHeader, 0, 16, SocketFlags.None,
				                            new AsyncCallback(this.OnReceiveHdrData), this);
				
			}
			catch(SocketException)
			{
				
				// Closing here means no callback will ever run for this connection.
				m_CloudStatus = CloudNodeStatus.NODE_STATUS_LINK_BROKEN;
				
				m_TCPClient.Close();
				
				return false;
				
			}
			
			
			
			return true;
		}
		
		// Read the packet head and decode it, and then read the content
		public void OnReceiveHdrData(IAsyncResult iar)
		{
			int len;
			
			try
			{
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveHdrData");
				
				// Any received data counts as activity, so Ping sends nothing while traffic keeps
				// flowing.
				m_LastMsgTick = Environment.TickCount;
				
				len = m_TCPClient.Client.EndReceive(iar);
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveHdrData:"+len);
				
				// A zero-length read means the peer closed the socket. Only connected nodes were
				// registered, so only they are unregistered.
				if(len <= 0)
				{
					
					if(m_CloudStatus == CloudNodeStatus.NODE_STATUS_CONNECTED)
					{
						m_CloudNodeMgr.UnregisterCloudNode(this);						
					}
					
					m_TCPClient.Close();
					
					return;
					
				}
					
					
				m_RecvHdrSize += len;
				
				// Metered usage is the byte count scaled by 1.3 in integer math; for example, 100
				// bytes adds 130.
				m_BandwidthUsage += len*13/10; 
				
				// A header can arrive in pieces. If 10 bytes have come, the next read asks for the
				// remaining 6 at offset 10 of the same buffer.
				if(m_RecvHdrSize < 16)
				{
					
					Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveHdrData, not completed hdr");
					
					m_TCPClient.Client.BeginReceive(m_PacketHeader, m_RecvHdrSize, 16 -m_RecvHdrSize, SocketFlags.None,
				                            new AsyncCallback(this.OnReceiveHdrData), this);
				
					
					return;
					
				}
					
				
				
				
				// Now we have a hdr
				
				BinaryReader br = new BinaryReader(new MemoryStream(m_PacketHeader));
				
				// BinaryReader reads little-endian, matching the order SendCmd writes. A length
				// above int.MaxValue turns negative in the cast, and the range check below rejects
				// it.
				m_ContentSize = (int)br.ReadUInt32();
				
				m_PacketId = (int)br.ReadUInt32();
				
				m_PacketCmd = (CloudCommand)(int)br.ReadUInt32();
				
				m_ResponseCode = (CloudRetCode)(int)br.ReadUInt32();
				
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveHdrData: Packetid:" + m_PacketId + " Packetcmd:" + m_PacketCmd + " Response:" + m_ResponseCode +  " Bodysize:" + m_ContentSize);
				
				
				// Read the  content of the packet
				
				if(m_ContentSize == 0)
				{
					
					// A packet with no body is processed at once with a null buffer.
					// HandleNodeConnect treats that as an empty string.
					m_ReadBuffer = null;
					
					ProcessCmd();					
					
					return;					
				}
				
				// Bodies are capped at 64 MiB (67108864 bytes); anything larger or negative drops
				// the connection instead of allocating.
				if(m_ContentSize < 0 || m_ContentSize > 67108864)
				{
					
					if(m_CloudStatus == CloudNodeStatus.NODE_STATUS_CONNECTED)
					{
						
						m_CloudNodeMgr.UnregisterCloudNode(this);
					}
					
					m_TCPClient.Close();
					
					return;
					
				}
				
				m_RecvContentSize = 0;
				
				m_ReadBuffer = new byte[m_ContentSize];
				
				// The body goes into a fresh buffer per packet, so a buffer handed to a waiting
				// request is not overwritten by the next packet.
				m_TCPClient.Client.BeginReceive(m_ReadBuffer, 0, m_ContentSize, SocketFlags.None,
				                            new AsyncCallback(this.OnReceiveContentData), this);
				
			}
			catch(SocketException ex)
			{
				
				// Only SocketException is caught in this callback, while the content callback
				// below catches every exception.
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveHdrData: Exception:" + ex.Message);
				
				if(m_CloudStatus == CloudNodeStatus.NODE_STATUS_CONNECTED)
				{
					m_CloudNodeMgr.UnregisterCloudNode(this);
				}
				
				m_CloudStatus = CloudNodeStatus.NODE_STATUS_LINK_BROKEN;
				
				m_TCPClient.Close();
			}
			
		}
		
		// read the content and process the content according to the cmd in the packet
		public void OnReceiveContentData(IAsyncResult iar)
		{
			int len;	
			
			try
			{
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveContentData");
				
				m_LastMsgTick = Environment.TickCount;
				
				len = m_TCPClient.Client.EndReceive(iar);
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveContentData: recvsize:" + len);
				
				if(len <= 0)
				{
					
					if(m_CloudStatus == CloudNodeStatus.NODE_STATUS_CONNECTED)
					{
						m_CloudNodeMgr.UnregisterCloudNode(this);						
					}
					
					m_TCPClient.Close();
					
					return;					
					
				}
				
				m_BandwidthUsage += len*13/10; 
				
				m_RecvContentSize += len;
				
				// Keeps reading into the same buffer at the running offset until exactly
				// m_ContentSize bytes have arrived.
				if(m_RecvContentSize < m_ContentSize)
				{
					Trace.WriteLine("[LocalStor][" + m_NodeName + "]OnReceiveContentData: recvsize:" + len + " expecting:" + m_ContentSize + " Recved:" + m_RecvContentSize);
					
					m_TCPClient.Client.BeginReceive(m_ReadBuffer, m_RecvContentSize, m_ContentSize-m_RecvContentSize, SocketFlags.None,
				                            new AsyncCallback(this.OnReceiveContentData), this);
					
					return;
					
				}
				
				// ProcessCmd runs on this I/O callback thread, so no further packet is read until
				// it returns.
				ProcessCmd();
				
			}
			catch(Exception)
			{
				
				if(m_CloudStatus == CloudNodeStatus.NODE_STATUS_CONNECTED)
				{
					
					m_CloudNodeMgr.UnregisterCloudNode(this);
				}
				
				m_CloudStatus = CloudNodeStatus.NODE_STATUS_LINK_BROKEN;
				
				m_TCPClient.Close();
			}
		}
		
		// Process cloud command, the protocol logic
		private void ProcessCmd()
		{
			Trace.WriteLine("[LocalStor][" + m_NodeName + "]ProcessCmd:" + m_PacketCmd);
			
			// Commands not listed here are dropped, but the next header read is still started
			// below.
			switch(m_PacketCmd)
			{
				case CloudCommand.CMD_NODE_CONNECT:
					
					HandleNodeConnect();
					
					break;
					
				case CloudCommand.CMD_RESPONSE:
					
					HandleResponse();
					
					break;
					
				case CloudCommand.CMD_ABORT:
					
					HandleAbort();
					
					break;
					
				case CloudCommand.CMD_PING:
					
					// Update ths usage and meter data
					if(m_LastBand + 16324L < m_BandwidthUsage)
					{
						m_LastBand = m_BandwidthUsage;
						
						m_CloudNodeMgr.SaveNodeMeter(this);
					}
					
					// Synced comes from the ping's status code: it is true for any code other than
					// RESULT_SUCCESS.
					m_Synced = (m_ResponseCode != CloudRetCode.RESULT_SUCCESS);
					
					
					// The ping reply has a one-byte body holding a NUL.
					SendCmd(CloudCommand.CMD_PING, 0, CloudRetCode.RESULT_SUCCESS, "\0");
					break;
					
			}
			
			// Read next packet
			try
			{
				// Resetting the count before each header read is what keeps packets aligned on the
				// stream.
				m_RecvHdrSize = 0;
				
				m_TCPClient.Client.BeginReceive(m_PacketHeader, 0, 16, SocketFlags.None,
				                            new AsyncCallback(this.OnReceiveHdrData), this);
				
			}
			catch(SocketException ex)
			{
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]ProcessCmd:failed to recv next cmd:" + ex.Message);
				
				if(m_CloudStatus == CloudNodeStatus.NODE_STATUS_CONNECTED)
				{
					m_CloudNodeMgr.UnregisterCloudNode(this);
				}
				m_CloudStatus = CloudNodeStatus.NODE_STATUS_LINK_BROKEN;
				
				m_TCPClient.Close();
			}
		}
		
		// Abort the request based on the packet cmd packet id
		// waked up the sharedevent
		private void AbortRequest(PendingRequest Req)
		{
			// Matches by packet id, not by the slot stored in Req, so a slot already reused for a
			// newer request with a different id is left untouched.
			lock(m_RequestLock)
			{				
				for(int i=0;i<m_MaxPendingRequest;i++)
				{
					if(m_PendingPacketIds[i] == Req.PacketId)
					{
						m_PendingRequests[i].RetCode = CloudRetCode.RESULT_ABORTED;
						m_PendingRequests[i].WaitEvent.Set();
						break;
					}
				}
			}
			
		}

		/// <summary>
		/// Handles a host abort for a request this node sent: marks the matching slot aborted and
		/// wakes any thread waiting on it.
		/// </summary>
		private void HandleAbort()
		{
			lock(m_RequestLock)
			{				
				for(int i=0;i<m_MaxPendingRequest;i++)
				{
					// Id 0 is never handed out because numbering starts at 1, and released slots
					// hold 0, so a packet with id 0 never matches.
					if(m_PacketId != 0 && m_PendingPacketIds[i] == m_PacketId)
					{
						m_PendingRequests[i].RetCode = CloudRetCode.RESULT_ABORTED;
						m_PendingRequests[i].WaitEvent.Set();
						break;
					}
				}
			}
			
		}
		
		// Handle response from the host
		// logic: based on packet cmd packet id, find out which 
		// server reqeuest the request is for
		// it'll type the response and wake up the reqeust handling thread
		// by settting the sharedevent
		private void  HandleResponse()
		{
			bool fFind = false;
			
			lock(m_RequestLock)
			{				
				for(int i=0;i<m_MaxPendingRequest;i++)
				{
					if(m_PacketId != 0 && m_PendingPacketIds[i] == m_PacketId)
					{
						fFind = true;
						
						// Recording LastActiveTime on each response lets callback-style waiters
						// keep waiting while a multi-packet reply is still arriving.
						m_PendingRequests[i].RetCode = m_ResponseCode;
						
						m_PendingRequests[i].LastActiveTime = Environment.TickCount;
						
						if(m_PendingRequests[i].Callback != null)
						{
							// In callback mode the event is not set, so the waiter keeps looping.
							// The callback runs under m_RequestLock on the receive thread, so a
							// slow callback holds up both reading and slot allocation.
							m_PendingRequests[i].Callback.OnReceiveData(m_PendingRequests[i], m_ResponseCode, CloudRetCode.RESULT_SUCCESS, m_ReadBuffer);
						}
						else
						{
							// In waiting mode only the latest body is kept before the waiter is
							// woken.
							m_PendingRequests[i].Resp = m_ReadBuffer;
							
							m_PendingRequests[i].WaitEvent.Set();
						}
						
						break;
					}
				}
			}
			
			if(fFind == false)
			{			
				
				// Tells the host to stop sending for an id that has no live slot, for example
				// after the waiter timed out and released it.
				SendCmd(CloudCommand.CMD_ABORT, m_PacketId, CloudRetCode.RESULT_SERVER_ERROR, "Request no longer exist");
			}
			
		}
		
		// Hanlde 	the node connect packet, get teh id and name
		// from it, register the connection
		private void HandleNodeConnect()
		{
			string allcmdcontent = (m_ReadBuffer == null) ? "" : Encoding.UTF8.GetString(m_ReadBuffer);
			
			char[] sep = {'\r','\n','\0'};
			
			// Fields are separated by CR, LF or NUL, and empty entries are skipped. For example,
			// "n1\r\ntok\r\nname\r\nu\r\n1\r\n0\0" gives id n1, token tok, name name, user u,
			// Synced true and SupportADS false.
			string[] cmds = allcmdcontent.Split(sep, StringSplitOptions.RemoveEmptyEntries);
			
			Trace.WriteLine("[LocalStor][" + m_NodeName + "]HandleNodeConnect");
			
			if(cmds.Length < 3)
			{
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]HandleNodeConnect:bad reuqest");
				
				// On bad input the node is not registered, but the connection stays open and the
				// next header read is still started by ProcessCmd.
				m_CloudStatus = CloudNodeStatus.NODE_STATUS_AUTH_BAD_PARA;
				
				SendCmd(CloudCommand.CMD_NODE_CONNECT_RESPONSE, 0, CloudRetCode.RESULT_BAD_PARA, "400 Bad Parameter");
				
				return;
			}
			
			m_NodeId = cmds[0];
			
			m_CloudStatus = CloudNodeStatus.NODE_STATUS_CONNECTED;
			
			m_Token = cmds[1];
			
			m_NodeName = cmds[2];
			
			if(cmds.Length >= 4)
				m_UserId = cmds[3];
			
			if(cmds.Length >= 5)
			{
				try
				{
					// A non-numeric flag is ignored, and the earlier value of Synced is kept.
					m_Synced = (int.Parse(cmds[4]) != 0);
				}
				catch(Exception)
				{
				}
			}
			
			if(cmds.Length >= 6)
			{
				try
				{
					m_SupportADS = (int.Parse(cmds[5]) != 0);
				}
				catch(Exception)
				{}
			}
			
			// Registration happens before the success reply is sent, so the manager already knows
			// the node when the host sees 200 Ok.
			m_CloudNodeMgr.RegisterCloudNode(this);
			
			Trace.WriteLine("[LocalStor][" + m_NodeName + "]HandleNodeConnect:sending back response");
			
			SendCmd(CloudCommand.CMD_NODE_CONNECT_RESPONSE, 0, CloudRetCode.RESULT_SUCCESS, "200 Ok");
		}
		
		// Send command to the host
		// logic: send the hdr, body based on the cmd
		// and the content length
		// use a lock to control contention
		private bool SendCmd(CloudCommand Cmd, int PacketId, CloudRetCode StatusCode, byte[] Content)
		{
			
			try
			{
				// The whole frame is built in one buffer so a single Send call, made under the
				// writer lock, keeps frames from concurrent senders from interleaving.
				int totallen = 16 + Content.Length;
				
				byte []outall = new byte[totallen];
				
				BinaryWriter bw = new BinaryWriter(new MemoryStream(outall));
				
				bw.Write((UInt32)(Content.Length));
				
				bw.Write((UInt32)PacketId);
				
				bw.Write((UInt32)Cmd);
				
				bw.Write((UInt32)StatusCode);
				
				if(Content.Length != 0)
					bw.Write(Content);
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]SendCmd:" + Cmd + " Size:" + totallen + " Statuc:" + StatusCode);
				
				// Only the writer side of this lock is used, so it serialises every sender on this
				// connection.
				m_Lock.AcquireWriterLock(Timeout.Infinite);
				
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]SendCmd:" + Cmd + " Size:" + totallen + " Statuc:" + StatusCode + " Get lock");
				
				// Poll takes microseconds, so this waits at most 2 ms for the socket to become
				// writable before Send.
				m_TCPClient.Client.Poll(2000, SelectMode.SelectWrite);
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]SendCmd:" + Cmd + " Size:" + totallen + " Statuc:" + StatusCode + " Get send signal");
				
				m_TCPClient.Client.Send(outall);
				
				// Pings and continuation packets are not counted as calls.
				if(CloudCommand.CMD_PING != Cmd && Cmd != CloudCommand.CMD_CONTINUE)  // count only non service related call
					m_CallCount++;
				
				m_BandwidthUsage += totallen*13/10; 
				
				m_Lock.ReleaseWriterLock();
				
				
			}
			catch(Exception ex)
			{
				// Releases the lock only if the failure happened after it was taken.
				if(m_Lock.IsWriterLockHeld)
					m_Lock.ReleaseWriterLock();
				
				Trace.WriteLine("[LocalStor][" + m_NodeName + "]SendCmd:" + Cmd + " Statuc:" + StatusCode + " failed:" + ex.Message);
				
				m_LastException = ex.Message;
				
				// A failed send unregisters the node without closing the socket here; the receive
				// path closes it when its own read fails.
				m_CloudStatus = CloudNodeStatus.NODE_STATUS_LINK_BROKEN;
				
				m_CloudNodeMgr.UnregisterCloudNode(this);
				
				return false;
			}
			
			return true;
			
		}
		
		// This function is to send a string response to the Cloud Host
		private bool SendCmd(CloudCommand Cmd, int PacketId,  CloudRetCode StatusCode, string Content)
		{
			// Encodes the string as UTF-8 with no terminator added; callers add "\0" when the host
			// expects one.
			UTF8Encoding encoding = new UTF8Encoding();
			
			byte []back =encoding.GetBytes(Content);
			
			return SendCmd(Cmd, PacketId, StatusCode, back);
			
		}
		
		// Allocate a packet id for a new request, it might be waited for a while
		// if other running request aren't done yet.
		private PendingRequest AllocateRequestPacketId(GladResponseCallBack Callback)
		{
			PendingRequest ret = null;
			
			// Tries up to 12 times and sleeps 5 seconds after each failed pass, including the
			// last, so a full table can block the caller for about 60 seconds before it returns
			// null.
			for(int retry = 0;retry < 12; retry ++)
			{
				
				lock (m_RequestLock)
				{			
					
					for(int i=0;i<m_MaxPendingRequest;i++)
					{
						if(m_OutStandingRequestEvents[i] == null)
						{
							m_OutStandingRequestEvents[i] = new ManualResetEvent(false);
							
							// Ids come from an incrementing counter, so an id is not reused while
							// it is still in the table.
							m_PendingPacketIds[i] = m_NextPacketId++;
							
							ret= new PendingRequest(m_PendingPacketIds[i], i, m_OutStandingRequestEvents[i]);
							
							ret.Node = this;
							
							ret.Callback = Callback;
							
							m_PendingRequests[i] = ret;
							
							m_TotalPendingTaskCount ++;
							
							break;
						}
						
						// Reused after result response is timedout. or abort
						if(Environment.TickCount > m_PendingRequests[i].LastActiveTime + m_ReponseTime*2)
						{
							m_PendingRequests[i].RetCode = CloudRetCode.RESULT_TIMEOUT;
							
							m_PendingRequests[i].WaitEvent.Set();
						}
						
						
					}					

				}
				
				if(ret != null)
					break;
				
				Thread.Sleep(5000);
				
				
			}

			return ret;
		}
		
		// return the allocated packet id
		public void ReleasePendingRequest(PendingRequest p)
		{
			lock(m_RequestLock)
			{
				// The id check stops a late release from freeing a slot that now belongs to a
				// newer request.
				if(m_PendingPacketIds[p.Index] == p.PacketId)
				{
					m_PendingPacketIds[p.Index] = 0;
					
					// Nulling the event is what marks the slot free; the old PendingRequest stays
					// in m_PendingRequests until it is overwritten.
					m_OutStandingRequestEvents[p.Index] = null;
					
					m_TotalPendingTaskCount--;
				}
			}
			
		}
		
		// Send the command and wait for response
		public GladCloudResponse SendRequestAndGetResponse(CloudCommand Cmd, CloudRetCode StatusCode, byte[] Content, GladResponseCallBack  Callback)
		{			
			
			// Can block up to about 60 seconds while waiting for a free slot.
			PendingRequest Req = AllocateRequestPacketId(Callback);			
			
			if(Req == null)
				return new GladCloudResponse(CloudRetCode.RESULT_TOO_MANY_REQUEST, null);
			
			if(SendCmd(Cmd, Req.PacketId, StatusCode, Content) == false)
			{
				return new GladCloudResponse(CloudRetCode.RESEULT_SEND_FAIL, null);
			}
			
			if(Callback == null)
				Req.WaitEvent.WaitOne(m_ReponseTime);
			else
			{
				// In callback mode the wait goes on as long as responses keep refreshing
				// LastActiveTime. The request gives up only after a full response time with no
				// reply.
				while(Req.WaitEvent.WaitOne(m_ReponseTime) == false)
				{
					if(Environment.TickCount > Req.LastActiveTime + m_ReponseTime)
					{
						AbortRequest(Req);
						
						// The callback receives the aborted code and a null body so it can report
						// the timeout.
						Callback.OnReceiveData(Req, Req.RetCode, Req.RetCode, null);
						
						ReleasePendingRequest(Req);
						
						return new GladCloudResponse(CloudRetCode.RESULT_TIMEOUT, null);
					}
					
					// Right not do nothing. Just wait for event
					// if timedout, calling the callback handler with timeout
					//  callback are reponsible to display error handling
					
				}
				
				
			}
			
			GladCloudResponse resp = new GladCloudResponse(Req.RetCode, Req.Resp);
			
			resp.m_GetStream = Req.m_GetStream;
			
			// Releasing frees the slot. A response arriving later for this id is answered with
			// CMD_ABORT by HandleResponse.
			ReleasePendingRequest(Req);
			
			return resp;
			
		}
		
		// Send the command and wait for response
		public GladCloudResponse SendRequestAndGetResponse(CloudCommand Cmd, CloudRetCode StatusCode, string Content, GladResponseCallBack  Callback)
		{			
			
			PendingRequest Req = AllocateRequestPacketId(Callback);			
			
			if(Req == null)
				return new GladCloudResponse(CloudRetCode.RESULT_TOO_MANY_REQUEST, null);
			
			// The string body is sent with a NUL terminator appended.
			if(SendCmd(Cmd, Req.PacketId, StatusCode, Content + "\0") == false)
			{
				// Frees the slot at once so a failed send does not hold one of the 32 slots.
				ReleasePendingRequest(Req);
				
				return new GladCloudResponse(CloudRetCode.RESEULT_SEND_FAIL, null);
			}
			
			if(Callback == null)
				Req.WaitEvent.WaitOne(m_ReponseTime);
			else
			{
				while(Req.WaitEvent.WaitOne(m_ReponseTime) == false)
				{
					if(Environment.TickCount > Req.LastActiveTime + m_ReponseTime)
					{
						AbortRequest(Req);
						
						Callback.OnReceiveData(Req, Req.RetCode, Req.RetCode, null) ;
						
						ReleasePendingRequest(Req);
						
						return new GladCloudResponse(CloudRetCode.RESULT_TIMEOUT, null);
					}
					
					// Right not do nothing. Just wait for event
					// if timedout, calling the callback handler with timeout
					//  callback are reponsible to display error handling
					
				}
				
				
			}
			
			GladCloudResponse resp = new GladCloudResponse(Req.RetCode, Req.Resp);
			
			resp.m_GetStream = Req.m_GetStream;
			
			ReleasePendingRequest(Req);
			
			return resp;
			
		}
		
		// Send the command without waiting for response
		public PendingRequest BeginRequest(CloudCommand Cmd, CloudRetCode StatusCode, byte[] Content, GladResponseCallBack Callback)
		{			
			
			// Leaves the slot allocated for ContinueRequest and EndRequestAndGetResponse; the
			// caller must end the request to free it.
			PendingRequest Req = AllocateRequestPacketId(Callback);			
			
			if(Req == null)
				return null;
			
			if(SendCmd(Cmd, Req.PacketId, StatusCode, Content) == false)
			{
				return null;
			}
	
			return Req;		
		}
		
		/// <summary>
		/// Sends more body data under the same packet id as a CMD_CONTINUE packet, unless the host
		/// or a timeout has already aborted the request.
		/// </summary>
		public CloudRetCode ContinueRequest(PendingRequest Req, byte[] Content)
		{
			
			if(Req.RetCode == CloudRetCode.RESULT_ABORTED)
				return CloudRetCode.RESULT_ABORTED;
			
			
			if(SendCmd(CloudCommand.CMD_CONTINUE, Req.PacketId, CloudRetCode.RESULT_SUCCESS, Content) == false)
				return CloudRetCode.RESEULT_SEND_FAIL;			
			
			
			return CloudRetCode.RESULT_SUCCESS;
			
			
		}
		
		
		
		/// <summary>
		/// Waits up to 120000 ms for the final reply, then returns the slot's current status and
		/// body and frees the slot.
		/// </summary>
		public GladCloudResponse EndRequestAndGetResponse(PendingRequest Req)
		{
			
			Req.WaitEvent.WaitOne(m_ReponseTime);
			
			GladCloudResponse resp = new GladCloudResponse(Req.RetCode, Req.Resp);
			
			ReleasePendingRequest(Req);
			
			return resp;
		}
		
		
		// Do the idle ping, check the meter update
		public void Ping()
		{
			if(m_LastMsgTick+ m_IdleTimeOut < Environment.TickCount)
			{
				SendCmd(CloudCommand.CMD_PING, 0, CloudRetCode.RESULT_SUCCESS, "\0");
			}
			
			// Update ths usage and meter data
			if(m_LastBand + 16324L < m_BandwidthUsage)
			{
				
				m_LastBand = m_BandwidthUsage;
				
				m_CloudNodeMgr.SaveNodeMeter(this);
			}
		}

		/// <summary>
		/// Holds the message of the last failed send.
		/// </summary>
		public string Notes
		{
			get
			{
				return m_LastException;
			}
			set
			{
				m_LastException = value;
			}
		}
		
		/// <summary>
		/// Fixes the size of the three parallel slot arrays below, which are indexed together by
		/// PendingRequest.Index.
		/// </summary>
		private const int m_MaxPendingRequest = 32;

		private TcpClient m_TCPClient = null;
		
		private string m_NodeId = null;

		private GladCloudNodeMgr m_CloudNodeMgr = null;

		private byte[] m_ReadBuffer = null;

		private CloudNodeStatus m_CloudStatus = CloudNodeStatus.NODE_STATUS_NONE;
		
		private string m_NodeName= "Unknown";
		
		private string m_UserId= "Unknown";
		
		private string m_Token = "";
		
		private bool   m_SupportADS = false;

		/// <summary>
		/// Body length, packet id, command and status of the packet being received. They are valid
		/// only between header decode and the end of ProcessCmd.
		/// </summary>
		private int m_ContentSize = 0;

		private int m_PacketId = 0;

		private CloudCommand m_PacketCmd = CloudCommand.CMD_NULL;

		private CloudRetCode m_ResponseCode = CloudRetCode.RESULT_SUCCESS;

		private ReaderWriterLock m_Lock = new ReaderWriterLock();
		
		/// <summary>
		/// Milliseconds of receive silence before Ping sends a keep-alive.
		/// </summary>
		private int m_IdleTimeOut = 90000;    // send ping, as an idle time out packets
		
		/// <summary>
		/// Milliseconds a request waits for a reply; twice this value lets a stale slot be
		/// reclaimed.
		/// </summary>
		private int m_ReponseTime = 120000;   // response default time out
		
		private int m_RecvHdrSize = 0;  
		
		private int m_RecvContentSize = 0;
		
		private bool m_Synced = false;

		// Bridge data structure to multiplex command and response

		private ManualResetEvent[] m_OutStandingRequestEvents = new ManualResetEvent[m_MaxPendingRequest];

		/// <summary>
		/// Packet id held by each slot, reset to 0 on release.
		/// </summary>
		private int[] m_PendingPacketIds = new int[m_MaxPendingRequest];
		
		private int    m_NextPacketId = 1;

		private PendingRequest[] m_PendingRequests = new PendingRequest[m_MaxPendingRequest];
		
		private int      m_TotalPendingTaskCount = 0;

		/// <summary>
		/// Environment.TickCount value from the last received data; Ping compares it to the idle
		/// timeout.
		/// </summary>
		private int		m_LastMsgTick = Environment.TickCount;
		
		/// <summary>
		/// Guards the slot arrays, the id counter and the pending count, which are shared by the
		/// receive thread and requesting threads.
		/// </summary>
		private object	m_RequestLock = new Object();


		private string   m_LastException = "";
		
		/// <summary>
		/// Header buffer reused for every packet. A partial read fills it at m_RecvHdrSize.
		/// </summary>
		private byte[]  m_PacketHeader = new byte[16];
		
		private long    m_BandwidthUsage = 0;
		
		private long    m_CallCount = 0;
		
		/// <summary>
		/// Usage value at the last meter save, used for the 16324-unit threshold.
		/// </summary>
		private long    m_LastBand = 0;
		
		
	}
	

}
