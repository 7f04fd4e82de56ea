/*
 * Exercises the user-management REST service end to end against a running host. Each test calls
 * NewTenant, which registers a fresh tenant with a system token and signs its root admin in, then
 * drives sign-in, seat limits, passwords, metadata, quotas, storage and apps, domain and peer
 * shares, and liveness. Most calls go through UserMgmtLib, which keeps the session token on the
 * instance after User_UserLogin. Operations it lacks are sent raw by Call as namespaced XML POSTs
 * or header-authenticated GETs, and Get fetches plain GET replies. NewEmail gives every account a
 * random address so tests and repeated runs never reuse an e-mail the service already holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The user-management service (022) over HTTP at :8080/rest/, through 009's UserMgmtLib, against
    /// the host and database that scripts/start.sh brings up.
    /// </summary>
    public class UserMgmtTests
    {
        /// <summary>
        /// Call and Get append the operation name straight onto this, so it must end with a slash.
        /// </summary>
        public const string Rest = "http://localhost:8080/rest/";
        /// <summary>
        /// Call places the wrapper element and each field element in this namespace.
        /// </summary>
        static readonly XNamespace T = "http://tempuri.org/";

        internal static string NewEmail(string who) { return who + Guid.NewGuid().ToString("N").Substring(0, 10) + "@test.example"; }

        /// <summary>
        /// Pairs up a flat name, value, name, value list, e.g. ("UserPlan", "3", "StoragePlan",
        /// "1000") gives two entries; the count must be even, or pairs[i + 1] runs past the end and
        /// throws.
        /// </summary>
        static List<NamedValue> Info(params string[] pairs)
        {
            var list = new List<NamedValue>();
            for (int i = 0; i < pairs.Length; i += 2) list.Add(new NamedValue { Name = pairs[i], Value = pairs[i + 1] });
            return list;
        }

        /// <summary>Registers a new tenant (system token) and signs its root admin in.</summary>
        internal static UserMgmtLib NewTenant(out string email, int userPlan = 3)
        {
            // UserPlan is the seat count B2 relies on (three), and StoragePlan 1000 is the domain
            // quota B4 and B6 check.
            email = NewEmail("root");
            // Registration needs a system token issued for "user_registeradmin"; B2 shows the
            // reason returned without one.
            var sys = new UserMgmtLib(Rest) { x_glad_sys_token = AccessTicket.GetSystemToken("user_registeradmin") };
            Result r = sys.User_RegisterAdminUser("Ada", "Root", email, "pw1", "Org", Info("UserPlan", userPlan.ToString(), "StoragePlan", "1000"));
            Assert.True(r.Success, r.Reason);
            // A second instance for the admin, so its token comes from the login and not from the
            // system token.
            var lib = new UserMgmtLib(Rest);
            // The login stores the session token on lib, which later tests read as x_glad_token;
            // that is why the instance is returned and the LoginResult is dropped.
            LoginResult lr = lib.User_UserLogin(email, "pw1");
            Assert.True(lr.Success, lr.Reason);
            return lib;
        }

        /// <summary>A raw call for operations UserMgmtLib has no method for; returns the reply XML.</summary>
        static string Call(string op, string wrapper, string token, params string[] fields)
        {
            // A null wrapper means GET with no body; otherwise fields alternate name and text,
            // e.g. ("Token", t, "License", "LIC-1") posts AddLicense holding Token and License
            // children.
            var req = (HttpWebRequest)WebRequest.Create(Rest + op);
            req.Method = wrapper == null ? "GET" : "POST";
            if (token != null) req.Headers["x-glad-token"] = token;
            if (req.Method == "POST")
            {
                req.ContentType = "application/xml; charset=utf-8";
                var body = new XElement(T + wrapper);
                for (int i = 0; i < fields.Length; i += 2) body.Add(new XElement(T + fields[i], fields[i + 1]));
                // XElement.ToString writes no XML declaration; the bytes are UTF-8 to match the
                // content type.
                byte[] b = Encoding.UTF8.GetBytes(body.ToString());
                using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            // GetResponse throws WebException on an error HTTP status, so such a failure ends the
            // test with an exception rather than a reply to inspect.
            using (var resp = req.GetResponse())
            using (var reader = new StreamReader(resp.GetResponseStream()))
                return reader.ReadToEnd();
        }

        static string Get(string path)
        {
            // WebClient suffices for GETs that need no token header.
            using (var wc = new WebClient()) return wc.DownloadString(Rest + path);
        }

        [Fact]
        public void B1_SignInOutAndUserById()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            // Signs in again on the same instance because NewTenant discarded its LoginResult.
            LoginResult lr = lib.User_UserLogin(email, "pw1");
            Assert.Equal(email, lr.User.Email);
            Assert.True(lr.User.IsRootAdmin);
            Assert.Equal(lr.User.Email, lib.User_GetUserById(lr.User.UserGuid.ToString()).User.Email);
            // The JSON login reply is checked by substring, not parsed.
            Assert.Contains("\"Success\":true", Call("jsonlogin", "JsonLogin", null, "username", email, "password", "pw1"));
            Assert.True(lib.User_UserLogout().Success);

            // A wrong password or a forged token is refused.
            Assert.False(new UserMgmtLib(Rest).User_UserLogin(email, "nope").Success);
            // Keeps the real token's length and tail but replaces its first two characters, so the
            // call below succeeds only if such a token were accepted.
            var forged = new UserMgmtLib(Rest) { x_glad_token = "00" + lib.x_glad_token.Substring(2) };
            // A refused token shows as Success false, not as an exception.
            Assert.False(forged.User_GetMeta(null, null, "acct_info").Success);
        }

        [Fact]
        public void B2_UsersWithSeatLimit()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email, 3);
            string sub = NewEmail("sub");
            Result r = lib.User_CreateUserEx("Bo", "Sub", sub, "pw2", false, false, null, null);
            Assert.True(r.Success, r.Reason);
            // CreateUser and CreateUserEx both use up seats.
            r = lib.User_CreateUser("Di", "Sub", NewEmail("sub"), "pw4", false, false, null);
            Assert.True(r.Success, r.Reason);
            // Root and two users fill a plan of three seats.
            r = lib.User_CreateUserEx("Cy", "Sub", NewEmail("sub"), "pw3", false, false, null, null);
            // This would be the fourth account on a three-seat plan.
            Assert.Equal(FAILED_REASON.FAILED_USERQUOTAEXCEEDED.ToString(), r.Reason);

            EnumUserResult users = lib.User_EnumUser(false, null);
            // Root plus the two users; passing true below lists one fewer entry.
            Assert.Equal(3, users.UserList.Count);
            Assert.Equal(2, lib.User_EnumUser(true, null).UserList.Count);
            // Find returns null if sub is missing, and the UserGuid read then throws.
            Guid subId = users.UserList.Find(u => u.Email == sub).UserGuid;
            Assert.Equal("Bo", lib.User_QueryUserInformation(subId).FirstName);
            LoginResult subLogin = new UserMgmtLib(Rest).User_UserLogin(sub, "pw2");
            Assert.True(subLogin.Success, subLogin.Reason);

            // A system token with another label still serves SysEnumUser.
            var sys = new UserMgmtLib(Rest) { x_glad_sys_token = AccessTicket.GetSystemToken("test") };
            Assert.Contains(sys.User_SysEnumUser(sub).UserList, u => u.Email == sub);

            Result deleted = lib.User_DeleteUser(sub, true);
            Assert.True(deleted.Success, deleted.Reason);
            // The deleted account can no longer sign in with its old password.
            Assert.False(new UserMgmtLib(Rest).User_UserLogin(sub, "pw2").Success);

            // The fields registeruser requires, and its system token.
            var reg = new UserMgmtLib(Rest) { x_glad_sys_token = AccessTicket.GetSystemToken("user_registeradmin") };
            // Organisation is null here too, yet the reason reported is the missing first name.
            Assert.Equal(FAILED_REASON.FAILED_NOFIRSTNAME.ToString(), reg.User_RegisterAdminUser(null, "L", NewEmail("x"), "p", null, null).Reason);
            // An e-mail that already has an account gets no second one.
            Assert.Equal(FAILED_REASON.CREATE_USER_ACCOUNT_ALREADY_EXIST.ToString(), reg.User_RegisterAdminUser("F", "L", email, "p", "Org", null).Reason);
            // No system token is set on this instance.
            Assert.Equal(FAILED_REASON.FAILED_SYSINVALID.ToString(),
                new UserMgmtLib(Rest).User_RegisterAdminUser("F", "L", NewEmail("x"), "p", null, null).Reason);
        }

        [Fact]
        public void B3_PasswordsEmailAndName()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            // Changes the password on the signed-in session; the fresh login confirms pw5 works.
            Assert.True(lib.UserChangePassword("pw1", "pw5").Success);
            Assert.True(new UserMgmtLib(Rest).User_UserLogin(email, "pw5").Success);

            var sys = new UserMgmtLib(Rest) { x_glad_sys_token = AccessTicket.GetSystemToken("test") };
            // Only the success of the token request is checked; the reset below does not use its
            // value.
            Result tok = sys.UserGetChangePasswordToken(email);
            Assert.True(tok.Success, tok.Reason);
            Assert.True(sys.User_UserResetPassword(email, "pw6").Success);
            Assert.True(new UserMgmtLib(Rest).User_UserLogin(email, "pw6").Success);

            // Signs in again with pw6 to get the UserGuid that the e-mail and name changes take.
            LoginResult lr = lib.User_UserLogin(email, "pw6");
            string moved = NewEmail("moved");
            Assert.True(lib.UserChangeEmail(lr.User.UserGuid, moved).Success);
            Assert.True(lib.UserChangeName(lr.User.UserGuid.ToString(), "Eve", "New").Success);
            // Signing in with the new address and reading the new first name confirms both
            // changes.
            LoginResult after = new UserMgmtLib(Rest).User_UserLogin(moved, "pw6");
            Assert.True(after.Success, after.Reason);
            Assert.Equal("Eve", after.User.FirstName);
        }

        [Fact]
        public void B4_MetaAndAccountInfo()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            // Put, get and delete round trip for one key in the "prefs" group; delete names the
            // value as well.
            Assert.True(lib.User_PutMeta(null, "color", "blue", "prefs").Success);
            MetaResult mr = lib.User_GetMeta(null, "color", "prefs");
            Assert.Equal("blue", mr.MetaList[0].Value);
            Assert.True(lib.User_DeleteMeta(null, "color", "prefs", "blue").Success);
            // Once the key is deleted the list comes back empty, not null.
            Assert.Empty(lib.User_GetMeta(null, "color", "prefs").MetaList);

            // Setting Company leaves StoragePlan from registration in place, as the check below
            // shows.
            Assert.True(lib.User_SetAccountInfo(Info("Company", "Acme")).Success);
            Assert.Equal("Acme", lib.User_GetAcctInfoMeta("Company"));
            MetaResult info = lib.User_GetAccountInfo(null);
            Assert.Contains(info.MetaList, nv => nv.Name == "StoragePlan" && nv.Value == "1000");
        }

        [Fact]
        public void B5_Licences()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            string token = lib.x_glad_token;
            // Licence operations take the token in the body, with no header; success is read off
            // the reply XML by substring.
            Assert.Contains(">true</Success>", Call("addlicense", "AddLicense", null, "Token", token, "License", "LIC-1"));
            Assert.Contains("LIC-1", Call("enumlicense", "EnumLicense", null, "Token", token));
            // The delete reply is not checked; the enum after it confirms removal.
            Call("deletelicense", "DeleteLicense", null, "Token", token, "License", "LIC-1");
            Assert.DoesNotContain("LIC-1", Call("enumlicense", "EnumLicense", null, "Token", token));
            // Disabling the already-deleted licence is checked only for the reply element, not for
            // success.
            Assert.Contains("DisableLicenseResult", Call("disablelicense", "DisableLicense", null, "Token", token, "License", "LIC-1"));
        }

        [Fact]
        public void B6_Quota()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            // A root admin's quota is the domain's (StoragePlan 1000); a user's own is set by the admin.
            string sub = NewEmail("sub");
            Assert.True(lib.User_CreateUser("Gus", "Sub", sub, "pw", false, false, null).Success);
            // The user's own 5000 is accepted even though it exceeds the domain's 1000.
            Assert.True(lib.User_SetStorageQuota(sub, 5000).Success);
            QuotaResult subQuota = lib.User_GetStorageQuota(sub);
            Assert.Equal(5000, subQuota.Quota);
            Assert.Equal(1000, subQuota.DomainQuota);
            // Null asks for the caller's own quota; its Used is the baseline for the report below.
            QuotaResult q = lib.User_GetStorageQuota(null);
            Assert.True(q.Success, q.Reason);
            Assert.Equal(1000, q.Quota);
            // With 0 and 300 as its last two arguments, Used rises by exactly 300, e.g. 0 to 300.
            QuotaResult changed = lib.User_ReportChange(true, "Documents/a.txt", 0, 300);
            Assert.True(changed.Success, changed.Reason);
            Assert.Equal(q.Used + 300, lib.User_GetStorageQuota(null).Used);
            // Sign-in answers the user's own figures, as getuserbyid does.
            var subLib = new UserMgmtLib(Rest);
            // The login result is ignored; had it failed, the ReportChange check below would fail.
            subLib.User_UserLogin(sub, "pw");
            Assert.True(subLib.User_ReportChange(true, "Documents/b.txt", 0, 200).Success);
            SingleUser signedIn = new UserMgmtLib(Rest).User_UserLogin(sub, "pw").User;
            // A new user starts at zero, so one 200 report gives QuotaUsed 200.
            Assert.Equal(new[] { 5000L, 200L }, new[] { signedIn.Quota, signedIn.QuotaUsed });
            SingleUser byId = lib.User_GetUserById(signedIn.UserGuid.ToString()).User;
            Assert.Equal(new[] { byId.Quota, byId.QuotaUsed }, new[] { signedIn.Quota, signedIn.QuotaUsed });
            // Only that this call does not throw is checked.
            lib.User_ReportDirChange("Documents");
        }

        [Fact]
        public void B7_StorageAndApps()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            var gsd = new VelteZoDescriptor { Name = "mine", Guid = Guid.NewGuid().ToString(), Endpoint = "http://localhost:8080/gladstor/g.svc/" };
            // The descriptor goes as its XML along with its Guid.
            Assert.True(lib.User_AddStorage(gsd.Guid, gsd.toXml()).Success);
            // Adding the same descriptor twice fails on its name.
            Assert.Equal(FAILED_REASON.FAILED_STORAGENAMEEXISTS.ToString(), lib.User_AddStorage(gsd.Guid, gsd.toXml()).Reason);
            var noEndpoint = new VelteZoDescriptor { Guid = Guid.NewGuid().ToString() };
            // A descriptor with only a Guid fails on the missing endpoint first.
            Assert.Equal(FAILED_REASON.FAILED_ENDPOINTEMPTY.ToString(), lib.User_AddStorage(noEndpoint.Guid, noEndpoint.toXml()).Reason);
            // Checked before removal, while the storage is still listed for the user.
            Assert.Contains(gsd.Guid, Call("getssbyuser", "GetStorageServiceByUser", null, "Token", lib.x_glad_token));
            Assert.True(lib.User_RemoveStorage(gsd.Guid).Success);

            // Needs at least one storage on the host; the first is fetched again by Uid and names
            // must match.
            List<AppNode> storages = lib.App_EnumStorage();
            Assert.NotEmpty(storages);
            Assert.Equal(storages[0].Name, lib.App_GetStorage(storages[0].Uid).Name);
            Assert.Contains("Namespace", Get("enumapps"));
            Guid app = Guid.NewGuid();
            // "true" for AddOrDelete adds the app; the reply is not checked, only the listing
            // after it.
            Call("setappbyuser", "SetAppsByUser", null, "Token", lib.x_glad_token, "AppGuid", app.ToString(), "AppName", "Notes", "AddOrDelete", "true");
            Assert.Contains("Notes", Call("getappbyuser", "GetAppsByUser", null, "Token", lib.x_glad_token));
        }

        [Fact]
        public void B8_DomainSharesAndAclMerge()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            string sub = NewEmail("sub");
            // CreateUser returns the new user's GUID in Context; a non-GUID value makes new Guid
            // throw FormatException.
            Guid subId = new Guid(lib.User_CreateUser("Fi", "Sub", sub, "pw", false, false, null).Context);
            Assert.True(lib.User_AddShare("Team", "Documents/Team", false).Success);
            // Looked up by name to get the uid that every ACL call takes.
            Share share = lib.User_EnumPublishedShare().ShareList.Find(s => s.ShareName == "Team");
            // Share names are unique per tenant, whatever the path.
            Assert.Equal(FAILED_REASON.FAILED_EXISTSHARENAME.ToString(), lib.User_AddShare("Team", "x", false).Reason);

            // Read granted to the user and write to the whole domain merge into one share.
            Assert.True(lib.User_AddShareACL(subId, share.ShareUid, true, true, false).Success);
            // The domain's GUID is granted to as if it were a user.
            Guid domain = lib.User_UserLogin(email, "pw1").User.DomainId;
            Assert.True(lib.User_AddShareACL(domain, share.ShareUid, true, false, true).Success);
            // The two grants stay separate ACL entries even though the user view merges them.
            Assert.Equal(2, lib.User_EnumShareACL(share.ShareUid, true, false).ACLList.Count);
            var sys = new UserMgmtLib(Rest) { x_glad_sys_token = AccessTicket.GetSystemToken("test") };
            ShareForSysResult forSub = sys.SysEnumShareForUser(subId);
            ShareForSys merged = Assert.Single(forSub.ShareList, s => s.ShareUid == share.ShareUid);
            Assert.True(merged.CanRead && merged.CanWrite);
            var subLib = new UserMgmtLib(Rest);
            subLib.User_UserLogin(sub, "pw");
            // Null wrapper makes this a GET, with the signed-in user's token in the header.
            Assert.Contains("Team", Call("usrenumshare", null, subLib.x_glad_token));

            Assert.True(lib.User_RemoveShareACL(subId, share.ShareUid).Success);
            Assert.True(lib.User_RemoveShare(share.ShareUid).Success);
            // Team was the only share, so the list is now empty.
            Assert.Empty(lib.User_EnumPublishedShare().ShareList);

            // Expired shares drop out of the user's list; every live one stays, wherever they sort.
            // (addshare counts Minutes from 8888-08-08 08:08.)
            long past = -(long)(new DateTime(8888, 8, 8, 8, 8, 0) - DateTime.Now).TotalMinutes - 5;
            // X shares get the past offset and true, L shares 60 minutes; if now is N minutes
            // before the base time, past is -N - 5, landing five minutes ago.
            foreach (string name in new[] { "L0", "L1", "L2", "L3", "X0", "X1" })
                Assert.True(lib.User_AddShare(name, "Documents/" + name, name[0] == 'X', name[0] == 'X' ? past : 60).Success);
            // A domain-wide grant on each share is what makes it reach the user.
            foreach (Share s in lib.User_EnumPublishedShare().ShareList)
                Assert.True(lib.User_AddShareACL(domain, s.ShareUid, true, true, false).Success);
            // Sorting removes any dependence on server order; the exact match proves X0 and X1 are
            // gone and all four L shares remain.
            Assert.Equal(new[] { "L0", "L1", "L2", "L3" }, sys.SysEnumShareForUser(subId).ShareList.Select(s => s.ShareName).OrderBy(n => n));
        }

        [Fact]
        public void B9_PeerShares()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            Assert.Contains("Hello World Peer Share", Get("peerhelloworld"));
            // The returned Guid identifies the share to the peer ACL calls below.
            GuidResult added = lib.User_PeerAddShare("Report", "Documents/report.pdf", false, "memo", null, false);
            Assert.True(added.Success, added.Reason);
            Assert.Single(lib.User_PeerEnumPublishedShare().ShareList);
            string friend = NewEmail("friend");
            // The friend has no account; the grant is by e-mail alone.
            Assert.True(lib.User_PeerAddShareACL(friend, added.Guid, true, false, false, null).Success);

            // Peer ACL listing and share removal go by path, while ACL grants and removal go by
            // the share's Guid.
            PeerACLResult acls = lib.User_PeerEnumShareACL("Documents/report.pdf");
            PeerShareACL acl = Assert.Single(acls.ACLList);
            Assert.Contains("ShareFile.aspx?t=", acl.PublicLink);
            Assert.Single(lib.User_PeerEnumShareReceived(friend).ACLList);
            Assert.False(new UserMgmtLib(Rest).User_PeerEnumShareReceived(friend).Success);   // not for a caller who is not signed in

            // Takes the text after the first "t=" up to the next '&' and unescapes it, e.g.
            // "t=ab%2Bc&e=" gives "ab+c".
            string ticket = Uri.UnescapeDataString(acl.PublicLink.Split(new[] { "t=" }, StringSplitOptions.None)[1].Split('&')[0]);
            LoginResult peer = new UserMgmtLib(Rest).User_PeerGetToken(ticket, friend);
            Assert.True(peer.Success, peer.Reason);
            // Changing the ticket's first two characters must be refused.
            Assert.False(new UserMgmtLib(Rest).User_PeerGetToken("AB" + ticket.Substring(2), friend).Success);

            Assert.True(lib.User_PeerRemoveShareACL(added.Guid, friend).Success);
            Assert.True(lib.User_PeerRemoveShare("Documents/report.pdf").Success);
            Assert.Empty(lib.User_PeerEnumPublishedShare().ShareList);
        }

        [Fact]
        public void B9_PeerShareLinkMailed()
        {
            string email;
            UserMgmtLib lib = NewTenant(out email);
            GuidResult added = lib.User_PeerAddShare("Plan", "Documents/plan.txt", false, "memo", null, false);
            string friend = NewEmail("friend");
            Assert.True(lib.User_PeerAddShareACL(friend, added.Guid, true, false, false, null).Success);

            // The SMTP stand-in (maildev, started by scripts/start.sh) answers what it received for friend.
            string mail;
            // The mail catcher's API is filtered by recipient and its reply is searched as plain
            // text.
            using (var wc = new WebClient()) mail = wc.DownloadString("http://127.0.0.1:1080/api/email?to.address=" + Uri.EscapeDataString(friend));
            // Group 1 is the ticket and group 2 the recipient, each ending at '&' or a quote, and
            // the match needs "&d=" after them.
            var link = System.Text.RegularExpressions.Regex.Match(mail, "ShareFile\\.aspx\\?t=([^&\"]+)&e=([^&\"]+)&d=");
            // The whole mail dump is the failure message, to show what arrived.
            Assert.True(link.Success, mail);
            Assert.Equal(friend, Uri.UnescapeDataString(link.Groups[2].Value));
            Assert.True(new UserMgmtLib(Rest).User_PeerGetToken(Uri.UnescapeDataString(link.Groups[1].Value), friend).Success);
        }

        [Fact]
        public void B10_Liveness()
        {
            // Unauthenticated liveness checks; echo returns the path segments it was given.
            Assert.Contains("Hello World", Get("helloworld"));
            Assert.Contains("a/b", Get("echo/a/b"));
        }
    }
}
