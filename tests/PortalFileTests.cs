/*
 * Drives the portal's WebForms pages over HTTP as a signed-in tenant, then checks each outcome
 * against the namespace service client, the database and the cluster settings. Send makes one GET
 * or form POST with the token as a cookie and returns the body whatever the status. Click fetches
 * a page, or reuses one already in hand, copies its hidden fields, triggers the named button and
 * posts the page back through Send. HomeFile, Owner and Share build the fresh tenant, uploaded
 * file and shares each test starts from, using helpers imported statically from NamespaceTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using VelteZo;
using Xunit;
using static Enterprise.Tests.NamespaceTests;

namespace Enterprise.Tests
{
    /// <summary>
    /// The portal's file panel and share landing at http://localhost/portal/, for a user
    /// with home storage: each page action is checked against what the namespace service answers.
    /// </summary>
    public class PortalFileTests
    {
        /// <summary>
        /// Every page name given to Send and Click is appended to this base, so it has to end with
        /// a slash.
        /// </summary>
        const string Portal = "http://localhost/portal/";

        /// <summary>
        /// Returns the response body as text for any status, redirects and error codes included, so
        /// callers assert on page content rather than status. With no form the request is a GET;
        /// with one it becomes a UTF-8 url-encoded POST.
        /// </summary>
        static string Send(string page, string token, Dictionary<string, string> form = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(Portal + page);
            // Redirects are not followed, so a post that answers with a redirect returns that
            // response's own body, not the target page.
            req.AllowAutoRedirect = false;
            // A fresh container per request carries only the y-glad-token cookie, scoped to path /
            // so every portal page receives it.
            req.CookieContainer = new CookieContainer();
            req.CookieContainer.Add(new Uri(Portal), new Cookie("y-glad-token", token, "/"));
            if (form != null)
            {
                // Each key and value is URL-encoded on its own and the pairs are joined with &, so
                // a Description of "the plan" is sent as Description=the+plan.
                byte[] b = Encoding.UTF8.GetBytes(string.Join("&", Array.ConvertAll(new List<KeyValuePair<string, string>>(form).ToArray(),
                    kv => HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value))));
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            HttpWebResponse resp;
            // GetResponse throws WebException on error statuses; the filter reads the attached
            // response like any other, while a failure with no response, such as a refused
            // connection, still propagates.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream()))
                return r.ReadToEnd();
        }

        /// <summary>Posts the page back as a browser does when the button is clicked (on the page as shown, else as fetched now).</summary>
        static string Click(string page, string token, string button, Dictionary<string, string> fields = null, string shown = null)
        {
            // Passing shown posts back a page already in hand with its view state, which is how
            // one search continues from the page of the previous one.
            string html = shown ?? Send(page, token);
            var form = new Dictionary<string, string>();
            // Copies every hidden field whose name starts with two underscores. The pattern needs
            // the attributes in exactly the order type, name, id, value, and each value is
            // HTML-decoded because the markup escapes it.
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
            // A rendered name ending in $ plus the button id is a submit control and is posted
            // with any value. Otherwise the button is a link, and its __doPostBack call, quoted
            // literally or as &#39;, names the event target.
            Match btn = Regex.Match(html, "name=\"([^\"]*\\$" + button + ")\"");
            if (btn.Success)
                form[btn.Groups[1].Value] = "x";
            else
                form["__EVENTTARGET"] = Regex.Match(html, "__doPostBack\\((?:&#39;|')([^&']*\\$" + button + ")").Groups[1].Value;
            foreach (var kv in fields ?? new Dictionary<string, string>())
            {
                // Each field key resolves to the first rendered name ending in $key, such as
                // Description to its full nested control name. A key with no matching control is
                // posted under the bare key.
                Match named = Regex.Match(html, "name=\"([^\"]*\\$" + Regex.Escape(kv.Key) + ")\"");
                form[named.Success ? named.Groups[1].Value : kv.Key] = kv.Value;
            }
            return Send(page, token, form);
        }

        /// <summary>
        /// Creates a new home user and uploads Documents/c.txt with body "text", requiring the
        /// upload to answer 302 Found. Returns that path and hands back the user's token.
        /// </summary>
        static string HomeFile(out string token)
        {
            UserMgmtLib admin;
            string email;
            token = NewHomeUser(out admin, out email);
            Assert.Equal(HttpStatusCode.Found, FormUpload(token, "Documents/c.txt", "text").StatusCode);
            return "Documents/c.txt";
        }

        [Fact]
        public void G3_FileLockThenUnlock()
        {
            string token;
            string f = HomeFile(out token);
            Click("File.aspx?f=" + f, token, "LockBtn");
            // While a lock is held the service's lock reason contains a tab; after unlocking it
            // must be empty or null.
            Assert.Contains("\t", Client(token).Storage_WhoHasLockFile(f).Reason);
            Click("File.aspx?f=" + f, token, "UnlockBtn");
            Assert.True(string.IsNullOrEmpty(Client(token).Storage_WhoHasLockFile(f).Reason));
        }

        [Fact]
        public void G3_DescriptionAndCommentFromTheFilePanel()
        {
            string token;
            string f = HomeFile(out token);
            // The description and the comment go in two separate postbacks. The stored metadata
            // must begin with the description followed directly by the braced GUID, and the
            // comment must sit in it as a tab-prefixed, newline-ended entry.
            Click("File.aspx?f=" + f, token, "UpdateDesc", new Dictionary<string, string> { { "Description", "the plan" } });
            string page = Click("File.aspx?f=" + f, token, "AddComment", new Dictionary<string, string> { { "NewComments", "looks good" } });
            string meta = Client(token).Storage_LoadMetaData(f).Reason;
            Assert.StartsWith("the plan{FD748502-901E-4A5C-B5B4-198275E8ACA6}", meta);
            Assert.Contains("\tlooks good\n", meta);
            Assert.Contains("looks good", page);
        }

        [Fact]
        public void G3_CommentShownInAuditTrace()
        {
            string token;
            HomeFile(out token);
            // The comment is added through the service API under a fixed GUID rather than through
            // the portal, and the audit trace page must still show its text.
            Assert.True(Client(token).Storage_AddComment("C06A6D99-099C-4014-967B-8D4EEFCCE860", "Ada", "audited").Success);
            Assert.Contains("audited", Send("AuditTrace.aspx", token));
        }
    
        [Fact]
        public void G3_TagsSavedAndCleared()
        {
            string token;
            string f = HomeFile(out token);
            // Tags are stored per owning user id, so the owner is resolved from the file before
            // the tag table is queried.
            Guid owner = Client(token).Storage_ResolveFile(f).UserId;
            // Space-separated input becomes separate tags in order, so "alpha beta" yields alpha
            // then beta. An empty value removes them all, and parentheses are refused with the
            // error span.
            Click("File.aspx?f=" + f, token, "SaveEdit", new Dictionary<string, string> { { "NewTag", "alpha beta" } });
            Assert.Equal(new[] { "alpha", "beta" }, user.GladDBFileTags.GetFileTags(owner, f).ConvertAll(t => t.Tag).ToArray());
            Click("File.aspx?f=" + f, token, "SaveEdit", new Dictionary<string, string> { { "NewTag", "" } });
            Assert.Empty(user.GladDBFileTags.GetFileTags(owner, f));
            Assert.Contains("ErrorMsg\">Illegal characters detected</span>", Click("File.aspx?f=" + f, token, "SaveEdit", new Dictionary<string, string> { { "NewTag", "(a)" } }));
        }

        [Fact]
        public void G4_ShareLinkLandingWithAndWithoutDownload()
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            string friend = UserMgmtTests.NewEmail("friend");
            // The share is a single file with no password and no expiry; its id is read from the
            // reply's Guid field.
            Guid share = new Guid(Field(Post("peeraddshare", "PeerAddShare", token, "Name", "Plan", "PathLocation", "Documents/plan.txt", "IsDir", "false",
                "Memo", "m", "Password", "", "WillExpire", "false", "Minutes", "0", "FileSize", "10"), "Guid"));
            Post("peeraddshareacl", "PeerAddShareACL", token, "UserEmail", friend, "ShareGuid", share.ToString(),
                "CanRead", "true", "CanWrite", "false", "CanDelete", "false", "Password", "", "ExpireMinutes", "0");
            // Only one ACL was added, so the first entry is the friend's.
            Guid acl = user.DB.xaf_peer_enum_share_acl_by_share(share)[0].PkId;
            // The landing page is opened with a peer-share ticket for that ACL plus the friend's
            // email, and is sent with an empty token so no portal login is involved.
            string page = "ShareFileOpenFile.aspx?t=" + HttpUtility.UrlEncode(user.AccessTicket.GetPeerShareTicket(acl, DateTime.Now)) + "&e=" + HttpUtility.UrlEncode(friend);
            string html = Send(page, "");
            Assert.Contains(">Plan</span>", html);
            Assert.Contains(">" + email + "</span>", html);
            Assert.Contains(">Tallanor Cloud Enterprise</span>", html);      // the product's name for an unbranded owner
            Assert.Contains("/storage/download.dn?f=Documents%2fplan.txt", html);
            // Setting share_perm_ex to true for the share and the friend's lowercased email must
            // remove the download link from the landing page.
            user.ClusterSettings.AddOrUpdateUserSetting(share, friend.ToLower(), "true", "share_perm_ex");
            Assert.DoesNotContain("download.dn", Send(page, ""));
            // A ticket for a random ACL id is answered with SHARE_NOT_IN_ACL.
            Assert.Contains("SHARE_NOT_IN_ACL", Send("ShareFileOpenFile.aspx?t=" + HttpUtility.UrlEncode(user.AccessTicket.GetPeerShareTicket(Guid.NewGuid(), DateTime.Now)) + "&e=" + friend, ""));
        }

        [Fact]
        public void G3_ReadOnlyToken888HidesEdits()
        {
            string token;
            string f = HomeFile(out token);
            Assert.Contains("$LockBtn", Send("File.aspx?f=" + f, token));
            // A second identity ticket is minted with 888 for the same user GUID. With it the page
            // still shows the file name but renders neither LockBtn nor AddComment.
            string ro = user.AccessTicket.GetIdentityTicket(888, user.AccessTicket.GetUserGuidByIdentityTicket(token).Guid);
            string html = Send("File.aspx?f=" + f, ro);
            Assert.Contains("c.txt", html);
            Assert.DoesNotContain("$LockBtn", html);
            Assert.DoesNotContain("$AddComment", html);
        }

        [Fact]
        public void G3_NewVersionListedThenRestored()
        {
            string token;
            string f = HomeFile(out token);
            string page = "FileVersion.aspx?f=" + f;
            string html = Send(page, token);
            // Uploading a version needs a multipart body, which Send cannot build. So the post is
            // assembled here from the hidden fields, the AddNewVersion button and the file control
            // carrying "second" as c.txt.
            var form = new System.Net.Http.MultipartFormDataContent();
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form.Add(new System.Net.Http.StringContent(HttpUtility.HtmlDecode(m.Groups[2].Value)), m.Groups[1].Value);
            form.Add(new System.Net.Http.StringContent("x"), Regex.Match(html, "name=\"([^\"]*\\$AddNewVersion)\"").Groups[1].Value);
            form.Add(new System.Net.Http.ByteArrayContent(Encoding.UTF8.GetBytes("second")), Regex.Match(html, "name=\"([^\"]*\\$FileUpload1)\"").Groups[1].Value, "c.txt");
            var msg = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, Portal + page) { Content = form };
            msg.Headers.Add("Cookie", "y-glad-token=" + token);
            // Redirects are off so the Found status of a successful upload is seen directly.
            using (var http = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }))
            using (var resp = http.SendAsync(msg).Result)
                Assert.Equal(HttpStatusCode.Found, resp.StatusCode);

            var vers = Client(token).Storage_GetVersionList(f).VersionList;
            Assert.Equal(2, vers.Count);
            // The version page lists an entry as Documents/ plus its OrigKey with each # turned
            // into |, which is also the value RestoreVer takes.
            Assert.Contains("Documents/" + vers[1].OrigKey.Replace('#', '|'), Send(page, token));
            Assert.Equal("second", new WebClient { Headers = { ["x-glad-token"] = token } }.DownloadString(NS + "file/" + f));

            // Restoring that entry must bring back the body "text", and the version list grows
            // from two to three.
            Click(page, token, "RestoreVer", new Dictionary<string, string> { { "VersionUrl", "Documents/" + vers[1].OrigKey.Replace('#', '|') } });
            Assert.Equal("text", new WebClient { Headers = { ["x-glad-token"] = token } }.DownloadString(NS + "file/" + f));
            Assert.Equal(3, Client(token).Storage_GetVersionList(f).VersionList.Count);

            // A version that is not there is refused, and the file is not kept as one more.
            string failed = Click(page, token, "RestoreVer", new Dictionary<string, string> { { "VersionUrl", "Documents/c.txt@m|9^" + Guid.NewGuid() } });
            Assert.Contains("ErrorMsg\">Failed to restore: FILE_NOT_EXIST</span>", failed);
            Assert.Equal(3, Client(token).Storage_GetVersionList(f).VersionList.Count);
        }

        [Fact]
        public void G3_SearchFindsByNameAndByTag()
        {
            string token;
            string f = HomeFile(out token);
            Guid owner = Client(token).Storage_ResolveFile(f).UserId;
            // other.txt has seven bytes, which the tag hit shows as 7 Bytes.
            Assert.Equal(HttpStatusCode.Found, FormUpload(token, "Documents/other.txt", "1234567").StatusCode);
            user.GladDBFileTags.AddOrUpdateFileTags(Guid.Empty, owner, "Documents/other.txt", new[] { "budget2027" });
            // "c.tx" matches c.txt by name, and the result links to File.aspx with the path
            // encoded as Documents%2fc.txt.
            Assert.Contains("File.aspx?f=Documents%2fc.txt", Send("TFFileSearch.aspx?f=c.tx", token));
            string html = Send("TFFileSearch.aspx?f=budget", token);
            Assert.Contains("File.aspx?f=Documents%2fother.txt", html);
            Assert.DoesNotContain("c.txt", html);
            // Only the date's year is checked, which the file shares with the current clock.
            string hit = Regex.Match(html, "<div class=\"SResult\".*?</div>", RegexOptions.Singleline).Value;    // the tag hit with its size and date
            Assert.Contains("7 Bytes", hit);
            Assert.Contains(DateTime.Now.Year.ToString(), hit);

            // A search on the page after one with a hit, that finds nothing, shows nothing of the first.
            html = Click("TFFileSearch.aspx", token, "SearchFiles", new Dictionary<string, string> { { "SearchText", "c.tx" } });
            Assert.Contains("File.aspx?f=Documents%2fc.txt", html);
            html = Click("TFFileSearch.aspx", token, "SearchFiles", new Dictionary<string, string> { { "SearchText", "none" + Guid.NewGuid().ToString("N") } }, html);
            Assert.DoesNotContain("SResult", html);
        }

        /// <summary>A tenant's share of Path to each of Friends; the share's id.</summary>
        static Guid Share(string token, string path, params string[] friends)
        {
            // Creates the share as one file with no password or expiry, then grants each friend
            // read-only access with an ACL post. With no friends the share is left with no ACL.
            Guid share = new Guid(Field(Post("peeraddshare", "PeerAddShare", token, "Name", "Plan", "PathLocation", path, "IsDir", "false",
                "Memo", "m", "Password", "", "WillExpire", "false", "Minutes", "0", "FileSize", "10"), "Guid"));
            foreach (string friend in friends)
                Post("peeraddshareacl", "PeerAddShareACL", token, "UserEmail", friend, "ShareGuid", share.ToString(),
                    "CanRead", "true", "CanWrite", "false", "CanDelete", "false", "Password", "", "ExpireMinutes", "0");
            return share;
        }

        /// <summary>A new tenant with home storage: its token, and its user as the shares' owner.</summary>
        static string Owner(out Guid owner)
        {
            UserMgmtLib admin;
            string email;
            string token = NewHomeUser(out admin, out email);
            // The owner id comes from the identity ticket and is the id the share, settings and
            // audit lookups below are keyed by.
            owner = user.AccessTicket.GetUserGuidByIdentityTicket(token).Guid;
            return token;
        }

        [Fact]
        public void G4_ShareReportDeletesOneAclThenTheShare()
        {
            Guid owner;
            string token = Owner(out owner);
            string friend = UserMgmtTests.NewEmail("friend");
            Guid share = Share(token, "Documents/plan.txt", friend);
            Assert.Contains(friend, Send("ShareReportPage.aspx", token));
            // Deleting the share's only ACL must remove the share itself. The owner's audit search
            // for AUDIT_DELETE_SHARE_FOLDER today must then return the friend's email as its first
            // trace.
            Click("ShareReportPage.aspx", token, "DeleteAcl", new Dictionary<string, string> { { "ShareAclType", "Download only" },
                { "ShareId", share.ToString() }, { "OwnerId", owner.ToString() }, { "ShareAclEmail", friend }, { "ShareLoc", "Documents/plan.txt" } });
            Assert.Empty(user.DB.xaf_peer_owner_enum_share(owner));
            Assert.Equal(friend, user.GladAuditTraceMgr.Search(user.GladUserMgr.GetUserObject(owner).DomainId, owner, "action", "AUDIT_DELETE_SHARE_FOLDER", 0, 10, DateTime.Today)[0].Trace);
        }

        [Fact]
        public void G4_ShareReportDeletesTheSelected()
        {
            Guid owner;
            string token = Owner(out owner);
            string path = "Documents/" + Guid.NewGuid() + ".txt", kept = UserMgmtTests.NewEmail("kept"), gone = UserMgmtTests.NewEmail("gone");
            Guid share = Share(token, path, kept, gone);
            // A public link for the share is stored under link plus the share id, as the path and
            // owner on two lines.
            user.ClusterSettings.AddOrUpdateSetting("link" + share, path + "\n" + owner, "public_url");
            // A file request of the owner: the ticket, and the owner's record of it under the folder's hash.
            string asked = UserMgmtTests.NewEmail("asked"), request = "req" + share;
            user.ClusterSettings.AddOrUpdateSetting(request, owner + "\n" + user.GladUserMgr.GetUserObject(owner).DomainId + "\nDocuments/In\nx\nIn", "reqfile_ticket");
            // The owner's record holds the asked email, the folder, 10 and an expiry two days
            // ahead. Its category uses the folder path's hash, computed with the same expression
            // in the final assertion.
            user.ClusterSettings.AddOrUpdateUserSetting(owner, request, asked + "\nDocuments/In\n10\n" + DateTime.UtcNow.AddDays(2).ToString("s"), "reqfile_" + "Documents/In".GetHashCode());
            string html = Send("ShareReportPage.aspx", token);
            var selected = new Dictionary<string, string>();
            // Each row's checkbox name starts with su_ and holds the row's party between
            // semicolons: the gone ACL, the public link shown as Everyone, and the asked email.
            // Names are HTML-decoded because they are read from markup.
            foreach (string who in new[] { gone, "Everyone", asked })
                selected[HttpUtility.HtmlDecode(Regex.Match(html, "name=\"(su_[^\"]*;" + Regex.Escape(who) + ";[^\"]*)\"").Groups[1].Value)] = "on";
            Click("ShareReportPage.aspx", token, "DelSelected", selected);
            // Only the kept ACL remains, and the link, the request ticket and the owner's request
            // record are all removed.
            Assert.Equal(new[] { kept }, user.DB.xaf_peer_enum_share_acl_by_share(share).ConvertAll(a => a.UserEmail).ToArray());
            Assert.Null(user.ClusterSettings.GetSingleSetting("link" + share, "public_url"));
            Assert.Null(user.ClusterSettings.GetSingleSetting(request, "reqfile_ticket"));
            Assert.Empty(user.ClusterSettings.GetUserSettings(owner, "reqfile_" + "Documents/In".GetHashCode()));
        }

        [Fact]
        public void G4_ShareReportCsvQuotesAndLinkExpiry()
        {
            Guid owner;
            string token = Owner(out owner);
            string friend = UserMgmtTests.NewEmail("friend");
            // The path contains double quotes so the export's quoting can be checked.
            Share(token, "Documents/say \"hi\".txt", friend);
            // This public link is stored under link plus the owner id, so the report lists it as
            // an Everyone row.
            user.ClusterSettings.AddOrUpdateSetting("link" + owner, "Documents/c.txt\n" + owner, "public_url");
            // A LinkExpireDays policy of 3 in the owner's domain sets how long public links last.
            user.ClusterSettings.AddOrUpdateUserSetting(user.GladUserMgr.GetUserObject(owner).DomainId, "LinkExpireDays", "3", "group_policy");
            string csv = Click("ShareReportPage.aspx", token, "exportcsv");
            // Each CSV field is wrapped in quotes and inner quotes are doubled, so say "hi"
            // becomes say ""hi"".
            Assert.Contains("\"Documents/say \"\"hi\"\".txt\",", csv);
            Assert.Contains("\"" + friend + "\",\"Download only\"", csv);
            // For a link just created under the three-day policy, the expected time left is shown
            // in whole days and hours as 2 Day(s) 23 Hour(s).
            Assert.Contains("\"Everyone\",\"Public link\",\"2 Day(s) 23 Hour(s)\"", csv);
        }
    }
}
