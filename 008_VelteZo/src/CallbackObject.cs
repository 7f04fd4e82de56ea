/*
 * Holds the state one transfer shares across its steps: the client response, the outgoing download
 * request with its response and stream, a 16384-byte buffer, a completion event and success and
 * byte counters.
 */
using System.Web;
using System.Net;
using System.IO;
using System.Threading;

namespace VelteZo
{
    public class CallbackObject
    {
        public HttpResponse m_ClientResponse = null;

        public HttpWebRequest m_DownloadRequest = null;
        public WebResponse m_DownloadResponse = null;
        public Stream m_DownloadStream = null;
        public long m_ContentLength = 0;
        public byte[] m_Buffer = new byte[16384];
        public int m_BufferSize = 16384;
        public ManualResetEvent m_Done = new ManualResetEvent(false);
        public bool m_Succeed = false;
        public long m_BytesSent = 0;
    }
}
