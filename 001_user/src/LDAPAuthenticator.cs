using System;
using System.DirectoryServices;
using VelteZo;

namespace user
{
    public static class LDAPAuthenticator
    {
        /// <summary>
        /// A directory user by its object Guid, from the directory the setting LDAPPath names
        /// (e.g. LDAP://127.0.0.1/dc=example,dc=org). Null when no directory is set up or the
        /// user is not in it.
        /// </summary>
        public static SingleUser GetUserFromLDAP(string uid)
        {
            return FindByGuid(uid, found =>
            {
                SingleUser su = new SingleUser();
                su.UserGuid = WebServiceLib.IsGuid(uid);
                su.Email = First(found, "mail");
                su.FirstName = First(found, "givenName");
                su.LastName = First(found, "sn");
                su.IsActivated = true;
                su.UserType = Common.LDAP_ADS_USER;
                return su;
            });
        }

        /// <summary>What Read makes of the directory object with this object Guid, or null when there is none.</summary>
        internal static T FindByGuid<T>(string uid, Func<SearchResult, T> Read) where T : class
        {
            string path = Utils.GetTallanorSetting("LDAPPath");
            Guid id = WebServiceLib.IsGuid(uid);
            if (String.IsNullOrEmpty(path) || id == Guid.Empty)
                return null;
            string filter = "(objectGUID=";
            foreach (byte b in id.ToByteArray())
                filter += "\\" + b.ToString("x2");
            using (DirectoryEntry root = new DirectoryEntry(path))
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter + ")"))
            {
                SearchResult found = searcher.FindOne();
                return found == null ? null : Read(found);
            }
        }

        internal static string First(SearchResult found, string name)
        {
            return found.Properties.Contains(name) ? found.Properties[name][0].ToString() : null;
        }
    }
}
