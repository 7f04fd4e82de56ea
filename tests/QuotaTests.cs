using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using user;
using VelteZo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The quota service at :8081/quota/quota.svc/, through 009's QuotaLib as 013 calls it, and
    /// gladstor's duplicate uploads that rest on it.
    /// </summary>
    public class QuotaTests
    {
        static string NewEtag() => "\"" + Guid.NewGuid().ToString("N") + "\"";

        [Fact]
        public void F1_Start()
        {
            using (var web = new WebClient())
                Assert.Contains("started", web.DownloadString("http://localhost:8081/quota/quota.svc/start"));
        }

        // F2, F3: a lookup that finds nothing records its destination key, which later lookups answer;
        // delete drops the record, and the next lookup records its own key.
        [Fact]
        public void F2F3_FullPathRecordsAndDeleteDrops()
        {
            var lib = new QuotaLib();
            string etag = NewEtag();
            Assert.Equal(FAILED_REASON.NOT_FOUND.ToString(), lib.GetFullPathByEtagSize(etag, 7, "f/a b.txt").Reason);
            Result found = lib.GetFullPathByEtagSize(etag, 7, "f/other.txt");
            Assert.True(found.Success);
            Assert.Equal("f/a b.txt", found.Context);
            Assert.False(lib.GetFullPathByEtagSize(etag, 8, "f/c.txt").Success);

            Assert.True(lib.DeleteByEtagSize(etag, 7).Success);
            Assert.False(lib.DeleteByEtagSize(etag, 7).Success);
            Assert.False(lib.GetFullPathByEtagSize(etag, 7, "f/d.txt").Success);
            Assert.Equal("f/d.txt", lib.GetFullPathByEtagSize(etag, 7, null).Context);
        }

        // C013 with the quota service: the default account's second upload of the same ETag and size is
        // a server-side copy; once the stored copy is gone, its record is dropped and uploads go as usual.
        [Fact]
        public void C013_SecondUploadOfSameFileIsCopied()
        {
            string store = new VelteZoDescriptor { AccessKeyId = "*", Folder = "t" + Guid.NewGuid().ToString("N") }.toXml();
            string text = Guid.NewGuid().ToString();
            string etag;
            using (var md5 = MD5.Create())
                etag = "\"" + string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2"))) + "\"";
            Func<string, string, XElement> call = (method, op) => XElement.Parse(GladstorTests.Raw(method, GladstorTests.G + op, store, null,
                "x-glad-etag", etag, "x-glad-size", text.Length.ToString()).body);

            XElement first = call("PUT", "session/a.txt");
            Assert.Equal("alternateurl", GladstorTests.Field(first, "NextStep"));
            using (var http = new HttpClient())
            {
                Assert.True(http.PutAsync(GladstorTests.Para(first, "url"), new StringContent(text)).Result.IsSuccessStatusCode);
                Assert.Equal("nothing", GladstorTests.Field(call("PUT", "session/b.txt"), "NextStep"));
                Assert.Equal(text, http.GetStringAsync(GladstorTests.Field(call("GET", "session/b.txt"), "Url")).Result);
            }

            Assert.Equal("true", GladstorTests.Field(call("DELETE", "file/a.txt"), "Success"));
            Assert.Equal("alternateurl", GladstorTests.Field(call("PUT", "session/c.txt"), "NextStep"));
            Assert.False(new QuotaLib().GetFullPathByEtagSize(etag, text.Length, "x").Success);
        }
    }
}
