/*
 * Exercises the namespace service end to end, mostly through the XML Post helper and Field reader
 * imported from NamespaceTests, with direct storage clients and raw HTTP uploads alongside.
 * TenantWithTeam builds the fixture that most tests start from: a home-storage tenant, a sub-user,
 * a share of the tenant's Documents named Team with a read and write grant for that sub-user, and
 * the sub-user's token. Folder permissions, group rights and subscriptions are then layered on
 * that Team share, so its paths and the sub-user's Documents paths name the same folders.
 * PutUpload returns only the HTTP status, which lets tests assert refusals. Mail is checked by
 * reading received messages per recipient from a local HTTP endpoint.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;
using static Enterprise.Tests.NamespaceTests;

namespace Enterprise.Tests
{
    /// <summary>
    /// The namespace service's (019) shares, team folders, folder permissions, subscriptions,
    /// change log, file meta, e-mail and payment, at /namespace/n.svc/.
    /// </summary>
    public class NamespaceShareTests
    {
        /// <summary>A tenant with home storage, and a sub-user reaching its Documents as team folder "Team".</summary>
        static string TenantWithTeam(out string subToken, out Guid subId, out Guid domain)
        {
            // Delegates to the full overload and discards the admin library and tenant e-mail,
            // which callers of this form never use.
            UserMgmtLib admin;
            string email;
            return TenantWithTeam(out subToken, out subId, out domain, out admin, out email);
        }

        /// <summary>
        /// The order matters: the share must exist before its ACL can name its Guid, and the domain
        /// comes from a fresh admin login because the create result's Context carries only the new
        /// sub-user's id.
        /// </summary>
        static string TenantWithTeam(out string subToken, out Guid subId, out Guid domain, out UserMgmtLib admin, out string email)
        {
            string subEmail;
            string token = NewHomeUser(out admin, out email);
            subEmail = UserMgmtTests.NewEmail("sub");
            Result sub = admin.User_CreateUserEx("Bo", "Sub", subEmail, "pw2", false, true, null, null);
            Assert.True(sub.Success, sub.Reason);
            // Context holds the new user's id as text; new Guid throws on anything else, which
            // fails the test here rather than later.
            subId = new Guid(sub.Context);
            // AddShare answers with the new share's Guid; "Team" is the name under which the
            // sub-user reaches the tenant's Documents.
            Guid team = new Guid(Field(Post("addshare", "AddShare", token, "Name", "Team", "PathLocation", "Documents"), "Guid"));
            // The grant gives read and write on the whole share, and later tests rely on it as the
            // baseline that folder permissions then narrow.
            Assert.Equal("true", Field(Post("addshareacl", "AddShareACL", token, "UserGuid", subId.ToString(), "ShareGuid", team.ToString(), "CanRead", "true", "CanWrite", "true"), "Success"));
            subToken = Login(subEmail, "pw2");
            domain = admin.User_UserLogin(email, "pw1").User.DomainId;
            return token;
        }

        /// <summary>An upload through a proxied PUT handler (019's, which tells the domain of the change, unless another is given).</summary>
        static HttpStatusCode PutUpload(string token, string path, string text, string handler = "http://localhost/namespace/proxiedputupload.up")
        {
            // A fresh HttpClient per call, disposed at once; .Result blocks until the response
            // arrives.
            using (var http = new System.Net.Http.HttpClient())
            {
                var put = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Put, handler) { Content = new System.Net.Http.StringContent(text) };
                // Both the target path and the session token travel in x-glad headers, not in the
                // query string.
                put.Headers.Add("x-glad-altpath", path);
                put.Headers.Add("x-glad-token", token);
                // SendAsync does not throw on an error status, so a 401 comes back as a value the
                // caller can assert on.
                return http.SendAsync(put).Result.StatusCode;
            }
        }

        [Fact]
        public void D6_PeerShareAndItsAcl()
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            // A single file (IsDir false) with no password and no expiry, since WillExpire is
            // false and Minutes is 0; the answer's Guid field names the new share.
            string share = Field(Post("peeraddshare", "PeerAddShare", token, "Name", "Plan", "PathLocation", "Documents/plan.txt", "IsDir", "false",
                "Memo", "m", "Password", "", "WillExpire", "false", "Minutes", "0", "FileSize", "10"), "Guid");
            // The GET endpoints read the token from the x-glad-token header.
            var wc = new WebClient { Headers = { ["x-glad-token"] = token } };
            Assert.Contains("Documents/plan.txt", wc.DownloadString(NS + "peerenumpublishedshare"));
            string friend = UserMgmtTests.NewEmail("friend");
            // The grant is given to an e-mail address that was never registered, so an ACL by
            // address does not need an existing user.
            Assert.Equal("true", Field(Post("peeraddshareacl", "PeerAddShareACL", token, "UserEmail", friend, "ShareGuid", share,
                "CanRead", "true", "CanWrite", "false", "CanDelete", "false", "Password", "", "ExpireMinutes", "0"), "Success"));
            // The ACL is listed by the shared path, not by the share's Guid returned above.
            Assert.Contains(friend, Post("peerenumshareacl", "PeerEnumShareACL", token, "PathLocation", "Documents/plan.txt").ToString());
        }

        [Fact]
        public void D7_TeamFolderPublishedToMember()
        {
            string subToken;
            Guid subId, domain;
            string token = TenantWithTeam(out subToken, out subId, out domain);
            // The member's view: published folders are listed for the sub-user's own id, under its
            // own token.
            XElement folders = Post("getpublishedfolders", "GetPublishedFolders", subToken, "UserId", subId.ToString());
            Assert.Contains("Team", folders.Descendants().Where(e => e.Name.LocalName == "ShareName").Select(e => e.Value));
            // The tenant's view: the ShareUid comes from the tenant's published-share listing,
            // where Team is the only share this tenant has made.
            Assert.Contains(subId.ToString(), Post("enumshareacl", "EnumShareACL", token, "ShareUid",
                Field(XElement.Parse(new WebClient { Headers = { ["x-glad-token"] = token } }.DownloadString(NS + "enumpublishedshare")), "ShareUid")).ToString());
        }

        [Fact]
        public void D8_FolderPermissionRefusesWrite()
        {
            string subToken;
            Guid subId, domain;
            string token = TenantWithTeam(out subToken, out subId, out domain);
            // Before any folder permission the sub-user may create folders under Team through the
            // share's grant.
            Assert.True(Client(subToken).Storage_MkDir("Team/ro").Success);
            // The user id followed by four flags; as the asserts below show, this value keeps read
            // and takes away write.
            string perm = subId + ",true,true,false,false";
            // Set with a leading slash, while the reads below use no slash, so both spellings name
            // the same folder.
            Assert.Equal("true", Field(Post("setfolderpermission", "SetFolderPermission", token, "Path", "/Team/ro", "Permission", perm), "Success"));
            // The path read back is a deeper folder that does not exist, yet the same permission
            // string returns: the entry covers everything under Team/ro.
            Assert.Equal(perm, Field(Post("getfolderpermission", "GetFolderPermission", token, "Path", "Team/ro/deeper"), "Context"));
            // Reason carries the FAILED_REASON member's name as text.
            Assert.Equal(FAILED_REASON.ACCESS_DENIED_WRITE.ToString(), Client(subToken).Storage_MkDir("Team/ro/x").Reason);
            // The proxied uploads (the namespace's PUT and form post, /storage's PUT) are refused too.
            Assert.Equal(HttpStatusCode.Unauthorized, PutUpload(subToken, "Team/ro/p.txt", "no"));
            Assert.Equal(HttpStatusCode.Unauthorized, PutUpload(subToken, "Team/ro/s.txt", "no", "http://localhost/storage/proxiedupload.up"));
            // The form post carries token and path as underscore-named fields instead of the
            // headers PutUpload sends.
            var form = new System.Net.Http.MultipartFormDataContent();
            form.Add(new System.Net.Http.StringContent(subToken), "x_glad_token");
            form.Add(new System.Net.Http.StringContent("Team/ro/q.txt"), "x_glad_altpath");
            form.Add(new System.Net.Http.StringContent("no"), "file", "q.txt");
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(HttpStatusCode.Unauthorized, http.PostAsync("http://localhost/namespace/proxiedpostupload.up", form).Result.StatusCode);
            // Through the tenant's own Documents path, which is the same folder as Team/ro: none
            // of the refused uploads left a file.
            Assert.Empty(Client(token).Storage_Dir("Documents/ro", null, 0, false).Contents);
            // GetFolderAcl is asked under the member's token, for a path below the restricted
            // folder.
            Assert.Equal("false", Field(Post("getfolderacl", "GetFolderAcl", subToken, "Path", "Team/ro/x"), "CanWrite"));
            // Perm is a bit set; masking with READ|WRITE keeps only those two bits, so a value
            // with both set would compare unequal to READ and fail.
            uint flag = uint.Parse(Field(Post("getfolderpermflag", "GetFolderPermFlag", subToken, "Path", "Team/ro"), "Perm"));
            Assert.Equal(FileItemPermFlag.GLAD_PERM_READ, flag & (FileItemPermFlag.GLAD_PERM_READ | FileItemPermFlag.GLAD_PERM_WRITE));
            // Outside the folder ("Team/rox" is not under "Team/ro") the team folder's rights stand.
            Assert.True(Client(subToken).Storage_MkDir("Team/rox").Success);
            // The member's status poll mentions the restricted folder.
            Assert.Contains("Team/ro", new WebClient { Headers = { ["x-glad-token"] = subToken } }.DownloadString(NS + "pollsysstatus"));
        }

        [Fact]
        public void D8_LongestPrefixAndGroupRights()
        {
            string subToken;
            Guid subId, domain;
            string token = TenantWithTeam(out subToken, out subId, out domain);
            // A group of the domain (settings tag "group": name, then member lines) holding the sub-user.
            Assert.True(ClusterSettings.AddOrUpdateUserSetting(domain, "grp1", "Writers\n" + subId + ",Bo", "group"));
            // The group was written straight into cluster settings, so the service is told of the
            // domain change before the group queries below.
            Post("onreceivedomainchange", "OnReceiveDomainChange", token, "DomainIds", domain.ToString());
            Assert.Equal("Writers", Field(Post("getgroupsforuser", "GetGroupsForUser", subToken, "UserId", subId.ToString()), "Name"));
            // The group is looked up by its settings key "grp1" and answers with the name on the
            // setting's first line.
            Assert.Equal("Writers", Field(Post("gettallanorgroupbyid", "GetTallanorGroupById", subToken, "GroupId", "grp1"), "GroupName"));

            // On Team itself the member gets an entry of its own that withholds write.
            Assert.Equal("true", Field(Post("setfolderpermission", "SetFolderPermission", token, "Path", "Team", "Permission", subId + ",true,true,false,false"), "Success"));
            // On the longer path Team/w the group gets all four flags.
            Assert.Equal("true", Field(Post("setfolderpermission", "SetFolderPermission", token, "Path", "Team/w", "Permission", "grp1,true,true,true,true"), "Success"));
            // Team/a matches only the Team entry, so the member's own read-only entry applies
            // there.
            Assert.Equal(FAILED_REASON.ACCESS_DENIED_WRITE.ToString(), Client(subToken).Storage_MkDir("Team/a").Reason);
            // The longer location wins, and its group entry gives the member write.
            Assert.True(Client(subToken).Storage_MkDir("Team/w").Success);
            // A path below Team/w still takes the Team/w entry, the longest matching location.
            Assert.True(Client(subToken).Storage_MkDir("Team/w/b").Success);
        }

        [Fact]
        public void D9_SubscriptionNotifiesAndPollSysStatus()
        {
            string subToken;
            Guid subId, domain;
            UserMgmtLib admin;
            string email;
            string token = TenantWithTeam(out subToken, out subId, out domain, out admin, out email);
            // Subscribed with a leading slash, queried without one; both name the same folder.
            Assert.Equal("true", Field(Post("subscribetofolderchange", "SubscribeToFolderChange", token, "Path", "/Team"), "Success"));
            // GetFolderSubscribeInfo reports subscription in its Success field, as the false
            // answer after unsubscribing shows.
            Assert.Equal("true", Field(Post("getfoldersubscribeinfo", "GetFolderSubscribeInfo", token, "Path", "Team"), "Success"));
            var poll = new WebClient { Headers = { ["x-glad-token"] = token } };
            // The change version before the member's work, so any later version can be checked to
            // have grown.
            long before = long.Parse(Field(XElement.Parse(poll.DownloadString(NS + "pollsysstatus")), "DChangeVer"));
            // The member's changes under Team queue notices for the subscriber; past 50 they go out as one digest.
            WcfClientLibStorage sub = Client(subToken);
            // 52 folders pass the 50 of the comment above, so at least one digest goes out.
            for (int i = 0; i < 52; i++)
                Assert.True(sub.Storage_MkDir("Team/d" + i).Success);
            XElement polled = XElement.Parse(poll.DownloadString(NS + "pollsysstatus"));
            // Strictly greater: the member's changes under the tenant's share moved the tenant's
            // change version.
            Assert.True(long.Parse(Field(polled, "DChangeVer")) > before);
            Assert.Contains("Team/d0", polled.Descendants().Where(e => e.Name.LocalName == "Target").Select(e => e.Value));   // the member's change, among the domain's recent changes
            // The digest goes to the subscribing tenant's e-mail and describes the folder
            // creations.
            using (var wc = new WebClient())
                Assert.Contains("create new folder", wc.DownloadString("http://127.0.0.1:1080/api/email?to.address=" + Uri.EscapeDataString(email)));
            Assert.Equal("true", Field(Post("unsubscribetofolderchange", "UnSubscribeToFolderChange", token, "Path", "Team"), "Success"));
            // After unsubscribing, the same query answers false.
            Assert.Equal("false", Field(Post("getfoldersubscribeinfo", "GetFolderSubscribeInfo", token, "Path", "Team"), "Success"));
        }

        [Fact]
        public void D9_ChangeLogWrittenForUpload()
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            // OK means the proxied PUT wrote the file to the tenant's storage.
            Assert.Equal(HttpStatusCode.OK, PutUpload(token, "Documents/log.txt", "logged"));
            // Logs are kept one per hour, named by local time to the hour in the format shown.
            string log = Field(Post("loadchangelog", "LoadChangeLog", token, "LogName", DateTime.Now.ToString("yyyy_MM_dd_HH")), "Context");
            // A log line is tab-separated, with the action followed by the path.
            Assert.Contains("\tupdate\tDocuments/log.txt", log);

            // A share change drops every cached user; the lines still pending are written first.
            Assert.True(Client(token).Storage_MkDir("Documents/before-share").Success);
            // Per the comment above, adding the share drops cached users, so the pending mkdir
            // line is written before this read.
            Assert.Equal("true", Field(Post("addshare", "AddShare", token, "Name", "Log", "PathLocation", "Documents"), "Success"));
            log = Field(Post("loadchangelog", "LoadChangeLog", token, "LogName", DateTime.Now.ToString("yyyy_MM_dd_HH")), "Context");
            // Only the path is checked, preceded by a tab, not the action word.
            Assert.Contains("\tDocuments/before-share", log);
        }

        [Fact]
        public void D9_ChangeLogStartedOnAFileServerHome()
        {
            string email;
            UserMgmtLib admin = UserMgmtTests.NewTenant(out email);
            // A unique folder under a temp root, so each run gets its own empty home on the file
            // server.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gladfilesvr"), folder = "t" + Guid.NewGuid().ToString("N");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, folder));
            // The descriptor points at that folder; the secret is passed through
            // AccessTicket.Encrypt before it is stored.
            var home = new VelteZoDescriptor { AccessPoint = root, Folder = folder, UserName = "svc", SecretKey = AccessTicket.Encrypt("pw", 1), Endpoint = "http://localhost:8080/gladfilesvr/f.svc/" };
            // Stored under the home storage key with tag service_storage, which makes the file
            // server the tenant's home.
            Assert.True(admin.User_PutMeta(null, Common.HomeStorageServiceString, home.toXml(), "service_storage").Success);
            // Signing in after the home is set.
            string token = Login(email, "pw1");
            Assert.True(Client(token).Storage_MkDir("Documents/logged").Success);
            // This hour's log is not on the storage yet; the first lines start it.
            Assert.Contains("\tDocuments/logged", Field(Post("loadchangelog", "LoadChangeLog", token, "LogName", DateTime.Now.ToString("yyyy_MM_dd_HH")), "Context"));
        }

        [Fact]
        public void D10_CommentDescriptionAndLock()
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            // FormUpload answers 302 Found on success, not 200.
            Assert.Equal(System.Net.HttpStatusCode.Found, FormUpload(token, "Documents/c.txt", "text").StatusCode);
            Assert.Equal("true", Field(Post("updatedescription", "UpdateDescription", token, "Path", "Documents/c.txt", "Desc", "the plan"), "Success"));
            Assert.Equal("true", Field(Post("addcomment", "AddComment", token, "Path", "Documents/c.txt", "User", "Ada", "Comment", "looks good"), "Success"));
            // LoadMetaFile returns the description in Context and the comments in Reason.
            XElement meta = Post("loadmetafile", "LoadMetaFile", token, "Path", "Documents/c.txt");
            Assert.Equal("the plan", Field(meta, "Context"));
            // A comment line is tab-separated: a leading field, then user, then text.
            Assert.Contains("\tAda\tlooks good", Field(meta, "Reason"));

            Assert.Equal("true", Field(Post("lockfile", "LockFile", token, "Path", "Documents/c.txt", "FullName", "Ada", "Email", email, "UserId", "u1"), "Success"));
            // Reason reads "FullName (Email)", a tab, then the holder's UserId.
            Assert.Equal("Ada (" + email + ")\tu1", Field(Post("whohaslockfile", "WhoHasLockFile", token, "Path", "Documents/c.txt"), "Reason"));
            // A second user cannot take a lock that is already held; Success comes back false.
            Assert.Equal("false", Field(Post("lockfile", "LockFile", token, "Path", "Documents/c.txt", "FullName", "Cy", "Email", "c@x", "UserId", "u2"), "Success"));
            Assert.Equal("true", Field(Post("unlockfile", "UnLockFile", token, "Path", "Documents/c.txt", "UserId", "u1"), "Success"));
            // After unlocking by the holder's UserId, no holder is reported, as an empty Reason.
            Assert.Equal("", Field(Post("whohaslockfile", "WhoHasLockFile", token, "Path", "Documents/c.txt"), "Reason"));
            // The version list config echoes the path it was asked for.
            Assert.Equal("Documents/c.txt", Field(Post("getversionlistconfig", "GetVersionListConfig", token, "Path", "Documents/c.txt"), "Path"));
        }

        [Fact]
        public void D11_CloudMailDelivered()
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            string to = UserMgmtTests.NewEmail("mail");
            // HTML content is sent as given when IsHTML is true; the mailbox check below looks
            // only for the text.
            Assert.Equal("true", Field(Post("sendcloudemailxml", "SendCloudEMailXML", token, "To", to, "Subject", "Hi", "Content", "<b>cloud note</b>", "IsHTML", "true"), "Success"));
            using (var wc = new WebClient())
                Assert.Contains("cloud note", wc.DownloadString("http://127.0.0.1:1080/api/email?to.address=" + Uri.EscapeDataString(to)));
            // The non-XML variant with a bogus token is refused with INVALID_TOKEN before any mail
            // is sent.
            Assert.Equal(FAILED_REASON.INVALID_TOKEN.ToString(), Field(Post("sendcloudemail", "SendCloudEMail", "00", "To", to, "Subject", "x", "Content", "x", "IsHTML", "false"), "Reason"));
        }

        [Fact]
        public void D12_PaymentAnswersUnpaid()
        {
            // Payment calls take a null token; an unknown profile answers
            // PAYMENT_PROFILE_NOT_ACTIVE.
            Assert.Equal(FAILED_REASON.PAYMENT_PROFILE_NOT_ACTIVE.ToString(), Field(Post("isprofileactive", "IsProfileActive", null, "Profile", "P-1"), "Reason"));
            // The billing layer's own answers are passed on (the stand-in declines each).
            Assert.Equal(GladEntProfile.GetGCEPrice().Reason, Field(Post("getgceprice", "GetGCEPrice", null, "Ver", "1"), "Reason"));
            // IncreaseRecurringAmount returns its text directly, so the whole return value is
            // compared, not a Reason member.
            Assert.Equal(GladEntProfile.IncreaseRecurringAmount("P-1", 1, 2), Field(Post("increaserecurringamount", "IncreaseRecurringAmount", null,
                "ProfileId", "P-1", "RecurringAmountChange", "2", "OptAmount", "1"), "Reason"));
            // A flat name/value list reused by both profile calls below, each appending its own
            // extra pairs.
            string[] card = { "NameOnCard", "Ada", "Email", "a@x", "Street", "1 Main", "State", "CA", "City", "C", "Zip", "1", "PhoneNo", "1", "Country", "US",
                "CardNo", "4111111111111111", "Cvv2", "123", "ExpDate", "1230" };
            // The positional arguments mirror the card fields in order, then OptAmount 1 and
            // RecurringAmount 2.
            Assert.Equal(GladEntProfile.CreateGCERecurringProfile("Ada", "a@x", "1 Main", "CA", "C", "1", "1", "US", "4111111111111111", "123", "1230", 1, 2).Reason,
                Field(Post("creategcerecurringprofile", "CreateGCERecurringProfile", null, card.Concat(new[] { "OptAmount", "1", "RecurringAmount", "2" }).ToArray()), "Reason"));
            // The enterprise profile call is expected to answer the same Reason as the price
            // query.
            Assert.Equal(GladEntProfile.GetGCEPrice().Reason, Field(Post("createentrecurringprofile", "CreateEntRecurringProfile", null, card.Concat(new[] { "TryDays", "14" }).ToArray()), "Reason"));
        }
    }
}
