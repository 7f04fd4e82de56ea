/*
 * Keeps a process-wide cache of storage sign-in details, and each entry can be reached by both its
 * login token and its username. Signin asks the user service for the caller's home storage
 * metadata. It reuses a cached entry for that username when one exists; otherwise it parses the
 * metadata XML into a new entry and caches it. The first cache write starts a background thread
 * that periodically evicts entries whose TokenDays exceeds 1. Every read and write of the table
 * locks on the table itself.
 */
using System;
using System.Collections.Generic;

using System.Collections;
using System.Diagnostics;
using System.ServiceModel;

using System.Threading;
using System.ServiceModel.Channels;
using System.Web;

namespace VelteZo
{
    public class TokenMgmt
    {        
        /// <summary>
        /// Maps both token strings and usernames to the same StorageInfo object, so one entry takes
        /// up two keys, and dropping it means removing both.
        /// </summary>
        private static Hashtable ActiveTokens = new Hashtable();
        private static Thread oThread = null;

        public static user.StorageInfo Signin(string LoginToken)
        {
            UserMgmtLib meta = new UserMgmtLib();
            meta.x_glad_token = LoginToken;
            // This lookup runs on every call, even when the user is already cached, because the
            // username comes from this reply's Reason.
            user.MetaResult iresult = meta.User_GetMeta(null, user.Common.HomeStorageServiceString, "service_storage");

            if (iresult.Success == false)
                return null;

            String Username = iresult.Reason;
            user.StorageInfo info = GetInfoByUser(Username);

            // A cached entry for this username is returned as it is, so its stored token and
            // descriptor are reused.
            if (info != null)
                return info;

            //We are only expecting 1 meta
            if (iresult.MetaList.Count == 0)
                return null;

            // Only the first metadata item is read, and its Value is parsed as the service
            // descriptor XML.
            String servicexml = iresult.MetaList[0].Value;
            info = StoreStorageInfoWithToken(LoginToken, Username, servicexml);

            return info;
        }
        //Called by storage server APIs, to get additional info that are related to actual storage services
        public static user.StorageInfo GetInfoByToken(string token)
        {
            return Signin(token); 
        }

        public static user.StorageInfo StoreStorageInfoWithToken(String token, string Username, string servicexml)
        {
            user.VelteZoDescriptor serviceDescriptor = new user.VelteZoDescriptor();
            serviceDescriptor.fromXml(servicexml);
            user.StorageInfo info = new user.StorageInfo(token, serviceDescriptor);
            info.username = Username;
            CacheLoginToken(token, Username, info);
            return info;
        }

        public static user.StorageInfo GetInfoByUser(string username)
        {
            user.StorageInfo info = null;

            lock (ActiveTokens)
            {
                info = ActiveTokens[username] as user.StorageInfo;
                if (info != null)
                    info.Touch();
            }
            return info;
        }

        public static void CleanupThread()
        {
            while (true)
            {
                try
                {
                    // The sleep is 600000 ms, which is 10 minutes. It comes before the first scan,
                    // so nothing is evicted during the first 10 minutes after the thread starts.
                    Thread.Sleep(600000); //check for cleanup every 10 minutes
                    List<string> cleanup = new List<string>();
                   
                    lock (ActiveTokens)
                    {                        
                        // Keys are gathered here and removed after the loop, because changing a
                        // Hashtable while enumerating its Keys throws.
                        foreach (string key in ActiveTokens.Keys)
                        {
                            user.StorageInfo info = ActiveTokens[key] as user.StorageInfo;
                            if (info == null)
                                continue;
                            if (info.TokenDays > 1)
                            {
                                cleanup.Add(key);
                                // The check runs after the add, so one pass collects at most 11
                                // keys; any remaining expired keys wait for the next pass.
                                if (cleanup.Count > 10)
                                    break; //batch 10
                            }
                        }                        
                        foreach (string key in cleanup)
                            ActiveTokens.Remove(key);
                    }
                }
                catch (Exception ex)
                {
                    // An exception is traced and the loop carries on to the next sleep.
                    System.Diagnostics.Trace.WriteLine(ex.Message); 
                }
            }
        }        

        public static string GetIPAddressString()
        {
            // OperationContext.Current is null outside a WCF operation, so this must run while a
            // request is being served.
            OperationContext context = OperationContext.Current;
            MessageProperties prop = context.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpoint =
                    prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            string ipaddr = endpoint.Address;
            return ipaddr;
        }

        /// <summary>
        /// Stores the entry under both its token and the username. An entry already present
        /// under either key is replaced.
        /// </summary>
        public static void CacheLoginToken(String token, string username, user.StorageInfo info)
        {
            string ipaddr = GetIPAddressString();
            info.ipaddr = ipaddr;

            lock (ActiveTokens)
            {
                // The key is info.Token, not the token argument; StoreStorageInfoWithToken builds
                // info from the same token, so the two match on that path.
                ActiveTokens[info.Token] = info;
                ActiveTokens[username] = info;
                // The check and the start happen under the lock, so only one cleanup thread is
                // created. IsBackground lets the process exit without waiting for it.
                if (oThread == null)
                {
                    oThread = new Thread(new ThreadStart(CleanupThread));
                    oThread.IsBackground = true;
                    oThread.Start();
                }
            }
        }

        public static void RevokeLoginToken(String token)
        {
            // This goes through Signin, which contacts the user service and may cache the entry
            // just before it is removed here. If the token doesn't sign in, nothing is removed.
            user.StorageInfo info = GetInfoByToken(token);
            if (info == null)
                return;
            String storageusername = info.username;
            string ipaddr = info.ipaddr;
            lock (ActiveTokens)
            {
                ActiveTokens.Remove(token);
                ActiveTokens.Remove(storageusername);
            }
        }
    }
}
