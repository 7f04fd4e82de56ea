using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;
using static Enterprise.Tests.GladstorTests;

namespace Enterprise.Tests
{
    /// <summary>
    /// The Swift storage services over HTTP against the Swift stand-in: OpenStack (007) at
    /// :8080/gladopens/g.svc/ with v1 auth and HP Cloud (011) at :8080/gladhp/g.svc/ with Keystone v2 auth,
    /// each test in its own folder of the shared containers, named by the descriptor in x-glad-storeconfig.
    /// </summary>
    public class SwiftStorageTests
    {
        const string Host = "http://localhost:8080/", V1 = "http://127.0.0.1:8093/auth/v1.0", Keystone = "http://127.0.0.1:8093/v2.0/";

        readonly string folder = "t" + Guid.NewGuid().ToString("N");

        /// <summary>A descriptor of the app's shared account (or another key, user or access point) in the test's folder.</summary>
        string Store(string app, string key = null, string user = null, string accessPoint = null, string bucket = null)
        {
            var d = app == "gladopens"
                ? new VelteZoDescriptor { AccessKeyId = user ?? "opens", SecretKey = key ?? "opens-key", Bucket = "gladopens", AccessPoint = accessPoint ?? V1 }
                : new VelteZoDescriptor { AccessKeyId = user ?? "gladhp", UserName = user ?? "hp", SecretKey = key ?? "hp-secret", Bucket = "gladhp", AccessPoint = Keystone, StorageRegion = "region-a" };
            d.Bucket = bucket ?? d.Bucket;
            d.Folder = folder;
            d.Endpoint = Host + app + "/g.svc/";
            return d.toXml();
        }

        /// <summary>A call with the descriptor; a JSON reply is read as XML of the same names.</summary>
        XElement Call(string app, string method, string op, params string[] headers) => Parse(Raw(method, Host + app + "/g.svc/" + op, Store(app), null, headers).body);

        static string[] Keys(XElement dir) => dir.Descendants().Where(e => e.Name.LocalName == "Key").Select(e => e.Value).ToArray();

        /// <summary>Sends the request a session hands back: its URL, method and the X-Auth-Token it names.</summary>
        static string Send(XElement session, string method, string body = null, string manifest = null, string suffix = "")
        {
            var req = new HttpRequestMessage(new HttpMethod(method), Field(session, "Url") + suffix);
            req.Headers.Add("X-Auth-Token", session.Descendants().First(e => e.Value == "X-Auth-Token").ElementsAfterSelf().First().Value);
            if (manifest != null) req.Headers.Add("X-Object-Manifest", manifest);
            if (body != null) req.Content = new StringContent(body);
            using (var http = new HttpClient())
            {
                HttpResponseMessage resp = http.SendAsync(req).Result;
                Assert.True(resp.IsSuccessStatusCode, resp.ReasonPhrase);
                return resp.Content.ReadAsStringAsync().Result;
            }
        }

        void Upload(string app, string path, string text)
        {
            XElement session = Call(app, "PUT", "session/" + path);
            Assert.Equal("buildrequest", Field(session, "NextStep"));
            Send(session, "PUT", text);
        }

        [Theory, InlineData("gladopens", "openstack"), InlineData("gladhp", "hpcloud")]
        public void Swift_Hello(string app, string name)
        {
            Assert.Contains("IVelteZo(" + name + " stor) @ 127.0.0.1", Raw("GET", Host + app + "/g.svc/helloworld", null).body);
            Assert.Contains("Hello World2", Raw("GET", Host + app + "/g.svc/helloworld2", null).body);
        }

