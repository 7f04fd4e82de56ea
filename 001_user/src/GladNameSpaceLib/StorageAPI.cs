using System;
using System.Collections.Generic;
using user;

namespace GladNameSpaceLib
{
    public class StorageAPI
    {
        public StorageAPI(Dictionary<string, string> Headers) { }
        public DirResult Dir(Guid UserId, string Container, bool FolderOnly, string Marker, int MaxKeys, object Context) { return null; }
    }
}
