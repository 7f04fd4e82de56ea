/*
 * Checks the portal's shared page layout, its branding and its cookie session, using GET requests
 * with redirects turned off. SignedIn makes a new tenant and puts its token in y-glad-token. The
 * first page a jar visits then writes y-glad-state, which State decodes into "key\tvalue" text
 * that tests search or rewrite. Branding and group-policy values are written into cluster settings
 * for the tenant's domain before a page is fetched. Tests put edited y-glad-state values back in
 * the jar to present stale or changed sessions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The portal (016 + 021) at http://localhost/portal/: its masters and simple pages, with and without
    /// a signed-in user (token from weblogin at :8080/rest/ in cookie y-glad-token), and the y-glad-state
    /// cookie session.
    /// </summary>
    public class PortalTests
    {
        /// <summary>
        /// Cookies are added under this Uri, and Cookie reads them back from the same Uri.
        /// </summary>
        const string Portal = "http://localhost/portal/";

        /// <summary>
        /// Adds Content-Type and Cache-Control to the checked response parts.
        /// </summary>
        class Reply { public HttpStatusCode Status; public string Body, Location, ContentType, CacheControl; }

        /// <summary>
        /// A null jar becomes a fresh empty one, so the request carries no session, and any cookies
        /// it gets are dropped.
        /// </summary>
        static Reply Get(string page, CookieContainer jar = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(Portal + page);
            req.AllowAutoRedirect = false;
            req.CookieContainer = jar ?? new CookieContainer();
            HttpWebResponse resp;
            // Error statuses come back as replies, not exceptions, so redirects and failures can
            // be asserted on.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            using (resp)
            using (var r = new StreamReader(resp.GetResponseStream()))
                return new Reply { Status = resp.StatusCode, Location = resp.Headers["Location"], ContentType = resp.ContentType, CacheControl = resp.Headers["Cache-Control"], Body = r.ReadToEnd() };
        }

        /// <summary>A new tenant's root admin, signed in: the jar holds its token; domain is its tenant.</summary>
        static CookieContainer SignedIn(out Guid domain)
        {
            string email;
            UserMgmtLib lib = UserMgmtTests.NewTenant(out email);
            domain = DB.xaf_get_user_by_name(email).DomainId;
            var jar = new CookieContainer();
            // Only the token is stored; the session cookie is made by the first page visited.
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", lib.x_glad_token, "/"));
            return jar;
        }

        static string Cookie(CookieContainer jar, string name)
        {
            Cookie c = jar.GetCookies(new Uri(Portal))[name];
            // Null when the cookie is absent, e.g. after a page expired it.
            return c == null ? null : c.Value;
        }

        /// <summary>
        /// Only valid after a page has written y-glad-state; if it is missing,
        /// Convert.FromBase64String is given null and throws.
        /// </summary>
        static string State(CookieContainer jar)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Cookie(jar, "y-glad-state")));
        }

        [Fact]
        public void G7_SignedInPagesRenderWithTheTenantsBranding()
        {
            Guid domain;
            CookieContainer jar = SignedIn(out domain);
            // A random suffix makes the product name unique, so a match proves this tenant's
            // branding was read.
            string product = "Acme Drive " + Guid.NewGuid().ToString("N").Substring(0, 6);
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_ProductName", product, "branding");
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_LogoImg", "/img/acme-logo.png", "branding");
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_WebAppIcon", "/img/acme48.png", "branding");
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_CopyRight", "Acme Corp 2026", "branding");
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_NoLegalLink", "true", "branding");
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_NoSignup", "true", "branding");

            Reply notify = Get("NotifyPage.aspx", jar);
            Assert.Equal(HttpStatusCode.OK, notify.Status);
            Assert.Contains("<h2>" + product + " notifications</h2>", notify.Body);
            Assert.Contains("Audit trail", notify.Body);          // the admin's links (m_showRight)
            Assert.Contains("<body style=\"\">", notify.Body);    // WebAppPanel.style cleared

            Reply search = Get("SearchHelp.aspx", jar);
            // The web-app icon setting appears as an image source.
            Assert.Contains("src=\"/img/acme48.png\"", search.Body);
            Assert.Contains("<option value=\"names\">File name</option>", search.Body);   // local resources
            Assert.Contains("<option value=\"50\">50 rows</option>", search.Body);

            Reply adv = Get("AdvPage.aspx", jar);                  // Site.Master
            // Site.Master puts the product name before its own fixed title.
            Assert.Contains("<title>" + product + " - Tallanor Cloud Enterprise</title>", adv.Body);
            Assert.Contains("Acme Corp 2026", adv.Body);
            // With Brand_NoLegalLink and Brand_NoSignup set, neither "Privacy" nor "acctinfo"
            // appears.
            Assert.DoesNotContain("Privacy", adv.Body);
            Assert.DoesNotContain("acctinfo", adv.Body);

            Reply about = Get("About.aspx", jar);                  // PortalMaster
            Assert.Contains("<title>" + product + "</title>", about.Body);
            Assert.Contains("src=\"/img/acme-logo.png\"", about.Body);
            Assert.Contains("Acme Corp 2026", about.Body);

            Reply refresh = Get("RefreshPage.aspx", jar);
            Assert.Equal(HttpStatusCode.OK, refresh.Status);
            // The page id is a 36-character GUID in lowercase hex with hyphens.
            Assert.Matches("<span id=\"pageid\">[0-9a-f-]{36}</span>", refresh.Body);
            Assert.Contains("no-cache", refresh.CacheControl);

            Assert.Equal(HttpStatusCode.OK, Get("Docs/Tour.aspx", jar).Status);
        }

        [Fact]
        public void G7_WithoutBrandingTheDefaultsShow()
        {
            Reply about = Get("About.aspx");
            Assert.Contains("<title>Tallanor Cloud Enterprise</title>", about.Body);
            Assert.Contains("images/Full_Logo_Black_Glow.png", about.Body);
            Assert.Contains("http://www.tallanor.com/p/privacy.htm", about.Body);
            Assert.Contains(DateTime.Now.Year + " TALLANOR, INC.", about.Body);
        }

        [Theory]
        [InlineData("NotifyPage.aspx")]
        [InlineData("SearchHelp.aspx")]
        [InlineData("RefreshPage.aspx")]
        [InlineData("AdvPage.aspx")]
        public void PagesSendARequestWithoutSessionToSignIn(string page)
        {
            Reply r = Get(page);
            Assert.Equal(HttpStatusCode.Found, r.Status);
            Assert.EndsWith("/portal/LoginPage.aspx", r.Location);

            // A token the server cannot match to a user gets the same redirect.
            var jar = new CookieContainer();       // a token that names no user is no session either
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", "00ff", "/"));
            Assert.EndsWith("/portal/LoginPage.aspx", Get(page, jar).Location);
        }

        [Fact]
        public void CookieSessionRoundTrip()
        {
            Guid domain;
            CookieContainer jar = SignedIn(out domain);
            // The first signed-in page writes y-glad-state into the jar.
            Assert.Equal(HttpStatusCode.OK, Get("NotifyPage.aspx", jar).Status);
            string state = State(jar);
            // The session text holds the tenant domain and admin flag as "key\tvalue" entries.
            Assert.Contains("domainid\t" + domain, state);
            Assert.Contains("isadmin\tyes", state);

            // The session is read back on the next request (its domain brands the page).
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_ProductName", "RoundTrip Drive", "branding");
            // The branding is written after the session, so the page must read the domain from the
            // cookie on this request.
            Assert.Contains("RoundTrip Drive notifications", Get("NotifyPage.aspx", jar).Body);

            // Another user's token makes the session anew for that user.
            Guid other;
            CookieContainer jar2 = SignedIn(out other);
            // Same name and path, so this replaces the first tenant's token in the jar.
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", Cookie(jar2, "y-glad-token"), "/"));
            Assert.Equal(HttpStatusCode.OK, Get("NotifyPage.aspx", jar).Status);
            Assert.Contains("domainid\t" + other, State(jar));

            // Signing out by the page clears both cookies.
            jar.Add(new Uri(Portal), new Cookie("y-glad-token", "00ff", "/"));
            Get("NotifyPage.aspx", jar);
            Assert.Null(Cookie(jar, "y-glad-state"));
        }

        [Fact]
        public void G3_RefreshPageEndsTimedOutAndPasswordChangedSessions()
        {
            Guid domain;
            CookieContainer jar = SignedIn(out domain);
            // The first visit writes the session cookie that is edited below.
            Assert.Equal(HttpStatusCode.OK, Get("RefreshPage.aspx", jar).Status);
            string state = State(jar);

            // A session last used two hours ago, under a one-minute timeout.
            ClusterSettings.AddOrUpdateUserSetting(domain, "WebSessionTimeout", "1", "group_policy");
            // lastaccess holds UTC ticks; this sets it two hours back while the timeout is one
            // minute.
            string stale = System.Text.RegularExpressions.Regex.Replace(state, "lastaccess\t[0-9]+", "lastaccess\t" + DateTime.UtcNow.AddHours(-2).Ticks);
            // Same name and path, so this overwrites the session cookie in the jar.
            jar.Add(new Uri(Portal), new Cookie("y-glad-state", Convert.ToBase64String(Encoding.UTF8.GetBytes(stale)), "/"));
            Assert.EndsWith("/portal/LoginPage.aspx", Get("RefreshPage.aspx", jar).Location);

            // A session whose password hash is not the user's any more, where the policy checks it
            // (RefreshPage checks it only under a session timeout).
            jar = SignedIn(out domain);
            // Builds the session before the policy is set.
            Get("RefreshPage.aspx", jar);
            ClusterSettings.AddOrUpdateUserSetting(domain, "WebSessionTimeout", "60", "group_policy");
            ClusterSettings.AddOrUpdateUserSetting(domain, "DetectPwdChange", "true", "group_policy");
            Assert.Equal(HttpStatusCode.OK, Get("RefreshPage.aspx", jar).Status);
            // pwdhash is uppercase hex; replacing it makes it differ from the user's current hash.
            string changed = System.Text.RegularExpressions.Regex.Replace(State(jar), "pwdhash\t[0-9A-F]+", "pwdhash\tOLDHASH");
            jar.Add(new Uri(Portal), new Cookie("y-glad-state", Convert.ToBase64String(Encoding.UTF8.GetBytes(changed)), "/"));
            Assert.EndsWith("/portal/LoginPage.aspx", Get("RefreshPage.aspx", jar).Location);
        }

        [Fact]
        public void G5_MacStringsFollowTheBrandsLanguage()
        {
            // Without a session the strings are in English.
            Assert.Contains("signIn: \"Sign in\"", Get("Strings.mac.aspx").Body);   // needs no session
            Guid domain;
            CookieContainer jar = SignedIn(out domain);
            Reply en = Get("Strings.mac.aspx", jar);
            Assert.StartsWith("text/javascript", en.ContentType);
            Assert.Contains("signIn: \"Sign in\"", en.Body);

            // The brand's Mac language switches the strings to German on the next request.
            ClusterSettings.AddOrUpdateUserSetting(domain, "Brand_MacLang", "de-DE", "branding");
            Assert.Contains("signIn: \"Anmelden\"", Get("Strings.mac.aspx", jar).Body);
        }
    }
}
