/*
 * Drives the portal's ASP.NET WebForms pages as a browser would, and the reseller service through
 * its client library. Send fetches a page without following redirects, keeps cookies in a caller's
 * jar and scrapes the form's current values; Post copies those values, applies changes by
 * control-id suffix, marks the clicked button or sets __EVENTTARGET for a link button, and posts
 * them back. Tenants are signed in by planting their token cookie rather than through the login
 * page, and ClusterAdmin also names that user in the default_admin_id setting. Sql and Scalar
 * reach the "user" database directly with @p0, @p1… parameters to seed resellers and check rows.
 * Reseller service tests carry the token from Login in x_glad_rtoken.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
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
    /// The portal's cluster and reseller pages at http://localhost/portal/ (branding, package licence,
    /// worker nodes and zones, reseller sign-in and profile), posted back as a browser would, and the
    /// reseller service at http://localhost:8080/reseller/r.svc/ through 009 WcfClientLibReseller.
    /// </summary>
    public class PortalClusterTests
    {
        const string Portal = "http://localhost/portal/";
        const string ResellerSvc = "http://localhost:8080/reseller/r.svc/";

        /// <summary>
        /// Fields is keyed by the full control name, which holds $-separated parts; Location is
        /// null when the response had no redirect.
        /// </summary>
        class Page { public HttpStatusCode Status; public string Body, Location; public Dictionary<string, string> Fields = new Dictionary<string, string>(); }

        /// <summary>
        /// One request per call: a GET when form is null, otherwise a url-encoded POST. Then the
        /// HTML-decoded body is parsed into the field values a browser would submit next.
        /// </summary>
        static Page Send(string page, CookieContainer jar, Dictionary<string, string> form = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(Portal + page);
            // Redirects are not followed, so tests can read the 302's Location, such as a bounce
            // to the login page.
            req.AllowAutoRedirect = false;
            // The shared jar carries the session cookie from one call to the next, such as the
            // reseller login's cookie to the account page.
            req.CookieContainer = jar;
            if (form != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                // Keys and values are URL-encoded, so the '$' in control names reaches the server
                // intact.
                byte[] b = Encoding.UTF8.GetBytes(string.Join("&", form.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value))));
                using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            HttpWebResponse resp;
            // HttpWebRequest throws on 4xx and 5xx; the filter takes the attached response, so
            // error pages come back as Page values, while a failure with no response still throws.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            var p = new Page { Status = resp.StatusCode, Location = resp.Headers["Location"] };
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream()))
                p.Body = WebUtility.HtmlDecode(r.ReadToEnd());
            // The form's values as a browser sends them (text, hidden, textarea, selected option; no buttons).
            foreach (Match m in Regex.Matches(p.Body, "<input [^>]*>"))
                if (Regex.IsMatch(m.Value, "type=\"(text|hidden|password)\""))
                    p.Fields[Attr(m.Value, "name")] = Attr(m.Value, "value");
            // The textarea pattern drops one line break right after the opening tag, which HTML
            // also ignores, so values read back equal what was typed.
            foreach (Match m in Regex.Matches(p.Body, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
                p.Fields[m.Groups[1].Value] = m.Groups[2].Value;
            foreach (Match m in Regex.Matches(p.Body, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
            {
                Match sel = Regex.Match(m.Value, "<option[^>]*selected[^>]*>");
                // A select with no selected option maps to an empty string.
                p.Fields[m.Groups[1].Value] = sel.Success ? Attr(sel.Value, "value") : "";
            }
            return p;
        }

        static string Attr(string tag, string name)
        {
            // The pattern needs a space before the attribute and double quotes; if there is no
            // match, Groups[1].Value is "", so a missing attribute reads as empty.
            return Regex.Match(tag, " " + name + "=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>Posts the page back with the fields changed (by control id) and the button or link button clicked.</summary>
        static Page Post(string page, CookieContainer jar, Page shown, string click, params string[] changes)
        {
            // A copy, so the shown page's Fields stay as scraped and may serve another post.
            var form = new Dictionary<string, string>(shown.Fields);
            for (int i = 0; i < changes.Length; i += 2)
                form[form.Keys.Single(k => k.EndsWith("$" + changes[i]))] = changes[i + 1];
            // Matches a submit button whose attributes come in the order type, name, value, and
            // whose name ends with "$" plus the click id.
            Match button = Regex.Match(shown.Body, "type=\"submit\" name=\"([^\"]*\\$" + click + ")\" value=\"([^\"]*)\"");
            if (button.Success)
                form[button.Groups[1].Value] = button.Groups[2].Value;
            else
                form["__EVENTTARGET"] = Regex.Match(shown.Body, "__doPostBack\\('([^']*\\$" + click + ")'").Groups[1].Value;
            return Send(page, jar, form);
        }

        static string Field(Page p, string id)
        {
            // Throws unless exactly one scraped field name ends with "$" plus the id.
            return p.Fields.Single(kv => kv.Key.EndsWith("$" + id)).Value;
        }

        static CookieContainer SignedIn(out Guid domain, out Guid userId)
        {
            string email;
            UserMgmtLib lib = UserMgmtTests.NewTenant(out email);
            // The new tenant's domain and user ids are read from the database by e-mail.
            DBUser u = DB.xaf_get_user_by_name(email);
            domain = u.DomainId;
            userId = u.UserGuid;
            var jar = new CookieContainer();
            // The portal accepts the tenant's token as a y-glad-token cookie at path "/", standing
            // in for a login.
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", lib.x_glad_token, "/"));
            return jar;
        }

        /// <summary>A tenant admin made the cluster's administrator (default_admin_id), signed in.</summary>
        static CookieContainer ClusterAdmin()
        {
            Guid domain, uid;
            CookieContainer jar = SignedIn(out domain, out uid);
            // The setting is cluster-wide, so the most recently made admin holds it.
            ClusterSettings.AddOrUpdateSetting("default_admin_id", uid.ToString(), "default_domain_auth");
            return jar;
        }

        static void Sql(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["user"].ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                conn.Open();
                // Parameters are named by position, p0 for values[0] and so on, matching @p0 in
                // the SQL.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        static object Scalar(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["user"].ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i]);
                // ExecuteScalar returns the first column of the first row, or null; callers
                // compare against the boxed value, so its type must match, e.g. an integer column
                // against 25.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>A reseller (the portal keeps the upper-case MD5 hex of its password).</summary>
        static Guid NewReseller(out string email, string password = "rpw1")
        {
            Guid id = Guid.NewGuid();
            email = UserMgmtTests.NewEmail("Reseller");
            // Each hash byte becomes two upper-case hex digits, the form the portal compares
            // against.
            string hash = string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("X2")));
            // The reseller is inserted approved, at level 1, with a UserLine of 10 and a
            // StorageLine of 100; the lower-cased e-mail fills EmailLowerCase.
            Sql(@"INSERT INTO dbo.""xaf_Resellers"" (""CompanyId"", ""CompanyName"", ""ContactName"", ""Address1"", ""City"", ""State"", ""ZipCode"", ""Country"",
                ""Phone"", ""Url"", ""Email"", ""EmailLowerCase"", ""Password"", ""CreateDate"", ""IsApproved"", ""ResellerLevel"", ""UserLine"", ""StorageLine"")
                VALUES (@p0, 'Resell Co', 'Rita', '1 Main St', 'Springfield', 'IL', '62701', 'Canada', '555-0100', 'http://resell.example', @p1, @p2, @p3,
                now(), true, 1, 10, 100)", id, email, email.ToLower(), hash);
            return id;
        }

        static WcfClientLibReseller SignedInReseller(out Guid company)
        {
            string email;
            company = NewReseller(out email);
            var lib = new WcfClientLibReseller { WcfEndPoint = ResellerSvc };
            PartnerLoginResult lr = lib.Login(email, "rpw1");
            Assert.True(lr.Success, lr.Reason);
            // The token is set only after Login; every later call on this client sends it.
            lib.x_glad_rtoken = lr.Token;
            return lib;
        }

        [Fact]
        public void G6_BrandingMgrPageKeepsTeamAndClusterBranding()
        {
            Guid domain, uid;
            CookieContainer jar = SignedIn(out domain, out uid);
            string prefix = "acme" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Page shown = Send("BrandingMgrPage.aspx?mode=team", jar);
            // Team mode edits the signed-in tenant's domain.
            Assert.Equal(domain.ToString(), Field(shown, "BrandingObjectId"));
            // LinkButton3 saves; WelcomeSubUser uses [[b]]-style markup in place of tags.
            Post("BrandingMgrPage.aspx?mode=team", jar, shown, "LinkButton3", "DnsSubDomain", prefix, "ProductName", "Acme Drive",
                "ApplicationIconUrl", "/i/app.png", "DriveIconUrl", "/i/drive.png", "LogoImage", "/i/logo.png", "LoginLeftPage", "/i/left.png",
                "AboutUsUrl", "http://acme.example/about", "WelcomeSubUser", "[[b]]Hello[[/b]]");

            Page again = Send("BrandingMgrPage.aspx?mode=team", jar);
            Assert.Equal(prefix, Field(again, "DnsSubDomain"));
            Assert.Equal("Acme Drive", Field(again, "ProductName"));
            Assert.Equal("http://acme.example/about", Field(again, "AboutUsUrl"));
            Assert.Equal("[[b]]Hello[[/b]]", Field(again, "WelcomeSubUser"));
            // Stored as HTML with [[ and ]] turned into < and >, while the page keeps showing the
            // bracketed text.
            Assert.Equal("<b>Hello</b>", ClusterSettings.GetSingleUserSetting(domain, "welcome_user.htm", "branding"));
            // The chosen subdomain prefix maps back to the tenant's domain under the branding-org
            // tag.
            Assert.Equal(domain.ToString(), ClusterSettings.GetSingleSetting(prefix, ClusterSettings.m_TagBrandingOrg));
            Assert.Contains("Acme Drive notifications", Send("NotifyPage.aspx", jar).Body);   // the tenant's pages take it

            // Cluster mode edits the cluster's own record, administrator mail included.
            shown = Send("BrandingMgrPage.aspx?mode=cluster", jar);
            // Cluster mode edits the record stored under Common.ClusterSettingId.
            Assert.Equal(Common.ClusterSettingId.ToString(), Field(shown, "BrandingObjectId"));
            // The cluster page carries a WelcomeAdmin control.
            Assert.Contains("$WelcomeAdmin", shown.Body);
            Post("BrandingMgrPage.aspx?mode=cluster", jar, shown, "LinkButton3", "ProductName", "Cluster Drive", "ApplicationIconUrl", "a",
                "DriveIconUrl", "d", "LogoImage", "l", "LoginLeftPage", "p", "AboutUsUrl", "u", "WelcomeAdmin", "[[p]]Admin[[/p]]");
            // The same markup conversion applies to the cluster's admin welcome.
            Assert.Equal("<p>Admin</p>", ClusterSettings.GetSingleUserSetting(Common.ClusterSettingId, "welcome_admin.htm", "branding"));
            Assert.Equal("[[p]]Admin[[/p]]", Field(Send("BrandingMgrPage.aspx?mode=cluster", jar), "WelcomeAdmin"));
        }

        [Fact]
        public void G6_PackageLicenseShowsTheRequestItGeneratesAndStaysUnlicensed()
        {
            var jar = new CookieContainer();
            // An empty jar: the licence page is reached with no sign-in.
            Page shown = Send("PackageLicense.aspx", jar);
            Assert.Contains("Please license this package", shown.Body);
            // The user count is read from the element whose id ends in _SetUserCount.
            int users = int.Parse(Regex.Match(shown.Body, "_SetUserCount\">([0-9]+)<").Groups[1].Value);
            Assert.True(users >= 3);

            // An e-mail that fails the page's format check is refused with that message.
            Assert.Contains("Invalid Email format", Post("PackageLicense.aspx", jar, shown, "ButtonGenerate", "Company", "Acme", "TextBoxEmail", "nope").Body);

            Page generated = Post("PackageLicense.aspx", jar, shown, "ButtonGenerate", "Company", "Acme", "TextBoxEmail", "it@acme.example", "MoreCount", "2");
            // LRF holds the generated request as base64 of UTF-8 XML.
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(Field(generated, "LRF")));
            Assert.Contains("<CompanyName>Acme</CompanyName>", xml);
            // UserLine is the shown count plus MoreCount, e.g. 3 shown and 2 more gives 5.
            Assert.Contains("<UserLine>" + (users + 2) + "</UserLine>", xml);
            Assert.Contains("<StorageLine>20000</StorageLine>", xml);
            // PackageId comes from the "package_id" setting under tag "sys".
            Assert.Contains("<PackageId>" + ClusterSettings.GetSingleSetting("package_id", "sys") + "</PackageId>", xml);
            Assert.Equal(0, TallanorCloud.GetInstalledLic().UserLine);       // nothing is installed
            // The page still asks for a licence after a request has been generated.
            Assert.Contains("Please license this package", Send("PackageLicense.aspx", jar).Body);
        }

        [Fact]
        public void G6_WorkerNodeZoneAndNodesListKeepWhatTheyEdit()
        {
            CookieContainer jar = ClusterAdmin();
            string node = "node" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Given a new node name, the page fills in a namespace endpoint built from it.
            Page shown = Send("WorkerNode.aspx?f=" + node, jar);
            Assert.Equal("http://" + node + "/namespace/n.svc/", Field(shown, "NameSpaceEP"));
            Page saved = Post("WorkerNode.aspx?f=" + node, jar, shown, "LinkButton3", "ExternalDNS", "http://ext." + node + "/", "LocalProxyEP", node + ":9888");
            // Location may be relative, so it is resolved against the portal URL before its path
            // is compared.
            Assert.Equal("/portal/closewin.htm", new Uri(new Uri(Portal), saved.Location).AbsolutePath);
            // The worker_nodes entry joins five endpoints with ';': external DNS without its
            // trailing slash, namespace, portal, local proxy and local storage, the last two
            // filled from the node name where not typed.
            Assert.Equal("http://ext." + node + ";http://" + node + "/namespace/n.svc/;http://" + node + "/portal/;" + node + ":9888;http://" + node + ":8080/localstor/n.svc/",
                ClusterSettings.GetSingleSetting(node, "worker_nodes"));
            Assert.Equal(node + ":9888", Field(Send("WorkerNode.aspx?f=" + node, jar), "LocalProxyEP"));

            shown = Send("Zone.aspx?f=" + node, jar);
            Post("Zone.aspx?f=" + node, jar, shown, "LinkButton3", "NameSpaceEP", "http://zone1." + node + "/namespace/n.svc/");
            Assert.Equal("http://zone1." + node + "/namespace/n.svc/", Field(Send("Zone.aspx?f=" + node, jar), "NameSpaceEP"));

            Page list = Send("WorkerNodesMgr.aspx", jar);
            Assert.Contains(">" + node + "</a>", list.Body);
            Assert.Contains("<td>" + node + ":9888</td>", list.Body);
            // Deleted by the page's own link only, which carries the sign-in's key.
            Assert.Contains(">" + node + "</a>", Send("WorkerNodesMgr.aspx?op=delete&id=" + node, jar).Body);
            // The real delete link carries extra query parameters; the pattern allows & or &amp;
            // and takes everything up to the closing quote.
            string delete = WebUtility.HtmlDecode(Regex.Match(list.Body, "WorkerNodesMgr\\.aspx\\?op=delete&(amp;)?id=" + node + "[^\"]*").Value);
            Assert.DoesNotContain(">" + node + "</a>", Send(delete, jar).Body);
            // After the delete the node's setting is gone, so the lookup returns null.
            Assert.Null(ClusterSettings.GetSingleSetting(node, "worker_nodes"));

            // Only the cluster's administrator reaches them.
            Guid domain, uid;
            CookieContainer other = SignedIn(out domain, out uid);
            // A tenant that is not the cluster admin is redirected to the login page from each of
            // these pages.
            foreach (string page in new[] { "WorkerNode.aspx", "WorkerNodesMgr.aspx", "Zone.aspx", "EditEndPoint.aspx" })
                Assert.EndsWith("/portal/LoginPage.aspx", Send(page, other).Location);
        }

        [Fact]
        public void G6_EditEndPointSavesThisNodeAndLoadBalancerReadsItBack()
        {
            CookieContainer jar = ClusterAdmin();
            // This machine's lower-cased host name is the worker_nodes key that the finally block
            // removes.
            string host = Dns.GetHostName().ToLower();
            Page shown = Send("EditEndPoint.aspx", jar);
            Page saved = Post("EditEndPoint.aspx", jar, shown, "LinkButton3", "ExternalDNS", "http://127.0.0.1/", "NameSpaceEP", "http://127.0.0.1/namespace/n.svc/",
                "PortalEP", "http://127.0.0.1/portal/", "LocalProxyEP", "localhost:8888", "LocalStor", "http://127.0.0.1:8080/localstor/n.svc/");
            // try/finally so this node's saved endpoints are removed even when an assert fails.
            try
            {
                Assert.Contains("Changes saved successfully", saved.Body);
                Assert.Equal("http://127.0.0.1/namespace/n.svc/", Field(Send("EditEndPoint.aspx", jar), "NameSpaceEP"));
                // GetCurrentNode reads the entry just saved, with the external DNS stored without
                // its trailing slash.
                LoadbalanceInfo info = LoadBalancer.GetCurrentNode();
                Assert.Equal("http://127.0.0.1", info.m_ExtDNS);
                Assert.Equal("http://127.0.0.1:8080/localstor/n.svc/", info.m_LocalStorageEndPoint);
                // The served apps read it too: the reseller service answers the node's namespace service.
                string email;
                NewReseller(out email);
                // The reseller service answers Login with the node's namespace endpoint.
                Assert.Equal("http://127.0.0.1/namespace/n.svc/", new WcfClientLibReseller { WcfEndPoint = ResellerSvc }.Login(email, "rpw1").NSEndPoint);
            }
            finally
            {
                ClusterSettings.DeleteSetting(host, "worker_nodes");
            }
        }

        [Fact]
        public void G6_ResellerSignsInAndEditsItsProfileAndBranding()
        {
            string email;
            Guid company = NewReseller(out email);
            var jar = new CookieContainer();
            // The upper-cased e-mail still signs in, so the lookup ignores case.
            Page login = Post("ResellerLoginPage.aspx", jar, Send("ResellerLoginPage.aspx", jar), "Button1", "UserName", email.ToUpper(), "Password", "rpw1");
            Assert.EndsWith("ResellerWebAppPage.aspx", login.Location);        // a page that exists nowhere: stop there

            // The login's session cookie in the jar opens the account page.
            Page shown = Send("ResellerAccount.aspx", jar);
            Assert.Equal("Resell Co", Field(shown, "Company"));
            Assert.Equal("Canada", Field(shown, "Country"));
            string newEmail = UserMgmtTests.NewEmail("Moved");
            // The password is changed by sending it twice, in Password and Password2.
            Post("ResellerAccount.aspx", jar, shown, "btnRegister", "ContactName", "Rita Roe", "Country", "Japan", "Email", newEmail, "Password", "rpw2", "Password2", "rpw2");
            Assert.Equal("Rita Roe", Field(Send("ResellerAccount.aspx", jar), "ContactName"));
            Assert.Equal("Japan", Field(Send("ResellerAccount.aspx", jar), "Country"));
            // The new e-mail is stored lower-cased in EmailLowerCase.
            Assert.Equal(newEmail.ToLower(), Scalar(@"SELECT ""EmailLowerCase"" FROM dbo.""xaf_Resellers"" WHERE ""CompanyId"" = @p0", company));
            Assert.True(new WcfClientLibReseller { WcfEndPoint = ResellerSvc }.Login(newEmail, "rpw2").Success);   // signs in as changed

            // The reseller's branding is its own.
            shown = Send("BrandingMgrPage.aspx", jar);
            // For a signed-in reseller, the branding object is its CompanyId.
            Assert.Equal(company.ToString(), Field(shown, "BrandingObjectId"));
            Post("BrandingMgrPage.aspx", jar, shown, "LinkButton3", "ProductName", "Resell Drive", "ApplicationIconUrl", "a", "DriveIconUrl", "d",
                "LogoImage", "l", "LoginLeftPage", "p", "AboutUsUrl", "u");
            Assert.Equal("Resell Drive", GladBrandingMgr.GetBrandingSettingRaw(company, "Brand_ProductName"));
        }

        [Fact]
        public void AWrongResellerPasswordIsRefusedAndTheAccountNeedsTheResellerSession()
        {
            string email;
            NewReseller(out email);
            var jar = new CookieContainer();
            Page login = Post("ResellerLoginPage.aspx", jar, Send("ResellerLoginPage.aspx", jar), "Button1", "UserName", email, "Password", "wrong");
            // A refused login does not redirect; the page is returned again with the message.
            Assert.Null(login.Location);
            Assert.Contains("Login Name or Password doesn't match", login.Body);
            // Without a reseller session the account page redirects to the general login page.
            Assert.EndsWith("/portal/LoginPage.aspx", Send("ResellerAccount.aspx", jar).Location);

            PartnerLoginResult lr = new WcfClientLibReseller { WcfEndPoint = ResellerSvc }.Login(email, "wrong");
            Assert.False(lr.Success);
            Assert.Equal("AUTH_FAILED", lr.Reason);
        }

        [Fact]
        public void ResellerUpdateServesWithoutSessionAndCreatesOrUpdates()
        {
            string email;
            Guid company = NewReseller(out email);
            // The creation date is moved back and the level raised so the update below can be
            // shown to keep both.
            Sql(@"UPDATE dbo.""xaf_Resellers"" SET ""CreateDate"" = '2020-01-02', ""ResellerLevel"" = 2 WHERE ""CompanyId"" = @p0", company);
            var jar = new CookieContainer();
            // ResellerUpdate is reached with an empty jar, without any sign-in.
            Page shown = Send("ResellerUpdate.aspx?companyid=" + company, jar);
            Assert.Equal("Resell Co", Field(shown, "Company"));
            Assert.Equal("10", Field(shown, "UserLineField"));
            Page saved = Post("ResellerUpdate.aspx?companyid=" + company, jar, shown, "btnRegister", "UserLineField", "25", "StorageLineGB", "500");
            Assert.EndsWith("/portal/CloseWin.htm", saved.Location);
            // UserLine is an integer column, so the boxed value equals 25.
            Assert.Equal(25, Scalar(@"SELECT ""UserLine"" FROM dbo.""xaf_Resellers"" WHERE ""CompanyId"" = @p0", company));
            // An update keeps the reseller's creation date and level.
            Assert.Equal("2020-01-02 2", Scalar(@"SELECT to_char(""CreateDate"", 'YYYY-MM-DD') || ' ' || ""ResellerLevel"" FROM dbo.""xaf_Resellers"" WHERE ""CompanyId"" = @p0", company));
            Assert.Equal("500", Field(Send("ResellerUpdate.aspx?companyid=" + company, jar), "StorageLineGB"));

            // Without a company it makes a new reseller.
            shown = Send("ResellerUpdate.aspx", jar);
            // With no companyid the page shows "Invalid parameter" but still renders a form that
            // creates a reseller.
            Assert.Contains("Invalid parameter", shown.Body);
            string name = "New Co " + Guid.NewGuid().ToString("N").Substring(0, 6);
            saved = Post("ResellerUpdate.aspx", jar, shown, "btnRegister", "Company", name, "Url", "u", "Address1", "a", "City", "c", "State", "s",
                "ZipCode", "z", "Country", "Germany", "ContactName", "n", "Phone", "p", "UserLineField", "3", "StorageLineGB", "7");
            Assert.EndsWith("/portal/CloseWin.htm", saved.Location);
            // The new reseller is found by its unique company name.
            Assert.Equal(3, Scalar(@"SELECT ""UserLine"" FROM dbo.""xaf_Resellers"" WHERE ""CompanyName"" = @p0", name));
        }

        static ResellerSale Sale(WcfClientLibReseller lib, string email)
        {
            // With the three flags false the list covers this reseller's sales; the test below
            // shows the first two narrowing it.
            ResellerSaleListResult r = lib.EnumSellToUsers(false, false, false, DateTime.Now);
            Assert.True(r.Success, r.Reason);
            // Sales are matched on the lower-cased e-mail, so Single throws if the sale is missing
            // or listed twice.
            return r.SellToUsers.Single(s => s.SellToEmail == email.ToLower());
        }

        static string Sell(WcfClientLibReseller lib)
        {
            string email = UserMgmtTests.NewEmail("Tenant");
            // 5 users, 2000 storage, product "team", a memo and the tenant admin's password; the
            // sale test reads these back.
            Result r = lib.SellToUser("Tenant Co", "Tia", "Tenant", email, 5, 2000, "team", "first sale", "tpw1", null);
            Assert.True(r.Success, r.Reason);
            return email;
        }

        [Fact]
        public void H5_SellToUserMakesATenantAndEnumSellToUsersListsIt()
        {
            Guid company;
            WcfClientLibReseller lib = SignedInReseller(out company);
            string email = Sell(lib);
            ResellerSale sale = Sale(lib, email);
            Assert.Equal(5, sale.UserPlan);
            Assert.Equal(2000, sale.StoragePlan);
            Assert.Equal("team", sale.ProductType);
            Assert.Equal("first sale", sale.Memo);
            Assert.Equal("Tia", sale.SellToFirstName);
            Assert.True(sale.IsActive);
            Assert.True(new UserMgmtLib(UserMgmtTests.Rest).User_UserLogin(email, "tpw1").Success);    // the tenant's admin signs in
            // With the first two flags true the one sale is listed; with the second false none is.
            Assert.Single(lib.EnumSellToUsers(true, true, false, DateTime.Now).SellToUsers);
            Assert.Empty(lib.EnumSellToUsers(true, false, false, DateTime.Now).SellToUsers);
        }

        [Fact]
        public void H5_SuspendResumeAndTerminateChangeTheSale()
        {
            Guid company;
            WcfClientLibReseller lib = SignedInReseller(out company);
            string email = Sell(lib);
            Assert.True(lib.SuspendTenant(email).Success);
            Assert.False(Sale(lib, email).IsActive);
            // The fresh reseller has made one sale, so the row chosen by SellById is that sale.
            Assert.Equal(true, Scalar(@"SELECT ""IsSuspended"" FROM dbo.""xaf_ResellerSale"" WHERE ""SellById"" = @p0", company));
            Assert.True(lib.ResumeTenant(email).Success);
            Assert.True(Sale(lib, email).IsActive);
            Assert.True(lib.Terminate(email).Success);
            Assert.False(Sale(lib, email).IsActive);
            // Termination leaves the sale listed but inactive and sets IsTerminated.
            Assert.Equal(true, Scalar(@"SELECT ""IsTerminated"" FROM dbo.""xaf_ResellerSale"" WHERE ""SellById"" = @p0", company));
        }

        [Fact]
        public void H5_ChangePlanAccountInfoAndStorageAreKeptForTheTenant()
        {
            Guid company;
            WcfClientLibReseller lib = SignedInReseller(out company);
            string email = Sell(lib);
            Guid domain = DB.xaf_get_user_by_name(email).DomainId;

            Assert.True(lib.ChangePlan(email, 9, 4000).Success);
            Assert.Equal(9, Sale(lib, email).UserPlan);
            // The plan's storage figure becomes the tenant domain's quota.
            Assert.Equal(4000, DB.xaf_get_quota_by_user(domain).Quota);
            Assert.True(lib.AddAccountInfo(email, new List<NamedValue> { new NamedValue { Name = "PaypalProfileId", Value = "P-1" } }).Success);
            MetaResult info = lib.GetAccountInfo(email);
            Assert.True(info.Success, info.Reason);
            // The account info lists the user plan as text beside the names added through
            // AddAccountInfo.
            Assert.Equal("9", info.MetaList.Single(nv => nv.Name == "UserPlan").Value);
            Assert.Equal("P-1", info.MetaList.Single(nv => nv.Name == "PaypalProfileId").Value);

            Assert.True(lib.UpdateStorageConfig(email, "<VelteZoDescriptor>x</VelteZoDescriptor>").Success);
            // The config is stored verbatim as the tenant's home storage setting under tag
            // service_storage.
            Assert.Equal("<VelteZoDescriptor>x</VelteZoDescriptor>", ClusterSettings.GetSingleUserSetting(domain, Common.HomeStorageServiceString, "service_storage"));
        }

        [Fact]
        public void H5_AResellerReachesOnlyItsOwnTenantsAndNeedsItsToken()
        {
            Guid company, other;
            WcfClientLibReseller lib = SignedInReseller(out company);
            string email = Sell(lib);
            WcfClientLibReseller stranger = SignedInReseller(out other);
            // Another reseller's tenant is answered as not found, not as a permission error.
            Assert.Equal("USER_NOT_FOUND", stranger.SuspendTenant(email).Reason);
            Assert.Empty(stranger.EnumSellToUsers(false, false, false, DateTime.Now).SellToUsers);
            var anonymous = new WcfClientLibReseller { WcfEndPoint = ResellerSvc };
            // A client that never signed in is refused with INVALID_TOKEN on every call.
            Assert.Equal("INVALID_TOKEN", anonymous.GetAccountInfo(email).Reason);
            Assert.Equal("INVALID_TOKEN", anonymous.SellToUser("C", "F", "L", UserMgmtTests.NewEmail("x"), 1, 1, "team", "", "pw", null).Reason);
            // The stranger's suspend had no effect on the owner's sale.
            Assert.True(Sale(lib, email).IsActive);
        }
    }
}
