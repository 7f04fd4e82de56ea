/*
 * Checks that an EmptyMediaSource's data stream yields a single zero byte, that its ContentLength
 * agrees with what was read, and that the content type given to it comes back.
 */
using System.IO;
using Google.GData.Client;
using Xunit;

namespace Enterprise.Tests
{
    public class GDataTests
    {
        // The README's 017 example.
        [Fact]
        public void EmptyMediaSourceHoldsOneZeroByte()
        {
            MediaSource media = new EmptyMediaSource("empty.txt", "text/plain");
            using (var data = new MemoryStream())
            {
                media.Data.CopyTo(data);
                Assert.Equal(new byte[] { 0 }, data.ToArray());
                Assert.Equal(media.ContentLength, data.Length);
            }
            Assert.Equal("text/plain", media.ContentType);
        }
    }
}
