/*
 * Keeps a small name/value session in the "y-glad-state" cookie. The cookie holds Base64 of UTF-8
 * text, with one "name<TAB>value" pair per line. GetSessionObject parses it once per page instance
 * into m_Session. GetSessionValue reads from it, and AddOrSetValue changes it and calls
 * SaveSessionObject, which rewrites the whole cookie through LoadBalancer.SetDomainCookie. Typed
 * properties wrap particular keys, and GetBrandingSettingObjectId chooses the id that branding
 * lookups use.
 */
using System;
using System.Collections;
using System.Text;

using GladPageUILib;
using user;

namespace WelreTor
{
    public class MasterBase : GladMasterPage
    {
        private Hashtable m_Session = null;

        public void GetSessionObject()
        {
            // The cookie is parsed only once per instance. Later changes live in m_Session and are
            // written back on each save.
            if (m_Session != null)
                return;

            m_Session = new Hashtable();
            if (Request.Cookies["y-glad-state"] == null)
                return;

            // Text that is not valid Base64 makes FromBase64String throw a FormatException.
            byte[] data = Convert.FromBase64String(Request.Cookies["y-glad-state"].Value);
            string text = Encoding.UTF8.GetString(data);
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string[] pair = lines[i].Split('\t');
                // Lines without exactly one tab are dropped. A name repeated in the cookie makes
                // Hashtable.Add throw.
                if (pair.Length == 2)
                    m_Session.Add(pair[0], pair[1]);
            }
        }

        public string GetSessionValue(string name)
        {
            GetSessionObject();
            return m_Session[name] as string;
        }

        public void AddOrSetValue(string name, string value)
        {
            GetSessionObject();
            // Passing a null value removes the key. Every call, even one that changes nothing,
            // rewrites the cookie.
            if (m_Session[name] != null)
                m_Session.Remove(name);
            if (value != null)
                m_Session.Add(name, value);
            SaveSessionObject();
        }

        /// <summary>
        /// Names and values must not contain tabs or newlines, because GetSessionObject splits on
        /// them when reading back. The key order is whatever the Hashtable enumerates.
        /// </summary>
        public void SaveSessionObject()
        {
            StringBuilder sb = new StringBuilder();
            foreach (object key in m_Session.Keys)
            {
                object value = m_Session[key];
                if (sb.Length != 0)
                    sb.Append("\n");
                sb.Append(key.ToString());
                sb.Append("\t");
                sb.Append(value.ToString());
            }

            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            string encoded = Convert.ToBase64String(data, Base64FormattingOptions.None);
            SetDomainCookie("y-glad-state", encoded);
        }

        public void SetDomainCookie(string name, string value)
        {
            LoadBalancer.SetDomainCookie(name, value, Request, Response);
        }

        public Guid PageCompanyId
        {
            get
            {
                // A missing or unparsable "resellerid" gives Guid.Empty.
                string value = GetSessionValue("resellerid");
                if (value == null)
                    return Guid.Empty;

                Guid id = Guid.Empty;
                Guid.TryParse(value, out id);
                return id;
            }
            set
            {
                AddOrSetValue("resellerid", value.ToString());
            }
        }

        public bool SessionFromClient
        {
            get
            {
                // A user agent containing ";DotNetBrowser" counts as a client session whatever the
                // cookie says. Otherwise only "sfc" equal to "yes", in any case, counts.
                if (Request.UserAgent != null && Request.UserAgent.Contains(";DotNetBrowser"))
                    return true;

                string value = GetSessionValue("sfc");
                if (string.IsNullOrEmpty(value))
                    return false;
                if (string.Compare(value, "yes", true) == 0)
                    return true;
                return false;
            }
            set
            {
                if (value)
                    AddOrSetValue("sfc", "yes");
                else
                    AddOrSetValue("sfc", "no");
            }
        }

        public string SessionDomainId
        {
            get
            {
                return GetSessionValue("domainid");
            }
            set
            {
                AddOrSetValue("domainid", value);
            }
        }

        /// <summary>
        /// Tries these sources in order: the reseller id, the session domain, the "y-glad-brid"
        /// cookie, the domain of the user named by the login token, and finally the first label of
        /// a host with at least three labels. For example, "sub.example.com" looks up "sub". The
        /// last two results are cached in the y-glad-brid cookie. Any exception, such as a
        /// malformed Guid, ends in Guid.Empty.
        /// </summary>
        public Guid GetBrandingSettingObjectId()
        {
            try
            {
                Guid companyId = PageCompanyId;
                if (companyId != Guid.Empty)
                    return companyId;

                if (!string.IsNullOrEmpty(SessionDomainId))
                    return new Guid(SessionDomainId);

                if (Request.Cookies["y-glad-brid"] != null)
                    return new Guid(Request.Cookies["y-glad-brid"].Value);

                string loginToken = GetLoginSessionToken();
                if (!string.IsNullOrEmpty(loginToken))
                {
                    GuidResult userId = AccessTicket.GetUserGuidByIdentityTicket(loginToken);
                    if (userId.Success)
                    {
                        SingleUser userObject = GladUserMgr.GetUserObject(userId.Guid);
                        if (userObject != null)
                        {
                            if (userObject.DomainId != Guid.Empty)
                            {
                                SetDomainCookie("y-glad-brid", userObject.DomainId.ToString());
                                return userObject.DomainId;
                            }
                        }
                    }
                }

                Uri url = Request.Url;
                string[] hostParts = url.Host.Split('.');
                if (hostParts.Length >= 3)
                {
                    string brandingOrg = ClusterSettings.GetSingleSetting(hostParts[0], ClusterSettings.m_TagBrandingOrg);
                    if (!string.IsNullOrEmpty(brandingOrg))
                    {
                        SetDomainCookie("y-glad-brid", brandingOrg);
                        return new Guid(brandingOrg);
                    }
                }
            }
            catch (Exception)
            {
            }

            return Guid.Empty;
        }

        public string GetBrandingSetting(string name)
        {
            return GladBrandingMgr.GetBrandingSetting(GetBrandingSettingObjectId(), name);
        }

        public string GetProductName()
        {
            return GladBrandingMgr.GetProductName(GetBrandingSettingObjectId());
        }

        public string OriginalUserId
        {
            get
            {
                return GetSessionValue("oui");
            }
        }
    }
}
