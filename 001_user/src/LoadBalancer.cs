using System;
using VelteZo;

namespace user
{
    /// <summary>
    /// The addresses of one node of the cluster: where its user-management, namespace, local
    /// storage and portal services answer.
    /// </summary>
    public class LoadbalanceInfo
    {
        public string m_UserManagementRoot;
        public string m_NameSpaceServer;
        public string m_LocalStorageEndPoint;
        public string m_PortalServerRootUri;
        /// <summary>
        /// The node's external address, "http://" and the host name (setting SvrAddr), no trailing slash.
        /// </summary>
        public string m_ExtDNS;
        public string m_LocalStorFileProxy;
        public string m_NodeName;
        public string m_NameSpaceServerRootUri;
        public string m_RelayServer;
    }

    /// <summary>
    /// Picks the node that serves a domain. The node's addresses come from the settings
    /// UserManagementRoot, NamespaceServer, LocalStorageEndPoint, PortalServer, FileProxyEndPoint
    /// and SvrAddr (the node's external name, as http://name), or this host's worker_nodes setting; an
    /// address that is not set stays null and callers fall back to their local defaults.
    /// </summary>
    public static class LoadBalancer
    {
        public static LoadbalanceInfo GetDefaultLBNode()
        {
            LoadbalanceInfo info = new LoadbalanceInfo();
            info.m_UserManagementRoot = Utils.GetTallanorSetting("UserManagementRoot");
            info.m_NameSpaceServer = Utils.GetTallanorSetting("NamespaceServer");
            info.m_LocalStorageEndPoint = Utils.GetTallanorSetting("LocalStorageEndPoint");
            info.m_PortalServerRootUri = Utils.GetTallanorSetting("PortalServer");
            string svrAddr = Utils.GetTallanorSetting("SvrAddr");
            info.m_ExtDNS = svrAddr == null ? null : "http://" + svrAddr;
            info.m_LocalStorFileProxy = Utils.GetTallanorSetting("FileProxyEndPoint");
            // The portal's WorkerNode page keeps this host's addresses as "extDNS;namespace;portal;relay;localstor".
            // A process without the database (no connection string "user") keeps the settings alone.
            string[] node = new string[0];
            try { node = (ClusterSettings.GetSingleSetting(System.Net.Dns.GetHostName().ToLower(), "worker_nodes") ?? "").Split(';'); }
            catch (Exception) { }
            if (node.Length >= 5)
            {
                info.m_NodeName = System.Net.Dns.GetHostName().ToLower();
                info.m_ExtDNS = node[0];
                info.m_NameSpaceServer = info.m_NameSpaceServerRootUri = node[1];
                info.m_PortalServerRootUri = node[2];
                info.m_RelayServer = node[3];
                info.m_LocalStorageEndPoint = node[4];
            }
            return info;
        }

        /// <summary>
        /// This process runs on the default node.
        /// </summary>
        public static LoadbalanceInfo GetCurrentNode()
        {
            return GetDefaultLBNode();
        }

        /// <summary>
        /// Every domain is served by the default node: the install has one node.
        /// </summary>
        public static LoadbalanceInfo LoadBalance(Guid DomainId, string UserId)
        {
            return GetDefaultLBNode();
        }

        /// <summary>
        /// Sets a cookie every application of the host reads (path "/"); on a host name of three or
        /// more labels it is set for the parent domain, so the cluster's nodes share it. An empty
        /// value removes the cookie.
        /// </summary>
        public static void SetDomainCookie(string Name, string Value, System.Web.HttpRequest Request, System.Web.HttpResponse Response)
        {
            System.Web.HttpCookie cookie = new System.Web.HttpCookie(Name, Value);
            cookie.Path = "/";
            string host = Request.Url.Host;
            System.Net.IPAddress ip;
            if (host.Split('.').Length >= 3 && !System.Net.IPAddress.TryParse(host, out ip))
                cookie.Domain = host.Substring(host.IndexOf('.'));
            if (string.IsNullOrEmpty(Value))
                cookie.Expires = DateTime.Now.AddDays(-1);
            Response.Cookies.Set(cookie);
        }

        /// <summary>The node for the domain, as seen from the portal at PortalRoot; the one node here.</summary>
        public static LoadbalanceInfo LoadBalance(Guid DomainId, string UserId, string PortalRoot)
        {
            return GetDefaultLBNode();
        }
    }
}
