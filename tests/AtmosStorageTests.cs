using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;
using static Enterprise.Tests.GladstorTests;

namespace Enterprise.Tests
{
    /// <summary>
    /// C006: the EMC Atmos storage service (006) over HTTP at :8080/gladatmos2/g.svc/, through EsuApiLib
    /// against the Atmos stand-in that scripts/start.sh starts for the subtenant/uid and secret that
    /// root/gladatmos2/web.config names. Each test works in a folder of its own under "tests".
    /// </summary>
    public class AtmosStorageTests
    {
        const string App = "http://localhost:8080/gladatmos2/g.svc/";

        /// <summary>
        /// The path climbs three folders from the test binaries; because this is a static
        /// initializer, a missing or malformed web.config makes every test in the class fail with a
        /// type-initialization error.
        /// </summary>
        static readonly XDocument Config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../root/gladatmos2/web.config"));

        static string Setting(string key)
        {
            // Single fails when the key is absent or when two add elements anywhere in the
            // document carry it.
            return Config.Descendants("add").Single(a => (string)a.Attribute("key") == key).Attribute("value").Value;
        }

        static string Own(string secret)
        {
            return new VelteZoDescriptor
            {
                AccessKeyId = Setting("Atmos2Subtenant"), Bucket = Setting("Atmos2UserID"), SecretKey = secret,
                AccessPoint = Setting("Atmos2AccessPoint"), Folder = "tests", Endpoint = App
            }.toXml();
        }

        // A descriptor of the user's own account: the stand-in's subtenant/uid, at its address.
        static readonly string Descriptor = Own(Setting("Atmos2Secret"));

        static string NewFolder()
        {
            string folder = "t" + Guid.NewGuid().ToString("N");
            // Asserting here makes a test stop at its first step if the service cannot create
            // folders at all.
            Assert.True(new WcfClientLibStorage(null, Descriptor).Storage_MkDir(folder).Success);
            return folder;
        }

        static string Send(string method, string path, string descriptor = null, params string[] headers)
        {
            // Any status but 200 fails, so Send suits calls whose payload may report Success false
            // while the HTTP reply is still 200, as the jsonfile DELETE in C_DeleteFile shows.
            var reply = Raw(method, App + path, descriptor ?? Descriptor, null, headers);
            Assert.Equal(HttpStatusCode.OK, reply.status);
            return reply.body;
        }

        /// <summary>
        /// For the XML replies; the JSON endpoints go through Send and are checked with Contains on
        /// the raw text.
        /// </summary>
        static XElement Xml(string method, string path, params string[] headers) { return XElement.Parse(Send(method, path, null, headers)); }


        static string[] Keys(string folder, bool folderOnly = false)
        {
            // Success is asserted with its Reason as the message, so a failed listing shows why.
            DirResult dir = new WcfClientLibStorage(null, Descriptor).Storage_Dir(folder, null, 0, folderOnly);
            Assert.True(dir.Success, dir.Reason);
            // Sorting with the default comparer makes the assertions independent of the order the
            // service returns.
            return dir.Contents.Select(n => n.Key).OrderBy(k => k).ToArray();
        }

        // Sends the signed request a session hands out (its URL, method and Meta headers), with the body if any.
        static byte[] SendSigned(XElement session, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(Field(session, "Url"));
            // Elements are matched by local name so any namespace in the session XML is ignored;
            // with no Method element the request is a GET, as download sessions expect.
            request.Method = session.Elements().Where(e => e.Name.LocalName == "Method").Select(e => e.Value).SingleOrDefault() ?? "GET";
            foreach (var nv in session.Elements().Single(e => e.Name.LocalName == "Meta").Elements())
            {
                string name = Field(nv, "Name"), value = Field(nv, "Value");
                // Content-Type has to go through the ContentType property because HttpWebRequest
                // throws when it is set through Headers; headers with an empty value are left out.
                if (name == "Content-Type") request.ContentType = value;
                else if (value != "") request.Headers[name] = value;
            }
            // No request stream is opened without a body, since HttpWebRequest refuses one on a
            // GET.
            if (body != null)
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            // GetResponse throws a WebException on an error status, so a rejected signature fails
            // the test there.
            using (var response = request.GetResponse())
            using (var data = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(data);
                return data.ToArray();
            }
        }

