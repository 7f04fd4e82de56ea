/*
 * Tests the portal's tenant-admin pages with raw HTTP and a cookie jar that holds the y-glad-token
 * cookie. Send issues a GET or a form POST without following redirects, and it returns status,
 * body, Location and content type even for error statuses. PostBack scrapes the inputs and selects
 * of the previous reply so that the next POST carries the page's view state and event validation,
 * then lays the test's own fields over them. Each test makes a new tenant admin, acts through
 * postbacks built from the reply of the same page, and checks the stored result through
 * ClusterSettings, the database helpers or SQL run with Sql.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The portal's tenant-admin pages at http://localhost/portal/ (group policy, directory settings and
    /// import against slapd on 127.0.0.1:3890, audit trail, devices, file change log), posted back as a
    /// browser does (the form's fields, view state and event validation).
    /// </summary>
    public class PortalAdminTests
    {
        const string Portal = "http://localhost/portal/";
        /// <summary>
        /// Name prefix of the server controls under MainContent, so "VersionCount" is posted as
        /// "ctl00$MainContent$VersionCount".
        /// </summary>
        const string M = "ctl00$MainContent$";

        class Reply { public HttpStatusCode Status; public string Body, Location, ContentType; }

        static Reply Send(string page, CookieContainer jar, string form = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(Portal + page);
            // Redirects are kept as replies so that tests can assert the 302 and its Location.
            req.AllowAutoRedirect = false;
            req.CookieContainer = jar;
            if (form != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                byte[] b = Encoding.UTF8.GetBytes(form);
                using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream()))
                return new Reply { Status = resp.StatusCode, Location = resp.Headers["Location"], ContentType = resp.ContentType, Body = r.ReadToEnd() };
        }

        /// <summary>
        /// Posts the page's form back as a browser would: its text and hidden inputs, each list's
        /// selected option and checked boxes, then the given fields (short names under MainContent;
        /// a null value drops the field; "@Name" as a key makes Name the __EVENTTARGET).
        /// </summary>
        static Reply PostBack(string page, Reply last, CookieContainer jar, params string[] fields)
        {
            var form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(last.Body, "<input([^>]*)>"))
            {
                string a = m.Groups[1].Value, type = Attr(a, "type"), name = Attr(a, "name");
                // Skips unnamed inputs, submit buttons (only the button named in fields is sent,
                // as a browser sends only the one clicked), unchecked boxes and disabled inputs.
                if (name == null || type == "submit" || (type == "checkbox" && !a.Contains("checked")) || a.Contains("disabled")) continue;
                // A checked box without a value posts "on", and other inputs without one post "".
                // Names and values are HTML-decoded because the markup encodes them.
                form[WebUtility.HtmlDecode(name)] = WebUtility.HtmlDecode(Attr(a, "value") ?? (type == "checkbox" ? "on" : ""));
            }
            // Singleline lets the pattern span the options across line breaks; only a select whose
            // name attribute comes first is matched.
            foreach (Match m in Regex.Matches(last.Body, "<select name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match sel = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                // With no selected option the first option is posted, as a browser does for a
                // single-choice list.
                if (!sel.Success) sel = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"");
                if (sel.Success) form[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(sel.Groups[1].Value);
            }
            for (int i = 0; i < fields.Length; i += 2)
            {
                // "@Refresh" sets __EVENTTARGET to "ctl00$MainContent$Refresh"; the value paired
                // with it is ignored.
                if (fields[i].StartsWith("@")) { form["__EVENTTARGET"] = M + fields[i].Substring(1); continue; }
                // Names containing $ or ^, or ending in _date (such as "from_date"), are posted as
                // they stand, and the others get the MainContent prefix.
                string name = fields[i].Contains("$") || fields[i].Contains("^") || fields[i].EndsWith("_date") ? fields[i] : M + fields[i];
                if (fields[i + 1] == null) form.Remove(name); else form[name] = fields[i + 1];
            }
            var sb = new StringBuilder();
            // Keys and values are URL-encoded and joined with &.
            foreach (var kv in form) sb.Append(sb.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(kv.Key)).Append('=').Append(WebUtility.UrlEncode(kv.Value));
            return Send(page, jar, sb.ToString());
        }

        static string Attr(string attrs, string name)
        {
            // Matches only double-quoted attributes; \b keeps "name" from matching inside a longer
            // attribute name such as "dataname". The first match wins.
            Match m = Regex.Match(attrs, "\\b" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        static CookieContainer Jar(string token)
        {
            var jar = new CookieContainer();
            // The token cookie is set for the whole portal host with path "/".
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", token, "/"));
            return jar;
        }

        /// <summary>A new tenant's root admin, signed in; domain and admin name it.</summary>
        static CookieContainer Admin(out Guid domain, out DBUser admin, int userPlan = 3)
        {
            string email;
            // The tenant is created with the given user plan, three users unless the caller says
            // otherwise.
            UserMgmtLib lib = UserMgmtTests.NewTenant(out email, userPlan);
            admin = DB.xaf_get_user_by_name(email);
            domain = admin.DomainId;
            return Jar(lib.x_glad_token);
        }

        static void Sql(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["user"].ConnectionString))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(sql, conn);
                // Values bind in order as @p0, @p1, and so on, as the statements written in the
                // tests refer to them.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void G5_GroupPolicyIsSavedAndReadBack()
        {
            Guid domain; DBUser admin;
            CookieContainer jar = Admin(out domain, out admin);
            Reply page = Send("GroupPolicyPage.aspx", jar);
            Assert.Equal(HttpStatusCode.OK, page.Status);
            // "on" checks the box. Naming ApplylNow sends that button as the clicked submit,
            // because PostBack drops every scraped submit input.
            page = PostBack("GroupPolicyPage.aspx", page, jar, "VersionCount", "7", "DisableVersion", "on", "ShareDomainWhiteList", "example.org", "ApplylNow", "Apply");
            Assert.Equal(HttpStatusCode.OK, page.Status);
            // The count is stored under the key "VersionCount@2" in the group_policy settings.
            Assert.Equal("7", ClusterSettings.GetSingleUserSetting(domain, "VersionCount@2", "group_policy"));
            Assert.Equal("True", ClusterSettings.GetSingleUserSetting(domain, "DisableVersion", "group_policy"));

            page = Send("GroupPolicyPage.aspx", jar);
            Assert.Contains("value=\"7\" name=\"ctl00$MainContent$VersionCount\"", page.Body);
            Assert.Matches("id=\"ctl00_MainContent_DisableVersion\"[^>]*checked", page.Body);
            // A count that is not a number is refused and not stored.
            page = PostBack("GroupPolicyPage.aspx", page, jar, "VersionCount", "many", "ApplylNow", "Apply");
            Assert.Contains("Version count must be a number", page.Body);
            Assert.Equal("7", ClusterSettings.GetSingleUserSetting(domain, "VersionCount@2", "group_policy"));
        }

        static Reply SaveLdap(CookieContainer jar, string password)
        {
            Reply page = Send("LDAPCfgPage.aspx", jar);
            // A first postback raised by UseLDAP with the box checked; its reply supplies the form
            // state that the save then posts back.
            page = PostBack("LDAPCfgPage.aspx", page, jar, "@UseLDAP", "", "UseLDAP", "on");
            return PostBack("LDAPCfgPage.aspx", page, jar, "LDAPSvr", "127.0.0.1:3890", "UserName", "cn=admin,dc=example,dc=org",
                "Password", password, "Domain", "example.org", "ScopeOU", "ou=Staff", "Button1", "Save");
        }

        static Reply Import(CookieContainer jar, string name)
        {
            Reply page = Send("LDAPUser.aspx", jar);
            page = PostBack("LDAPUser.aspx", page, jar, "Contains", name, "@Refresh", "");
            // The result checkbox uses single-quoted attributes, which Attr does not match, so the
            // scrape skips it and it is added here as an explicit field.
            Match box = Regex.Match(page.Body, "<input type=\"checkbox\" name='([^']+)' value='([^']+)'");
            Assert.True(box.Success, page.Body);
            // The box's value is decoded and posted under its own name, and LinkButton3 is raised
            // as the event.
            return PostBack("LDAPUser.aspx", page, jar, box.Groups[1].Value, WebUtility.HtmlDecode(box.Groups[2].Value), "@LinkButton3", "");
        }

        [Fact]
        public void G5_DirectorySettingsAreVerifiedAgainstSlapdAndAUserImported()
        {
            Guid domain; DBUser admin;
            CookieContainer jar = Admin(out domain, out admin);
            Reply bad = SaveLdap(jar, "wrong");
            Assert.Contains("Configuration can not be verified", bad.Body);
            // A setting that fails verification is not stored at all.
            Assert.Null(ClusterSettings.GetSingleUserSetting(domain, "ldap_endpoint", "ldap"));

            Reply saved = SaveLdap(jar, "secret");
            Assert.Equal(HttpStatusCode.Found, saved.Status);
            // A verified setting redirects to the user-import page.
            Assert.EndsWith("/portal/LDAPUser.aspx", saved.Location);
            string endpoint = ClusterSettings.GetSingleUserSetting(domain, "ldap_endpoint", "ldap");
            // The password does not appear in plain text in the stored value.
            Assert.DoesNotContain("secret", endpoint);
            // Decrypting yields the six settings joined by "\n": server, bind name, password,
            // domain, a False flag and the scope OU.
            Assert.Equal("127.0.0.1:3890\ncn=admin,dc=example,dc=org\nsecret\nexample.org\nFalse\nou=Staff", AccessTicket.Decrypt(endpoint, 1));
            Assert.Contains("value=\"127.0.0.1:3890\"", Send("LDAPCfgPage.aspx", jar).Body);

            Sql("DELETE FROM dbo.\"xaf_Users\" WHERE \"EmailLowerCase\" = 'alice@example.org'");   // an earlier run's import
            Reply done = Import(jar, "Alice");
            Assert.Contains("Added Successfully", done.Body);
            SingleUser alice = GladUserMgr.GetUserObject(new Guid("6f0c1e2a-0000-4000-8000-000000000001"));
            Assert.Equal("alice@example.org", alice.Email);
            Assert.Equal(domain, alice.DomainId);
            Reply again = PostBack("LDAPUser.aspx", Send("LDAPUser.aspx", jar), jar, "Contains", "Alice", "@Refresh", "");
            Assert.Contains("disabled=\"disabled\"", again.Body);      // already imported
        }

        [Fact]
        public void ImportBeyondThePurchasedUserPlanIsRefused()
        {
            Guid domain; DBUser admin;
            // A one-user plan, which the admin already fills.
            CookieContainer jar = Admin(out domain, out admin, userPlan: 1);
            Assert.Equal(HttpStatusCode.Found, SaveLdap(jar, "secret").Status);
            // The admin fills the one-user plan; the billing service refuses the upgrade.
            Reply r = Import(jar, "Bob");
            Assert.Contains("Exceeds the allowed user quota", r.Body);
            Assert.Equal(Guid.Empty, DB.xaf_get_userid("bob@example.org"));
            // The failed import leaves no user row (Guid.Empty) and the plan unchanged at "1".
            Assert.Equal("1", ClusterSettings.GetSingleUserSetting(domain, "UserPlan", "acct_info"));
        }

        [Fact]
        public void G5_AnAuditEntryIsFoundAndExported()
        {
            Guid domain; DBUser admin;
            CookieContainer jar = Admin(out domain, out admin);
            string trace = "added user " + Guid.NewGuid().ToString("N");
            // A last name containing a comma tests CSV quoting in the export.
            Sql(@"UPDATE dbo.""xaf_Users"" SET ""LastName"" = 'Root, Jr.' WHERE ""UserGuid"" = @p0", admin.UserGuid);
            GladAuditTraceMgr.AddAuditTrace(domain, admin.UserGuid, AuditAction.ADD_USER, trace);
            Reply page = Send("SearchAuditPage.aspx", jar);
            // "added user " is 11 characters, so Substring(12) drops it and the first hex digit,
            // and the search has to match a partial trace.
            Reply found = PostBack("SearchAuditPage.aspx", page, jar, "Field", "traces", "FileName", trace.Substring(12), "Button1", "Search");
            Assert.Contains("<td>ADD_USER</td><td>" + trace + "</td>", found.Body);
            Assert.Contains("1 item(s) found", found.Body);

            // The export is raised from the result page, so the search fields it carries are
            // posted again.
            Reply csv = PostBack("SearchAuditPage.aspx", found, jar, "@exportcsv", "");
            Assert.StartsWith("text/csv", csv.ContentType);
            Assert.Contains("ADD_USER,\"" + trace + "\"", csv.Body);
            Assert.Contains(",\"Ada Root, Jr.\"\n", csv.Body);     // a name with a comma stays one field
            // Another tenant's admin does not see it.
            Guid other; DBUser otherAdmin;
            CookieContainer jar2 = Admin(out other, out otherAdmin);
            // The full trace is searched under the other tenant's admin.
            Reply none = PostBack("SearchAuditPage.aspx", Send("SearchAuditPage.aspx", jar2), jar2, "Field", "traces", "FileName", trace, "Button1", "Search");
            Assert.Contains("0 item(s) found", none.Body);
        }

        [Fact]
        public void G5_ADeviceIsDeniedThenAllowedAndWiped()
        {
            Guid domain; DBUser admin;
            CookieContainer jar = Admin(out domain, out admin);
            string id = Guid.NewGuid().ToString();
            // The device row is inserted directly with status "accepted" for the admin's own user.
            Sql("INSERT INTO dbo.\"xaf_Devices\" (\"InstanceId\", \"DomainId\", \"UserId\", \"UserEmail\", \"DeviceType\", \"HostName\", \"Status\", \"LastLogin\") VALUES (@p0, @p1, @p2, @p3, 'Windows', 'laptop-7', 'accepted', now())",
                id, domain, admin.UserGuid, admin.EmailLowerCase);
            Reply page = Send("SearchDevicesPage.aspx", jar);          // lists the admin's own devices
            Assert.Contains("<tr id='" + id + "'", page.Body);
            // Deny and Allow pick the device through InstanceId; both the stored status and the
            // rendered row change.
            page = PostBack("SearchDevicesPage.aspx", page, jar, "InstanceId", id, "DenyBtn", "Deny");
            Assert.Equal("rejected", GladDBDevices.GetDevice(id).Status);
            Assert.Contains("<td class=\"status\">rejected</td>", page.Body);
            page = PostBack("SearchDevicesPage.aspx", page, jar, "InstanceId", id, "AllowBtn", "Allow");
            Assert.Equal("accepted", GladDBDevices.GetDevice(id).Status);

            // The namespace service cannot wipe it now: the wipe is scheduled in the change log.
            page = PostBack("SearchDevicesPage.aspx", page, jar, "DeviceId", id, "WipeDevice", "Wipe");
            Assert.Contains("The device wiping task is scheduled", page.Body);
            List<GladFileChangeEntry> log = GladDBFileChangeLog.SearchDomainExact(domain, "action", "EVENT_DEVICE_WIPE", 0, 10, 1);
            // The scheduled wipe is logged with the device id as its FileName.
            Assert.Equal(id, Assert.Single(log).FileName);

            PostBack("SearchDevicesPage.aspx", page, jar, "DeviceId", id, "DeleteDevice", "Delete");
            Assert.Null(GladDBDevices.GetDevice(id));
        }

        [Fact]
        public void G5_AChangeLogEntryIsFoundByDateRange()
        {
            Guid domain; DBUser admin;
            CookieContainer jar = Admin(out domain, out admin);
            // A unique path keeps earlier entries from matching.
            string file = "/reports/q" + Guid.NewGuid().ToString("N") + ".txt";
            GladDBFileChangeLog.AddChangeLogEntry(domain.ToString(), admin.EmailLowerCase, admin.UserGuid.ToString(), "UPLOAD_FILE", file,
                admin.UserGuid.ToString(), file, "uploaded", "unknown", "web");
            // The invariant culture keeps the slashes in MM/dd/yyyy literal whatever the machine's
            // culture is; the date is local.
            string today = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Reply page = Send("SearchFileChangeLog.aspx", jar);
            // LastDays "0" is sent with an explicit range; from_date and to_date go unprefixed
            // under the _date rule.
            Reply found = PostBack("SearchFileChangeLog.aspx", page, jar, "Field", "ResolvedFileName", "FileName", file, "LastDays", "0",
                "from_date", today, "to_date", today, "Button1", "Search");
            Assert.Contains("<td>UPLOAD_FILE</td><td>" + file + "</td>", found.Body);
            // An entry logged with client "web" is shown as "Web/Legacy Client".
            Assert.Contains("Web/Legacy Client", found.Body);

            // A range wholly before the entry finds nothing.
            Reply past = PostBack("SearchFileChangeLog.aspx", found, jar, "from_date", "01/01/2020", "to_date", "01/31/2020", "Button1", "Search");
            Assert.Contains("0 item(s) found", past.Body);
            // The export reads the range as the on-screen search does.
            Reply csv = PostBack("SearchFileChangeLog.aspx", found, jar, "from_date", today, "to_date", today, "@exportcsv", "");
            Assert.StartsWith("text/csv", csv.ContentType);
            Assert.Contains(admin.EmailLowerCase + ",UPLOAD_FILE,\"" + file + "\"", csv.Body);
        }

        [Fact]
        public void AUserWithoutTheRightIsRefused()
        {
            string email;
            UserMgmtLib lib = UserMgmtTests.NewTenant(out email);
            string sub = UserMgmtTests.NewEmail("sub");
            Assert.True(lib.User_CreateUser("Sam", "Sub", sub, "pw", false, false, null).Success);
            // The sub-user's cookie comes from a REST login of its own.
            CookieContainer jar = Jar(new UserMgmtLib(UserMgmtTests.Rest).User_UserLogin(sub, "pw").Cookie);
            Guid subId = DB.xaf_get_userid(sub);

            foreach (string page in new[] { "SearchAuditPage.aspx", "SearchFileChangeLog.aspx", "SearchDevicesPage.aspx", "GroupPolicyPage.aspx", "LDAPCfgPage.aspx" })
                Assert.Equal(HttpStatusCode.Found, Send(page, jar).Status);
            // Granted read on the audit trail (user_acl), the audit page opens; the others stay shut.
            ClusterSettings.AddOrUpdateUserSetting(subId, GladAclObjects.GLAD_AUDIT, GladAclFlags.GLAD_ACL_READ.ToString(), GladUserAcls.AclTag);
            Assert.Equal(HttpStatusCode.OK, Send("SearchAuditPage.aspx", jar).Status);
            // A page that stays shut redirects to the management AccessDenied page.
            Assert.Equal("/management/AccessDenied.aspx", Send("SearchDevicesPage.aspx", jar).Location);
        }
    }
}
