// Stands in for EsuApiLib, the EMC Atmos .NET client as the project forked it (with requests signed
// but left unsent, "...NoAction"), which no registry serves. Written from its callers (006 and the
// portal's Atmos2Update page): the called members only, over Atmos's REST protocol (EsuRestApi.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EsuApiLib
{
    /// <summary>The Atmos calls the project makes; EsuRestApi is the one implementation.</summary>
    public interface EsuApi
    {
        List<DirectoryEntry> ListDirectory(ObjectPath path, ListOptions options);
        ObjectId CreateObjectOnPath(ObjectPath path, Acl acl, MetadataList metadata, byte[] data, string mimeType);
        void DeleteObject(Identifier id);
        ObjectInfo GetObjectInfo(Identifier id);
        void Rename(ObjectPath source, ObjectPath destination, bool force);
        MetadataList GetSystemMetadata(Identifier id, MetadataTags tags);
        HttpWebRequest ReadObjectNoAction(Identifier id);
        HttpWebRequest CreateObjectOnPathNoAction(ObjectPath path, string mimeType);
        HttpWebRequest UpdateObjectNoAction(Identifier id, Acl acl, MetadataList metadata, MetadataList listableMetadata, Extent extent, string mimeType);
        MetadataTags GetListableTags(MetadataTag tag);
        ServiceInformation GetServiceInformation();
    }

    /// <summary>What /rest/service tells of the Atmos service.</summary>
    public class ServiceInformation
    {
        public string AtmosVersion { get; set; }
    }

    /// <summary>An object named by its namespace path or by its object id.</summary>
    public interface Identifier
    {
        /// <summary>The resource under /rest/, escaped: "namespace/a/b.txt" or "objects/ID".</summary>
        string Resource { get; }
    }

    /// <summary>A namespace path; a directory's ends in "/".</summary>
    public class ObjectPath : Identifier
    {
        readonly string path;

        public ObjectPath(string path) { this.path = path.StartsWith("/") ? path : "/" + path; }

        public bool IsDirectory() { return path.EndsWith("/"); }

        /// <summary>The last segment, without a directory's trailing "/" ("" for the root).</summary>
        public string GetFileName()
        {
            string p = path.TrimEnd('/');
            return p.Substring(p.LastIndexOf('/') + 1);
        }

        public string Resource
        {
            get { return "namespace" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString)); }
        }

        public override string ToString() { return path; }
    }

    public class ObjectId : Identifier
    {
        readonly string id;
        public ObjectId(string id) { this.id = id; }
        public string Resource { get { return "objects/" + id; } }
        public override string ToString() { return id; }
    }

    public class ListOptions
    {
        public bool IncludeMetadata { get; set; }
        /// <summary>At most this many entries a call (0: the server's choice).</summary>
        public int Limit { get; set; }
        /// <summary>Where the listing goes on; set from the reply, null when it is complete.</summary>
        public string Token { get; set; }
    }

    public class DirectoryEntry
    {
        public ObjectPath Path { get; set; }
        public ObjectId Id { get; set; }
        /// <summary>"directory" or "regular".</summary>
        public string Type { get; set; }
        public MetadataList SystemMetadata { get; set; }
    }

    public class Metadata
    {
        public Metadata(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class MetadataList : List<Metadata> { }

    public class MetadataTag
    {
        public MetadataTag(string name, bool listable) { Name = name; Listable = listable; }
        public string Name { get; set; }
        public bool Listable { get; set; }
    }

    public class MetadataTags : List<MetadataTag> { }

    /// <summary>Grants: principal name to permission (READ, WRITE, FULL_CONTROL or NONE).</summary>
    public class Acl : Dictionary<string, string> { }

    /// <summary>A byte range of an object.</summary>
    public class Extent
    {
        public Extent(long offset, long size) { Offset = offset; Size = size; }
        public long Offset { get; set; }
        public long Size { get; set; }
    }

    public class ObjectInfo
    {
        public ObjectId ObjectId { get; set; }
    }

    /// <summary>An Atmos error: its code (1003 not found, 1016 exists, 1032 bad signature, …) and message.</summary>
    public class EsuException : Exception
    {
        public EsuException(string message, int code) : base(message) { Code = code; }
        public int Code { get; private set; }
    }
}
