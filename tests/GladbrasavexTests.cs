/*
 * Exercises the storage service at App over HTTP, through the SDK client and through raw calls,
 * with one account descriptor built once from web.config settings that every call carries. Raw
 * calls go through Send, which wraps GladstorTests.Raw and fails the test on any status but 200,
 * and Xml parses the reply so Field can read the first element of a given local name. Upload needs
 * two calls in order: an upload session first, then a multipart form post to the URL that session
 * returns. Each test starts from NewFolder, so no test sees another's keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;
using static Enterprise.Tests.GladstorTests;

namespace Enterprise.Tests
{
    /// <summary>
    /// C003: the Brasavex storage service (003) over HTTP at :8080/gladbrasavex/g.svc/, through the
    /// 020 GartaZo SDK against the Brasavex stand-in that scripts/start.sh starts for the shared
    /// account root/gladbrasavex/web.config names. Each test works in a folder of its own.
    /// </summary>
    public class GladbrasavexTests
    {
        const string App = "http://localhost:8080/gladbrasavex/g.svc/";

        /// <summary>
        /// The path climbs three levels from the test output directory; as a static readonly field
        /// it loads once, and a missing or malformed file makes the type initializer throw, failing
        /// every test in the class.
        /// </summary>
        static readonly XDocument Config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../root/gladbrasavex/web.config"));

        static string Setting(string key)
        {
            // Single throws unless exactly one add element has the key, and a matching element
            // without a value attribute throws on .Value.
            return Config.Descendants("add").Single(a => (string)a.Attribute("key") == key).Attribute("value").Value;
        }

        // A descriptor of the user's own account: the stand-in's account, at its address.
        static readonly string Descriptor = new VelteZoDescriptor
        {
            UserName = Setting("BrasavexUserName"), SecretKey = Setting("BrasavexSecret"), StorageRegion = Setting("BrasavexAppKey"),
            Bucket = Setting("BrasavexAppName"), AccessPoint = Setting("BrasavexAccessPoint"), Endpoint = App
        }.toXml();

        static string NewFolder()
        {
            // "t" plus 32 hex digits from a fresh GUID gives a 33-character name that no other
            // test will pick.
            string folder = "t" + Guid.NewGuid().ToString("N");
            // Failing here stops the test before any step can run against a folder that does not
            // exist.
            Assert.True(new WcfClientLibStorage(null, Descriptor).Storage_MkDir(folder).Success);
            return folder;
        }

        /// <summary>
        /// A null descriptor falls back to the shared one, and because Raw only sends
        /// x-glad-storeconfig and a system token when that argument is non-null, every Send carries
        /// both. Headers are name/value pairs read two at a time, so an odd count makes Raw index
        /// past the end.
        /// </summary>
        static string Send(string method, string path, string descriptor = null, params string[] headers)
        {
            var reply = Raw(method, App + path, descriptor ?? Descriptor, null, headers);
            Assert.Equal(HttpStatusCode.OK, reply.status);
            return reply.body;
        }

        /// <summary>
        /// XElement.Parse takes XML only, so the json* operations go through Send and are checked
        /// as text.
        /// </summary>
        static XElement Xml(string method, string path, params string[] headers) { return XElement.Parse(Send(method, path, null, headers)); }


        static string[] Keys(string folder, bool folderOnly = false)
        {
            // Zero and a null marker are passed as paging arguments, and folderOnly drops file
            // keys from the listing.
            DirResult dir = new WcfClientLibStorage(null, Descriptor).Storage_Dir(folder, null, 0, folderOnly);
            Assert.True(dir.Success, dir.Reason);
            // Sorting the keys keeps the array comparisons in the tests independent of the order
            // the server lists in.
            return dir.Contents.Select(n => n.Key).OrderBy(k => k).ToArray();
        }

        // Posts a browser form to an upload URL: the fields, then the file under fileField.
        static string PostForm(string url, IEnumerable<NamedValue> fields, string fileField, string fileName, byte[] bytes)
        {
            // A GUID's 32 hex digits serve as the boundary, on the assumption that they do not
            // occur in the posted bytes.
            string boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
            foreach (var field in fields)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Name + "\"\r\n\r\n" + field.Value + "\r\n");
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(bytes, 0, bytes.Length);
            // The CRLF before the closing boundary ends the file content, so the last payload byte
            // is followed directly by it.
            write("\r\n--" + boundary + "--\r\n");
            using (var client = new WebClient())
            {
                client.Headers["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                // UploadData sends a POST and returns the raw reply, which is decoded as UTF-8 for
                // the callers' text checks.
                return Encoding.UTF8.GetString(client.UploadData(url, body.ToArray()));
            }
        }

        // The upload session, then the form post it describes.
        static void Upload(string path, byte[] bytes)
        {
            // An empty u leaves the default browser flow, and x-glad-size gives the byte count,
            // 70000 for Bytes.
            XElement session = Xml("PUT", "session/" + path + "?u=", "x-glad-size", bytes.Length.ToString());
            Assert.Equal("true", Field(session, "Success"));
            // No extra fields are posted; the file field name and file name both come from the
            // session reply.
            Assert.Contains("<ResponseCode>0</ResponseCode>", PostForm(Field(session, "Url"), new NamedValue[0], Field(session, "FormPostFileField"), Field(session, "FormPostFileName"), bytes));
        }

        /// <summary>
        /// Each byte is i*7 truncated to 8 bits, so i = 37 gives 259, stored as 3; the data repeats
        /// every 256 bytes and is not all one value.
        /// </summary>
        static readonly byte[] Bytes = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();

        [Fact]
        public void C_Hello()
        {
            Assert.Contains("IVelteZo(brasavex stor) @ 127.0.0.1", Send("GET", "helloworld"));
            Assert.Contains("brasavex", Send("GET", "helloworld2"));
            Assert.Contains("You entered: a/b, True", Send("GET", "echo/a/b?folder=true"));
        }

        [Fact]
        public void C_DirMkdirRmdir()
        {
            string folder = NewFolder();
            var storage = new WcfClientLibStorage(null, Descriptor);
            Assert.True(storage.Storage_MkDir(folder + "/b").Success);
            Assert.True(storage.Storage_MkDir(folder + "/a").Success);
            // A second MkDir on an existing path must report failure.
            Assert.False(storage.Storage_MkDir(folder + "/a").Success);
            Upload(folder + "/f.txt", Bytes);

            Assert.Equal(new[] { "a", "b", "f.txt" }, Keys(folder));
            // With folderOnly the uploaded f.txt drops out and only the two subfolders remain.
            Assert.Equal(new[] { "a", "b" }, Keys(folder, true));
            Assert.Contains("\"Key\":\"f.txt\"", Send("GET", "jsondir/" + folder + "?f=false"));

            Assert.Equal("true", Field(Xml("DELETE", "dir/" + folder + "/a"), "Success"));
            Assert.Equal(new[] { "b", "f.txt" }, Keys(folder));
            // An empty path after dir/ reports DirPathNotExist, not success.
            Assert.Equal("DirPathNotExist", Field(Xml("DELETE", "dir/"), "Reason"));
            // The folder still holds b and f.txt, so this shows deletion is not limited to empty
            // folders; the repeat then fails because it is gone.
            Assert.Equal("true", Field(Xml("DELETE", "dir/" + folder), "Success"));
            Assert.Equal("false", Field(Xml("DELETE", "dir/" + folder), "Success"));
        }

        [Fact]
        public void C_DeleteFile()
        {
            string folder = NewFolder();
            Upload(folder + "/gone.txt", Bytes);
            Assert.Equal("true", Field(Xml("DELETE", "file/" + folder + "/gone.txt"), "Success"));
            Assert.Empty(Keys(folder));
            // A second delete of the same file reports not found.
            Assert.Equal("Specified file not found.", Field(Xml("DELETE", "file/" + folder + "/gone.txt"), "Reason"));
        }

        // A path that lists as a folder is renamed as one; a file's listing fails with "invalid path".
        [Fact]
        public void C_Rename()
        {
            string folder = NewFolder();
            Assert.True(new WcfClientLibStorage(null, Descriptor).Storage_MkDir(folder + "/old").Success);
            Upload(folder + "/old/a.txt", Bytes);
            Assert.Equal("true", Field(Xml("PUT", "rename/" + folder + "/old?name=new"), "Success"));
            // The x-glad-newname header wins over the name query, and its percent-encoding is
            // decoded, so the key becomes "b c.txt".
            Assert.Equal("true", Field(Xml("PUT", "rename/" + folder + "/new/a.txt?name=x", "x-glad-newname", "b%20c.txt"), "Success"));
            Assert.Equal(new[] { "b c.txt" }, Keys(folder + "/new"));
            // a.txt was renamed at the previous step, so this path no longer exists.
            Assert.Equal("Specified Folder not found.", Field(Xml("PUT", "rename/" + folder + "/new/a.txt?name=d.txt"), "Reason"));
        }

        [Fact]
        public void C_MoveCopyAndPluginInfo()
        {
            Assert.Equal("true", Field(Xml("GET", "storageplugininfo"), "FileMove"));
            string folder = NewFolder();
            var storage = new WcfClientLibStorage(null, Descriptor);
            Assert.True(storage.Storage_MkDir(folder + "/src").Success);
            Assert.True(storage.Storage_MkDir(folder + "/dst").Success);
            Upload(folder + "/src/a.txt", Bytes);

            // With copyonly the source stays, which is why the next move of the same file still
            // succeeds.
            Assert.Equal("true", Field(Xml("PUT", "movefile/" + folder + "/src/a.txt", "x-glad-newname", folder + "/dst/copy.txt", "x-glad-copyonly", "true"), "Success"));
            Assert.Equal("true", Field(Xml("PUT", "movefile/" + folder + "/src/a.txt", "x-glad-newname", folder + "/dst/a.txt"), "Success"));
            // A move within its folder under another name is a rename.
            Assert.Equal("true", Field(Xml("PUT", "movefile/" + folder + "/dst/a.txt", "x-glad-newname", folder + "/dst/b.txt"), "Success"));
            Assert.Empty(Keys(folder + "/src"));
            Assert.Equal(new[] { "b.txt", "copy.txt" }, Keys(folder + "/dst"));

            // The copy of dst's files into the empty src leaves both folders holding the same two
            // keys.
            Assert.Equal("true", Field(Xml("PUT", "movefolderfiles/" + folder + "/dst", "x-glad-newname", folder + "/src", "x-glad-copyonly", "true"), "Success"));
            Assert.Equal(new[] { "b.txt", "copy.txt" }, Keys(folder + "/src"));
            Assert.Equal(new[] { "b.txt", "copy.txt" }, Keys(folder + "/dst"));
            // Without x-glad-newname the move has no target.
            Assert.Equal("Parameter missing", Field(Xml("PUT", "movefile/" + folder + "/dst/b.txt"), "Reason"));
        }

        // The session names the stand-in's upload.ashx and the form 003's clients post (or, for an
        // HTML4 browser, the form fields); the listing then shows the file.
        [Fact]
        public void C_UploadSession()
        {
            string folder = NewFolder();
            XElement session = Xml("PUT", "session/" + folder + "/up.bin?u=", "x-glad-size", Bytes.Length.ToString());
            // All four session fields are compared in one assertion, so a failure shows all of
            // them at once.
            Assert.Equal(new[] { "continue", "POST", "UploadNextStep", "up.bin" },
                new[] { Field(session, "Status"), Field(session, "Method"), Field(session, "NextStep"), Field(session, "FormPostFileName") });
            Assert.StartsWith(Setting("BrasavexAccessPoint") + "/upload.ashx?", Field(session, "Url"));
            Assert.Contains("<ResponseCode>0</ResponseCode>", PostForm(Field(session, "Url"), new NamedValue[0], Field(session, "FormPostFileField"), "up.bin", Bytes));

            // No x-glad-size is sent here; the reply lists form fields as NamedValue elements of
            // Name and Value.
            XElement form = Xml("PUT", "session/" + folder + "/form.bin?u=html4browser");
            Assert.Equal("formupload", Field(form, "NextStep"));
            var fields = form.Descendants().Where(e => e.Name.LocalName == "NamedValue")
                .Select(e => new NamedValue { Name = Field(e, "Name"), Value = Field(e, "Value") }).ToList();
            string action = fields.Single(f => f.Name == "action").Value;
            string fileField = fields.Single(f => f.Name == "filefield").Value;
            // action and filefield tell where and under which name to post, so they are kept out
            // of the posted fields; this post's reply goes unchecked and the listing below checks
            // the result.
            PostForm(action, fields.Where(f => f.Name != "action" && f.Name != "filefield"), fileField, "form.bin", Bytes);

            Assert.Equal(new[] { "form.bin", "up.bin" }, Keys(folder));
            // Contents is not sorted here, but both uploads used Bytes, so either first entry has
            // the same size.
            Assert.Equal(Bytes.Length, new WcfClientLibStorage(null, Descriptor).Storage_Dir(folder, null, 0, false).Contents[0].Size);
        }

        [Fact]
        public void C_FileInfo()
        {
            string folder = NewFolder();
            Upload(folder + "/i.bin", Bytes);
            XElement info = Xml("GET", "fileinfo/" + folder + "/i.bin");
            // The expected ETag is the MD5 of the uploaded bytes as lowercase hex without dashes.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Bytes)).Replace("-", "").ToLowerInvariant();
            Assert.Equal(new[] { "true", Bytes.Length.ToString(), md5 }, new[] { Field(info, "FileExist"), Field(info, "Size"), Field(info, "ETag") });
            Assert.Equal("false", Field(Xml("GET", "fileinfo/" + folder + "/none.bin"), "Success"));
        }

        [Fact]
        public void C_DownloadSession()
        {
            string folder = NewFolder();
            Upload(folder + "/d.bin", Bytes);
            string url = Field(Xml("GET", "session/" + folder + "/d.bin"), "Url");
            using (var client = new WebClient())
                Assert.Equal(Bytes, client.DownloadData(url));
            Assert.Contains("\"Url\":\"http:", Send("GET", "jsonsession/" + folder + "/d.bin"));
            // An html4browser user agent is refused for downloads, though it gets a form for
            // uploads.
            Assert.Equal("HTML4BrowserUnsupported", Field(Xml("GET", "session/" + folder + "/d.bin", "x-glad-useragent", "html4browser"), "Reason"));
            Assert.Equal("false", Field(Xml("GET", "session/" + folder + "/none.bin"), "Success"));
        }

        // Sign-up on the shared account makes <guid>/Documents and <guid>/Pictures there and returns a
        // "*brasavex" descriptor that reaches them; with the user's own account it makes them in its folder.
        [Fact]
        public void C_SignupService()
        {
            string email;
            UserMgmtLib tenant = UserMgmtTests.NewTenant(out email);
            // Signup calls Raw with no descriptor, so neither x-glad-storeconfig nor the default
            // system token is sent; the system token comes only from this lambda's argument.
            Func<string, SignupInfo, XElement> signup = (systemToken, info) => Signup(App, info, "x-glad-systok", systemToken, "x-glad-token", tenant.x_glad_token);

            Assert.Equal("false", Field(signup("forged", new SignupInfo()), "Success"));

            XElement shared = signup(AccessTicket.GetSystemToken("initstorage"), new SignupInfo());
            Assert.Equal("true", Field(shared, "Success"));
            var descriptor = new VelteZoDescriptor();
            // The Context field carries the new descriptor as XML text.
            descriptor.fromXml(Field(shared, "Context"));
            Assert.Equal(new object[] { "*brasavex", 9, App, Common.NivanixPlugin.ToString() },
                new object[] { descriptor.StorageRegion, descriptor.ServiceType, descriptor.Endpoint, descriptor.Guid });
            // The returned descriptor alone reaches the two folders, listed folders-only at its
            // root.
            Assert.Equal(new[] { "Documents", "Pictures" }, new WcfClientLibStorage(null, descriptor.toXml()).Storage_Dir("", null, 0, true).Contents.Select(n => n.Key).OrderBy(k => k));

            string folder = NewFolder();
            XElement own = signup(AccessTicket.GetSystemToken("initstorage"), new SignupInfo
            {
                BringOwnAccount = true, AccessKeyId = Setting("BrasavexUserName"), SecretKey = Setting("BrasavexSecret"),
                Bucket = Setting("BrasavexAppKey") + ":::" + Setting("BrasavexAppName"), Folder = folder, AuthUrl = Setting("BrasavexAccessPoint")
            });
            Assert.Equal("true", Field(own, "Success"));
            // Listing with the shared Descriptor shows the sign-up made its folders inside this
            // test's folder on the same account.
            Assert.Equal(new[] { "Documents", "Pictures" }, Keys(folder));
        }
    }
}
