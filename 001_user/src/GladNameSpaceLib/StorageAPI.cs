using System;
using System.Collections.Generic;
using user;
using VelteZo;

namespace GladNameSpaceLib
{
    /// <summary>
    /// The namespace service (setting NamespaceServer) reached on a user's behalf: each call carries an
    /// identity token of that user.
    /// </summary>
    public class StorageAPI
    {
        public StorageAPI(Dictionary<string, string> Headers) { }

        /// <summary>One page of the user's folder Container, from Marker on.</summary>
        public DirResult Dir(Guid UserId, string Container, bool FolderOnly, string Marker, int MaxKeys, object Context)
        {
            WcfClientLibStorage ns = new WcfClientLibStorage(AccessTicket.GetIdentityTicket(0, UserId), null);
            ns.UserEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
            return ns.Storage_Dir(Container, Marker, MaxKeys, FolderOnly);
        }
    }
}