        // The upload session, then the signed PUT it describes.
        static void Upload(string path, byte[] bytes)
        {
            XElement session = Xml("PUT", "session/" + path + "?u=");
            // The session must say continue, WEBDAV and PUT before the signed PUT is sent.
            Assert.Equal(new[] { "true", "continue", "WEBDAV", "PUT" }, new[] { Field(session, "Success"), Field(session, "Status"), Field(session, "NextStep"), Field(session, "Method") });
            SendSigned(session, bytes);
        }

        /// <summary>
        /// 70000 bytes, past 65536; each byte is i*7 truncated, so i = 37 gives 259, stored as 3,
        /// and the pattern repeats every 256 bytes.
        /// </summary>
        static readonly byte[] Bytes = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();

        [Fact]
        public void C_Hello()
        {
            Assert.Contains("IVelteZo(atmos2 stor) @ 127.0.0.1", Send("GET", "helloworld"));
            Assert.Contains("Hello World2", Send("GET", "helloworld2"));
            Assert.Contains("You entered: a/b, True", Send("GET", "echo/a/b?folder=true"));
        }

        [Fact]
        public void C_DirMkdirRmdir()
        {
            string folder = NewFolder();
            var storage = new WcfClientLibStorage(null, Descriptor);
            Assert.True(storage.Storage_MkDir(folder + "/b").Success);
            Assert.True(storage.Storage_MkDir(folder + "/a").Success);
            // Creating a folder that already exists fails rather than succeeding quietly.
            Assert.False(storage.Storage_MkDir(folder + "/a").Success);
            Upload(folder + "/f.txt", Bytes);

            // Folders and files list together; with folderOnly set the file f.txt drops out on the
            // next line.
            Assert.Equal(new[] { "a", "b", "f.txt" }, Keys(folder));
            Assert.Equal(new[] { "a", "b" }, Keys(folder, true));
            Assert.Contains("\"Key\":\"f.txt\"", Send("GET", "jsondir/" + folder + "?f=false"));
            // A folder that does not exist lists as empty with Success true, since Keys asserts
            // Success.
            Assert.Empty(Keys(folder + "/none"));

            Assert.Equal("true", Field(Xml("DELETE", "dir/" + folder + "/a"), "Success"));
            // The folder still holds b and f.txt, so removing it is refused with DIR_NOT_EMPTY.
            Assert.Equal("DIR_NOT_EMPTY", Field(Xml("DELETE", "dir/" + folder), "Reason"));
            Assert.Contains("\"Success\":true", Send("DELETE", "jsondir/" + folder + "/b"));
            // A folder that holds only files goes with them.
            Assert.Equal("true", Field(Xml("DELETE", "dir/" + folder), "Success"));
            // The folder is gone, so a second removal reports Success false.
            Assert.Equal("false", Field(Xml("DELETE", "dir/" + folder), "Success"));
        }

        [Fact]
        public void C_DeleteFile()
        {
            string folder = NewFolder();
            Upload(folder + "/gone.txt", Bytes);
            Assert.Equal("true", Field(Xml("DELETE", "file/" + folder + "/gone.txt"), "Success"));
            Assert.Empty(Keys(folder));
            // The second delete of the same file gives the not-found reason.
            Assert.Equal("The requested object was not found.", Field(Xml("DELETE", "file/" + folder + "/gone.txt"), "Reason"));
            Assert.Contains("\"Success\":false", Send("DELETE", "jsonfile/" + folder + "/gone.txt"));
        }

        [Fact]
        public void C_Rename()
        {
            string folder = NewFolder();
            Assert.True(new WcfClientLibStorage(null, Descriptor).Storage_MkDir(folder + "/old").Success);
            Upload(folder + "/old/a.txt", Bytes);
            Upload(folder + "/taken.txt", Bytes);
            Assert.Equal("true", Field(Xml("PUT", "rename/" + folder + "/old?name=new"), "Success"));
            // The x-glad-newname header wins over name=x and is percent-decoded, so a.txt ends up
            // as "b c.txt".
            Assert.Equal("true", Field(Xml("PUT", "rename/" + folder + "/new/a.txt?name=x", "x-glad-newname", "b%20c.txt"), "Success"));
            Assert.Equal(new[] { "new", "taken.txt" }, Keys(folder));
            Assert.Equal(new[] { "b c.txt" }, Keys(folder + "/new"));
            // Renaming taken.txt to "new" collides with the folder renamed above.
            Assert.Equal("The resource you are trying to create already exists.", Field(Xml("PUT", "rename/" + folder + "/taken.txt?name=new"), "Reason"));
            Assert.Contains("\"Success\":true", Send("PUT", "jsonrename/" + folder + "/taken.txt?name=t.txt"));
        }