        [Theory, InlineData("gladopens", "DirAlreadyExist", "DirHaveSubDirs", "DirNotExist"), InlineData("gladhp", "OBJECT_ALREADY_EXIST", "RMDIR_NOT_EMPTY", "CONNECT_TO_BUCKET_FAILED")]
        public void Swift_DirMkdirRmdirWithPaging(string app, string exists, string hasSubDirs, string noContainer)
        {
            Assert.Equal("true", Field(Call(app, "PUT", "dir/A"), "Success"));
            Assert.Equal("true", Field(Call(app, "PUT", "jsondir/A/Sub"), "Success"));
            Assert.Equal(exists, Field(Call(app, "PUT", "dir/A"), "Reason"));
            foreach (string name in new[] { "1.txt", "2.txt", "3.txt" }) Upload(app, "A/" + name, name);

            // Pages of three names (the folder's own marker is the first); a page's last object name is the next one's marker.
            Assert.Equal(new[] { "1.txt", "2.txt" }, Keys(Call(app, "GET", "dir/A", "max-keys", "3")));
            XElement rest = Call(app, "GET", "dir/A", "max-keys", "3", "key-marker", folder + "/A/2.txt");
            Assert.Equal(new[] { "3.txt", "Sub" }, Keys(rest));
            Assert.Equal("5", rest.Descendants().First(e => e.Name.LocalName == "Size").Value);
            Assert.Contains("Sub", Keys(Call(app, "GET", "jsondir/A")));

            // A folder with sub-folders stays; an empty one and one of files go.
            Assert.Equal(hasSubDirs, Field(Call(app, "DELETE", "dir/A"), "Reason"));
            Assert.Equal("true", Field(Call(app, "DELETE", "jsondir/A/Sub"), "Success"));
            Assert.Equal("true", Field(Call(app, "DELETE", "dir/A"), "Success"));
            Assert.Empty(Keys(Call(app, "GET", "dir/")));

            // A missing container fails the listing.
            XElement missing = Parse(Raw("GET", Host + app + "/g.svc/dir/", Store(app, bucket: "nosuch")).body);
            Assert.Equal("false", Field(missing, "Success"));
            Assert.Equal(noContainer, Field(missing, "Reason"));
        }

        [Theory, InlineData("gladopens"), InlineData("gladhp")]
        public void Swift_SessionsAndFileInfo(string app)
        {
            // Upload (each entry point) and download sessions hand out the object's request, sent here.
            Upload(app, "d.txt", "some bytes");
            Assert.Equal("some bytes", Send(Call(app, "GET", "session/d.txt"), "GET"));
            Assert.Equal("some bytes", Send(Call(app, "GET", "jsonsession/d.txt"), "GET"));
            foreach (string op in new[] { "jsonsession/e.txt", "file/e.txt" })
                Assert.EndsWith("/" + folder + "/e.txt", Field(Call(app, "PUT", op), "Url"));
            Assert.Equal("true", Field(Call(app, "GET", "fileinfo/d.txt"), "FileExist"));
        }

        [Fact]
        public void Swift_HpLargeObject()
        {
            // Swift multipart: the segments under <name>/largefile/, then the manifest; reading joins them and deleting drops them.
            XElement session = Call("gladhp", "PUT", "session/big.bin", "x-glad-uploadcap", "swiftmultipart");
            Assert.Equal("swiftmultipart", Field(session, "NextStep"));
            foreach (string part in new[] { "1", "2" })
                Send(session, "PUT", "part" + part, null, "/largefile/" + part);
            Send(session, "PUT", "", "gladhp/" + folder + "/big.bin/largefile/");
            Assert.Equal("part1part2", Send(Call("gladhp", "GET", "session/big.bin"), "GET"));
            Assert.Equal("true", Field(Call("gladhp", "DELETE", "file/big.bin"), "Success"));
            Assert.Empty(Keys(Call("gladhp", "GET", "dir/")));
        }

