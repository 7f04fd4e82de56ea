/*
 * Runs a Windows service whose background thread wakes every two minutes and sends GET requests to
 * three local HTTP endpoints. It logs each response's content type, or the WebException message,
 * through Trace. OnStart creates and starts that thread, and OnStop leaves it running until the
 * process exits.
 */
using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using System.Threading;


namespace TorleTor
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Assigned only in OnStart; this class never joins or stops the thread.
        /// </summary>
        private Thread m_MonitorThread;
        public Service1()
        {
            InitializeComponent();
        }
        public void MonitorFunc()
        {
           // The sleep comes before the requests, so the first poll happens 120000 ms (two
           // minutes) after start. Each request has its own try/catch, so a WebException from one
           // is logged and the remaining requests still run.
           while (true)
            {
                Thread.Sleep(120000);
                WebRequest request = WebRequest.Create("Http://localhost:8080/localstor/n.svc/helloworld");
                request.Method = "GET";
                try
                {
                    // Disposing the response releases the connection before the next request.
                    using (WebResponse response = request.GetResponse()) {
                        System.Diagnostics.Trace.WriteLine("[GLMON]polling result: " + response.ContentType);
                    }
                }
                catch (WebException e)
                {
                    Trace.WriteLine("[GLMON]failed: " + e.Message);
                }

                {
                     // Same URL as the first request; only the log prefix differs.
                     request = WebRequest.Create("Http://localhost:8080/localstor/n.svc/helloworld");
                     request.Method = "GET";
                     try
                     {
                         using (WebResponse response = request.GetResponse())
                         {
                             System.Diagnostics.Trace.WriteLine("[GLMON]polling result 8080: " + response.ContentType);
                         }
                     }
                     catch (WebException e)
                     {
                         Trace.WriteLine("[GLMON]failed8080 : " + e.Message);
                     }

                                          {
                     // Third endpoint, on port 8081 instead of 8080.
                     request = WebRequest.Create("http://localhost:8081/quota/quota.svc/start");
                     request.Method = "GET";
                     try
                     {
                         using (WebResponse response = request.GetResponse())
                         {
                             System.Diagnostics.Trace.WriteLine("[GLMON]polling result quota: " + response.ContentType);
                         }
                     }
                     catch (WebException e)
                     {
                         Trace.WriteLine("[GLMON]failed quota : " + e.Message);
                     }
                      }
               
                }
               
            }
        }
        protected override void OnStart(string[] args)
        {
             ThreadStart ts = new ThreadStart(MonitorFunc);
             m_MonitorThread = new Thread(ts);
             // As a background thread, the infinite loop does not keep the process alive once the
             // service stops.
             m_MonitorThread.IsBackground = true;
             m_MonitorThread.Start();
        }

        /// <summary>
        /// Empty, so the polling thread gets no stop signal and ends only with the process.
        /// </summary>
        protected override void OnStop()
        {
        }
    }
}