        // The session is a signed request to the stand-in; sending it as is gives the file.
        [Fact]
        public void C_DownloadSession()
        {
            string folder = NewFolder();
            Upload(folder + "/d.bin", Bytes);
            XElement session = Xml("GET", "session/" + folder + "/d.bin");
            // StartsWith lets the URL carry anything after the object path.
            Assert.StartsWith(Setting("Atmos2AccessPoint") + "/rest/namespace/tests/" + folder + "/d.bin", Field(session, "Url"));
            Assert.Equal(Bytes, SendSigned(session, null));
            Assert.Contains("\"Url\":\"http:", Send("GET", "jsonsession/" + folder + "/d.bin"));
            // With the html4browser user agent the session is refused with DOWNLOAD_NOAUTH.
            Assert.Equal("DOWNLOAD_NOAUTH", Field(Xml("GET", "session/" + folder + "/d.bin", "x-glad-useragent", "html4browser"), "Reason"));
        }

        // A new name is created then written; an existing one is overwritten.
        [Fact]
        public void C_UploadSession()
        {
            string folder = NewFolder();
            Upload(folder + "/up.bin", Bytes.Take(10).ToArray());
            // Asking for an upload session on an existing name still leads to a WEBDAV step.
            Assert.Contains("\"NextStep\":\"WEBDAV\"", Send("PUT", "jsonsession/" + folder + "/up.bin?u="));
            Upload(folder + "/up.bin", Bytes);
            // One entry of 70000 bytes, not 10, shows the second upload replaced the first instead
            // of adding a copy.
            Assert.Equal(Bytes.Length, new WcfClientLibStorage(null, Descriptor).Storage_Dir(folder, null, 0, false).Contents.Single().Size);
        }

        [Fact]
        public void C_FileInfo()
        {
            string folder = NewFolder();
            Upload(folder + "/i.bin", Bytes);
            XElement info = Xml("GET", "fileinfo/" + folder + "/i.bin");
            // Size comes back as the decimal text "70000".
            Assert.Equal(new[] { "true", "true", Bytes.Length.ToString() }, new[] { Field(info, "Success"), Field(info, "FileExist"), Field(info, "Size") });
            Assert.Equal("false", Field(Xml("GET", "fileinfo/" + folder + "/none.bin"), "Success"));
        }

        // Sign-up on the shared account makes <guid>/Documents and <guid>/Pictures there and returns an
        // "*atmos2" descriptor that reaches them; with the user's own account it makes them in its folder.
        [Fact]
        public void C_SignupService()
        {
            string email;
            UserMgmtLib tenant = UserMgmtTests.NewTenant(out email);
            // Each call sends the tenant's token next to the system token under test.
            Func<string, SignupInfo, XElement> signup = (systemToken, info) => Signup(App, info, "x-glad-systok", systemToken, "x-glad-token", tenant.x_glad_token);

            // A forged system token is refused before any account is touched.
            Assert.Equal("SYSTEMTOKEN_INVALID", Field(signup("forged", new SignupInfo()), "Reason"));

            XElement shared = signup(AccessTicket.GetSystemToken("initstorage"), new SignupInfo());
            Assert.Equal("true", Field(shared, "Success"));
            var descriptor = new VelteZoDescriptor();
            descriptor.fromXml(Field(shared, "Context"));
            // The shared account's descriptor has no secret; these five fields are checked
            // together in one assertion.
            Assert.Equal(new object[] { "*atmos2", null, 9, App, Common.Atmos1ServiceGuid.ToString() },
                new object[] { descriptor.AccessKeyId, descriptor.SecretKey, descriptor.ServiceType, descriptor.Endpoint, descriptor.Guid });
            // The managed account works through every job.
            var managed = new WcfClientLibStorage(null, descriptor.toXml());
            Assert.Equal(new[] { "Documents", "Pictures" }, managed.Storage_Dir("", null, 0, true).Contents.Select(n => n.Key).OrderBy(k => k));
            // The managed descriptor is passed explicitly so the rename runs on the shared
            // account, not on the user's own.
            Assert.Equal("true", Field(XElement.Parse(Send("PUT", "rename/Pictures?name=Photos", descriptor.toXml())), "Success"));

            string folder = NewFolder();
            // Folder "tests/" + folder puts the new folders under this test's folder, where Keys,
            // rooted at "tests", can see them.
            XElement own = signup(AccessTicket.GetSystemToken("initstorage"), new SignupInfo
            {
                BringOwnAccount = true, AccessKeyId = Setting("Atmos2Subtenant"), SecretKey = Setting("Atmos2Secret"),
                Bucket = Setting("Atmos2UserID"), Folder = "tests/" + folder, AuthUrl = Setting("Atmos2AccessPoint")
            });
            Assert.Equal("true", Field(own, "Success"));
            // Documents and Pictures appear inside the folder, showing sign-up used the user's own
            // account and folder.
            Assert.Equal(new[] { "Documents", "Pictures" }, Keys(folder));
        }