        [Theory, InlineData("gladopens", "RenameNameAlreadyExist", "DirHaveSubDirs"), InlineData("gladhp", "OBJECT_ALREADY_EXIST", "RENAME_FOLDER_FAILED_NOT_EMPTY")]
        public void Swift_DeleteRename(string app, string exists, string notEmpty)
        {
            Assert.Equal("true", Field(Call(app, "PUT", "dir/F"), "Success"));
            Upload(app, "F/a.txt", "a");
            Upload(app, "F/b.txt", "b");

            // A file is renamed, not onto a name that exists; a folder only while empty.
            Assert.Equal(exists, Field(Call(app, "PUT", "rename/F/a.txt?name=b.txt"), "Reason"));
            Assert.Equal("true", Field(Call(app, "PUT", "rename/F/a.txt?name=c.txt"), "Success"));
            Assert.Equal(notEmpty, Field(Call(app, "PUT", "jsonrename/F", "x-glad-newname", "G"), "Reason"));
            Assert.Equal("true", Field(Call(app, "PUT", "dir/E"), "Success"));
            Assert.Equal("true", Field(Call(app, "PUT", "rename/E?name=E2"), "Success"));
            Assert.Equal(new[] { "E2", "F" }, Keys(Call(app, "GET", "dir/")));
            Assert.Equal(new[] { "b.txt", "c.txt" }, Keys(Call(app, "GET", "dir/F")));

            Assert.Equal("true", Field(Call(app, "DELETE", "file/F/c.txt"), "Success"));
            Assert.Equal("true", Field(Call(app, "DELETE", "jsonfile/F/b.txt"), "Success"));
            Assert.Empty(Keys(Call(app, "GET", "dir/F")));
        }

        [Fact]
        public void Swift_HpMoveCopyAndPluginInfo()
        {
            Upload("gladhp", "F/a.txt", "a");
            Upload("gladhp", "F/b.txt", "b");
            Assert.Equal("true", Field(Call("gladhp", "PUT", "movefile/F/a.txt", "x-glad-newname", "H/a.txt", "x-glad-copyonly", "true"), "Success"));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Keys(Call("gladhp", "GET", "dir/F")));
            Assert.Equal("true", Field(Call("gladhp", "PUT", "movefolderfiles/F", "x-glad-newname", "G"), "Success"));
            Assert.Empty(Keys(Call("gladhp", "GET", "dir/F")));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Keys(Call("gladhp", "GET", "dir/G")));
            Assert.Equal("a", Send(Call("gladhp", "GET", "session/H/a.txt"), "GET"));
            Assert.Equal("true", Field(Call("gladhp", "GET", "storageplugininfo"), "FileMove"));
        }

        [Theory, InlineData("gladopens", "*"), InlineData("gladhp", "*hpcloud")]
        public void Swift_Signup(string app, string shared)
        {
            string email;
            UserMgmtLib user = UserMgmtTests.NewTenant(out email);
            string g = Host + app + "/g.svc/";

            // Without the system token nothing is made.
            Assert.Equal("false", Field(Signup(g, new SignupInfo(), "x-glad-token", user.x_glad_token), "Success"));

            XElement result = Signup(g, new SignupInfo(), "x-glad-token", user.x_glad_token, "x-glad-systok", AccessTicket.GetSystemToken("initstorage"));
            Assert.Equal("true", Field(result, "Success"));
            var descriptor = new VelteZoDescriptor();
            descriptor.fromXml(Field(result, "Context"));
            Assert.Equal(g, descriptor.Endpoint);
            Assert.Equal(shared, descriptor.AccessKeyId);
            Assert.Equal(Common.ServiceType_Main, descriptor.ServiceType);
            Assert.Equal(new[] { "Documents", "Pictures" }, Keys(Parse(Raw("GET", g + "dir/", descriptor.toXml()).body)));
        }

        [Fact]
        public void Swift_AuthKindsAndWrongKey()
        {
            // v1 auth at a named cloud (the address its setting gives) and Keystone v2 tokens both reach the store.
            Assert.Equal("true", Field(Parse(Raw("PUT", Host + "gladopens/g.svc/dir/N", Store("gladopens", accessPoint: "RACK_US")).body), "Success"));
            Assert.Equal(new[] { "N" }, Keys(Call("gladopens", "GET", "dir/")));
            Assert.Equal("true", Field(Call("gladhp", "PUT", "dir/K"), "Success"));

            // A wrong key is refused by either kind.
            Assert.Contains("401", Field(Parse(Raw("PUT", Host + "gladopens/g.svc/dir/W", Store("gladopens", "wrong", accessPoint: "Internal")).body), "Reason"));
            Assert.Contains("401", Field(Parse(Raw("PUT", Host + "gladhp/g.svc/dir/W", Store("gladhp", "wrong", "opens")).body), "Reason"));
        }
    }
}
