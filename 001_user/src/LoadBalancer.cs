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
    }

    /// <summary>
    /// Picks the node that serves a domain. The node's addresses come from the settings
    /// UserManagementRoot, NamespaceServer, LocalStorageEndPoint, PortalServer, FileProxyEndPoint
    /// and SvrAddr (the node's external name, as http://name); an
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
    }
}