        // max-keys limits a page; its Marker, sent back as key-marker, gives the next page.
        [Fact]
        public void DirPagesWithTheToken()
        {
            string folder = NewFolder();
            // Five one-byte files with a page size of 2 should give three pages.
            foreach (string name in new[] { "a", "b", "c", "d", "e" })
                Upload(folder + "/" + name, Bytes.Take(1).ToArray());
            var storage = new WcfClientLibStorage(null, Descriptor);
            string marker = null;
            var pages = new System.Collections.Generic.List<string>();
            do
            {
                DirResult page = storage.Storage_Dir(folder, marker, 2, false);
                Assert.True(page.Success, page.Reason);
                // A page is truncated exactly when it hands back a non-empty Marker; the last page
                // gives "" and IsTruncated false.
                Assert.Equal(page.Marker != "", page.IsTruncated);
                pages.Add(string.Join(",", page.Contents.Select(n => n.Key)));
                marker = page.Marker;
            } while (marker != "");
            // Traced: page 1 returns a,b with a marker, page 2 c,d with a marker, page 3 just e
            // with "", which ends the loop.
            Assert.Equal(new[] { "a,b", "c,d", "e" }, pages);
        }

        // '@', '#' and '^' stand as ':', '*' and '"' in Atmos; each job finds the name as given.
        [Fact]
        public void DecoratedNameThroughEveryJob()
        {
            // %40, %23 and %5E are the percent-encodings of '@', '#' and '^', so the folder is
            // named "f@#^".
            string folder = NewFolder() + "/f%40%23%5E";
            Assert.Equal("true", Field(Xml("PUT", "dir/" + folder), "Success"));
            // Listing the parent, the first path segment, shows the decoded name.
            Assert.Equal(new[] { "f@#^" }, Keys(folder.Split('/')[0]));
            Upload(folder + "/x%40y%23z%5E.bin", Bytes);
            Assert.Equal(new[] { "x@y#z^.bin" }, Keys(folder));
            Assert.Equal(Bytes.Length.ToString(), Field(Xml("GET", "fileinfo/" + folder + "/x%40y%23z%5E.bin"), "Size"));
            Assert.Equal(Bytes, SendSigned(Xml("GET", "session/" + folder + "/x%40y%23z%5E.bin"), null));
            Assert.Equal("true", Field(Xml("PUT", "rename/" + folder + "/x%40y%23z%5E.bin?name=r%40%23%5E.bin"), "Success"));
            Assert.Equal("true", Field(Xml("DELETE", "file/" + folder + "/r%40%23%5E.bin"), "Success"));
            Assert.Equal("true", Field(Xml("DELETE", "dir/" + folder), "Success"));
        }

        [Fact]
        public void WrongSecretRefused()
        {
            string wrong = Own(Convert.ToBase64String(Encoding.UTF8.GetBytes("not the secret")));
            DirResult dir = new WcfClientLibStorage(null, wrong).Storage_Dir("", null, 0, false);
            Assert.False(dir.Success);
            Assert.Contains("signature", dir.Reason);
            Assert.False(new WcfClientLibStorage(null, wrong).Storage_MkDir("refused").Success);
        }
    }
}
