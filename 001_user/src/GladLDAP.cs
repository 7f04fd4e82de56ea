using System;
using System.DirectoryServices;

namespace user
{
    /// <summary>
    /// A tenant's directory (LDAP / Active Directory): the endpoint LDAPCfgPage stores encrypted
    /// (tag ldap, ldap_endpoint: server, bind user, password, domain, ldaps, scope OU, one a line).
    /// Searches start at the scope OU under the domain's DC= components.
    /// </summary>
    public class GladLDAP
    {
        public string m_LDAPSvr;
        public string m_User;
        public string m_Pwd;
        public string m_FDomain;
        public string m_OU;
        public bool m_LDAPS;
        public bool HasValidConfig;

        public GladLDAP(Guid DomainId)
        {
            try
            {
                string s = ClusterSettings.GetSingleUserSetting(DomainId, "ldap_endpoint", "ldap");
                string[] parts = string.IsNullOrEmpty(s) ? new string[0] : AccessTicket.Decrypt(s, 1).Split('\n');
                if (parts.Length < 4)
                    return;
                m_LDAPSvr = parts[0];
                m_User = parts[1];
                m_Pwd = parts[2];
                m_FDomain = parts[3];
                m_LDAPS = parts.Length >= 5 && string.Compare(parts[4], "true", true) == 0;
                m_OU = parts.Length >= 6 ? parts[5] : null;
                HasValidConfig = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The entry's Guid; where DirectoryEntry.Guid is not implemented (Mono), its objectGUID,
        /// which Mono hands over as text (the directory stand-in keeps it in that form).
        /// </summary>
        public static Guid EntryGuid(DirectoryEntry Entry)
        {
            try
            {
                return Entry.Guid;
            }
            catch (NotImplementedException)
            {
                return new Guid(Entry.Properties["objectGUID"].Value as string);
            }
        }

        /// <summary>An empty OU keeps the stored scope.</summary>
        public void SetOU(string OU)
        {
            if (!string.IsNullOrEmpty(OU))
                m_OU = OU;
        }

        public void SetFriendlyDomain(string Domain)
        {
            m_FDomain = Domain;
        }

        public SearchResultCollection Search(string Filter, SearchScope Scope, int SizeLimit)
        {
            DirectorySearcher searcher = new DirectorySearcher(Root(m_LDAPS, m_LDAPSvr, m_User, m_Pwd, m_FDomain, m_OU), Filter);
            searcher.SearchScope = Scope;
            searcher.SizeLimit = SizeLimit;
            return searcher.FindAll();
        }

        /// <summary>"DC=corp,DC=example,DC=com" for "corp.example.com", under the OU when one is given.</summary>
        static string BaseDN(string Domain, string OU)
        {
            string dn = "";
            foreach (string dc in (Domain ?? "").Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                dn += (dn.Length == 0 ? "" : ",") + "DC=" + dc;
            if (!string.IsNullOrEmpty(OU))
                dn = OU.IndexOf("DC=", StringComparison.OrdinalIgnoreCase) >= 0 || dn.Length == 0 ? OU : OU + "," + dn;
            return dn;
        }

        static DirectoryEntry Root(bool LDAPS, string Server, string User, string Password, string Domain, string OU)
        {
            return new DirectoryEntry("LDAP://" + Server + "/" + BaseDN(Domain, OU), User, Password,
                LDAPS ? AuthenticationTypes.SecureSocketsLayer : AuthenticationTypes.Secure);
        }

        /// <summary>
        /// Binds to the server with the account and reads the search base; Domain comes back as the
        /// directory names it (its DC= components), ForestRoot reads the server's root naming context.
        /// </summary>
        public static bool VerifyAccountSetting(bool LDAPS, string Server, string User, string Password, ref string Domain, string OU, bool ForestRoot, out string Error)
        {
            Error = "";
            try
            {
                string domain = Domain;
                if (ForestRoot)
                {
                    using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + Server + "/RootDSE", User, Password,
                        LDAPS ? AuthenticationTypes.SecureSocketsLayer : AuthenticationTypes.Secure))
                    {
                        string ctx = rootDse.Properties["rootDomainNamingContext"].Value as string ?? rootDse.Properties["namingContexts"].Value as string;
                        if (!string.IsNullOrEmpty(ctx))
                            domain = ctx.Replace("dc=", "").Replace("DC=", "").Replace(",", ".");
                    }
                }
                using (DirectoryEntry root = Root(LDAPS, Server, User, Password, domain, OU))
                using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=*)"))
                {
                    searcher.SearchScope = SearchScope.Base;
                    if (searcher.FindOne() == null)
                    {
                        Error = "no entry at " + BaseDN(domain, OU);
                        return false;
                    }
                }
                Domain = domain;
                return true;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
        }
    }
}
