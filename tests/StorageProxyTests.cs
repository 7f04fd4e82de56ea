/*
 * Exercises the /storage app's upload, download and thumbnail handlers over plain HTTP, then
 * checks the effects through the namespace service. Each test instance makes a fresh home user,
 * whose token lives in ns. Send attaches that token as a cookie. Put and Get build on Send, adding
 * the storage base address and any headers. Results are read back through the namespace: List
 * shows the folder contents, and Poll returns the quota use (Used) and the change counter
 * (ChangeVer).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// E2-E5: 008's handlers in the /storage app (http://localhost/storage/), uploading into and
    /// downloading from a user's home storage through the namespace service.
    /// </summary>
    public class StorageProxyTests
    {
        /// <summary>
        /// Put and Get prefix this base, so their url arguments are handler names relative to it,
        /// such as "proxiedupload.up".
        /// </summary>
        const string S = "http://localhost/storage/";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own home user and
        /// starts with empty folders, which the listing and Used assertions rely on.
        /// </summary>
        readonly WcfClientLibStorage ns;

        public StorageProxyTests()
        {
            UserMgmtLib admin;
            string email;
            ns = new WcfClientLibStorage { UserEndPoint = "http://localhost/namespace/n.svc/", x_glad_token = NamespaceTests.NewHomeUser(out admin, out email) };
        }

        static HttpResponseMessage Send(HttpRequestMessage msg, string token)
        {
            // A null token adds no cookie at all, which is how the Unauthorized cases are
            // produced.
            if (token != null) msg.Headers.Add("Cookie", "y-glad-token=" + token);
            // Redirects are not followed, so the 302 and its Location stay visible to the test.
            // Automatic cookie handling is off, leaving the hand-added Cookie header as the only
            // cookie source.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }))
                return http.SendAsync(msg).Result;
        }

        static HttpResponseMessage Put(string url, string token, HttpContent body, params string[] headers)
        {
            var msg = new HttpRequestMessage(HttpMethod.Put, S + url) { Content = body };
            // Extra headers come as name/value pairs: ("x-glad-altpath", "Documents/p.txt") adds
            // one header. An odd count would index past the end of the array.
            for (int i = 0; i < headers.Length; i += 2) msg.Headers.Add(headers[i], headers[i + 1]);
            return Send(msg, token);
        }

        /// <summary>
        /// Downloads always go out as the test's signed-in user.
        /// </summary>
        HttpResponseMessage Get(string url) => Send(new HttpRequestMessage(HttpMethod.Get, S + url), ns.x_glad_token);

        /// <summary>
        /// Only the entry names are kept, so assertions compare plain name arrays.
        /// </summary>
        string[] List(string folder) => ns.Storage_Dir(folder, null, 0, false).Contents.Select(n => n.Key).ToArray();

        /// <summary>The caller's quota use and change version, as the namespace polls them.</summary>
        XElement Poll() => XElement.Parse(new WebClient { Headers = { ["x-glad-token"] = ns.x_glad_token } }.DownloadString(ns.UserEndPoint + "pollsysstatus"));

        /// <summary>
        /// The element is matched by local name whatever its XML namespace, and the first match is
        /// used. A missing element makes First throw.
        /// </summary>
        static long Value(XElement x, string name) => long.Parse(x.Descendants().First(e => e.Name.LocalName == name).Value);

        [Fact]
        public void E2_ProxiedPutUploadListedAndCounted()
        {
            // "put body" is 8 bytes, so the new user's Used goes from 0 to 8.
            Assert.Equal(HttpStatusCode.OK, Put("proxiedupload.up", ns.x_glad_token, new StringContent("put body"), "x-glad-altpath", "Documents/p.txt").StatusCode);
            Assert.Equal(new[] { "p.txt" }, List("Documents"));
            Assert.Equal(8, Value(Poll(), "Used"));
        }

        [Fact]
        public void E3_ProxiedFormPostNotifiesTheChange()
        {
            // ChangeVer is taken before the upload so the assertion below can require that it
            // grew.
            long ver = Value(Poll(), "ChangeVer");
            var form = new MultipartFormDataContent();
            // Send is given a null token further down, so this form field is the only credential
            // the proxied post carries.
            form.Add(new StringContent(ns.x_glad_token), "x_glad_token");
            form.Add(new StringContent("Documents/q.txt"), "x_glad_altpath");
            // "post body" is 9 bytes, matching the declared size and the Used value checked
            // afterwards.
            form.Add(new StringContent("9"), "x_glad_size");
            form.Add(new StringContent("0"), "x_glad_original_size");
            form.Add(new StringContent("post body"), "file", "q.txt");
            Assert.Equal(HttpStatusCode.OK, Send(new HttpRequestMessage(HttpMethod.Post, S + "storageproxiedpostupload.up") { Content = form }, null).StatusCode);
            Assert.Equal(new[] { "q.txt" }, List("Documents"));
            XElement poll = Poll();
            Assert.True(Value(poll, "ChangeVer") > ver);
            Assert.Equal(9, Value(poll, "Used"));
        }

        [Fact]
        public void E3_BrowserFormUploadRedirects()
        {
            var form = new MultipartFormDataContent();
            form.Add(new StringContent("Pictures/b.txt"), "key");
            form.Add(new StringContent("browser body"), "file", "b.txt");
            HttpResponseMessage resp = Send(new HttpRequestMessage(HttpMethod.Post, S + "storageupload.up") { Content = form }, ns.x_glad_token);
            Assert.Equal(HttpStatusCode.Found, resp.StatusCode);
            Assert.Equal("http://www.cloudstore.example/succeed.html", resp.Headers.Location.ToString());
            Assert.Equal(new[] { "b.txt" }, List("Pictures"));
        }

        [Fact]
        public void E3_PutRepostedAsMultipart()
        {
            var listener = new HttpListener();
            // The listener stands in for the form target that the handler re-posts the PUT body
            // to.
            string action = "http://127.0.0.1:" + GartaZoTests.StandIn.FreePort() + "/form/";
            listener.Prefixes.Add(action);
            listener.Start();
            // The wait for a request starts before the PUT is sent, so the handler's outgoing POST
            // is caught. Its method and body are kept as text.
            var posted = listener.GetContextAsync().ContinueWith(t =>
            {
                string body = t.Result.Request.HttpMethod + " " + new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                // Closing the response lets the handler's post finish, so the PUT can return OK.
                t.Result.Response.Close();
                return body;
            });
            HttpResponseMessage resp = Put("storageputupload.up", ns.x_glad_token, new StringContent("repost body"),
                "x-glad-form-action", action, "x-glad-form-filename", "r.txt", "x-glad-form-filefield", "Doc");
            Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
            Assert.StartsWith("POST ", posted.Result);
            // The part name comes from x-glad-form-filefield and the file name from
            // x-glad-form-filename.
            Assert.Contains("name=\"Doc\"; filename=\"r.txt\"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nrepost body\r\n", posted.Result);
            listener.Close();

            // Without a file name nothing is posted, nor for a caller who is not signed in (here or at the namespace's putupload.up).
            Assert.Equal(HttpStatusCode.BadRequest, Put("storageputupload.up", ns.x_glad_token, new StringContent("x"), "x-glad-form-action", action).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Put("storageputupload.up", null, new StringContent("x"),
                "x-glad-form-action", action, "x-glad-form-filename", "r.txt").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(new HttpRequestMessage(HttpMethod.Put, "http://localhost/namespace/putupload.up") { Content = new StringContent("x"),
                Headers = { { "x-glad-form-action", action }, { "x-glad-form-filename", "r.txt" } } }, null).StatusCode);
        }

        [Fact]
        public void E4_DownloadOfAnUploadedFile()
        {
            // The alt path is sent percent-encoded (%2B). The download below reaches the same file
            // by naming it with ':' in place of '+'.
            Assert.Equal(HttpStatusCode.OK, Put("proxiedupload.up", ns.x_glad_token, new StringContent("download me"), "x-glad-altpath", "Documents/d%2B1.txt").StatusCode);
            // The portal writes '+' as ':' in f.
            HttpResponseMessage resp = Get("download.dn?f=Documents/d:1.txt");
            Assert.Equal("download me", resp.Content.ReadAsStringAsync().Result);
            Assert.Equal("text/plain", resp.Content.Headers.ContentType.MediaType);
            // A missing file gives NotFound rather than an empty body.
            Assert.Equal(HttpStatusCode.NotFound, Get("download.dn?f=Documents/none.txt").StatusCode);
        }

        [Fact]
        public void E5_ThumbScalesAPicture()
        {
            var png = new MemoryStream();
            // The test image is 40x20 pixels.
            using (var bmp = new Bitmap(40, 20)) bmp.Save(png, ImageFormat.Png);
            Assert.Equal(HttpStatusCode.OK, Put("proxiedupload.up", ns.x_glad_token, new ByteArrayContent(png.ToArray()), "x-glad-altpath", "Pictures/s.png").StatusCode);
            // The image is fitted inside 10x4 with its aspect ratio kept: the factor is min(10/40,
            // 4/20) = 0.2, giving 8x4.
            HttpResponseMessage resp = Get("thumb.dn?n=1&f=Pictures/s.png&w=10&h=4&bx=1");
            Assert.Equal("image/png", resp.Content.Headers.ContentType.MediaType);
            using (var img = Image.FromStream(resp.Content.ReadAsStreamAsync().Result))
                Assert.Equal(new Size(8, 4), img.Size);
        }

        [Fact]
        public void E_PathAndTokenRequired()
        {
            // Without x-glad-altpath the upload is refused as BadRequest even with a valid token.
            Assert.Equal(HttpStatusCode.BadRequest, Put("proxiedupload.up", ns.x_glad_token, new StringContent("x")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Put("proxiedupload.up", null, new StringContent("x"), "x-glad-altpath", "Documents/x.txt").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(new HttpRequestMessage(HttpMethod.Get, S + "download.dn?f=Documents"), null).StatusCode);
            // None of the refused calls stored anything.
            Assert.Empty(List("Documents"));
        }
    }
}
