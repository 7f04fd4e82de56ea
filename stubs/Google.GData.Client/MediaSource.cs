// Stand-in for Google.GData.Client.MediaSource from the outside GData .NET client library, which no
// served package holds. Only the members that 017's EmptyMediaSource uses.
using System.IO;

namespace Google.GData.Client
{
    /// <summary>A named piece of media with a content type, whose bytes a subclass supplies.</summary>
    public abstract class MediaSource
    {
        protected MediaSource(string name, string contenttype)
        {
            Name = name;
            ContentType = contenttype;
        }

        public string Name { get; set; }

        public string ContentType { get; set; }

        public abstract Stream Data { get; }

        public abstract Stream GetDataStream();

        public abstract long ContentLength { get; }
    }
}
