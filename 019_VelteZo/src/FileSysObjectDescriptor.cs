/*
 * Describes one file-system object twice: as requested (Gsd, type, user, relative path, name, key,
 * version, content type) and as resolved (the Resolved* fields), plus its size and
 * read/write/share flags. The copy constructor builds a new descriptor from an existing one. Lock
 * and Unlock hold the instance's own monitor and must be called in pairs on the same thread.
 */
namespace VelteZo
{
    using System;

    public class FileSysObjectDescriptor
    {
        /// <summary>
        /// This is the main information : gsd, userid, fsot, name, key, ver, contenttype
        /// </summary>
        /// 
        public long Size;
        public user.VelteZoDescriptor ResolvedGsdHome = null;
        public user.VelteZoDescriptor ResolvedGsd = null;
        public Guid ResolvedUserId = Guid.Empty;
        public Guid ResolvedDomainId = Guid.Empty;
        public string ResolvedPath = null;
        public FileSysObjectType ResolvedFSOTType = FileSysObjectType.FSOT_UNKNOWN;
        /// <summary>
        /// The permission flags start as true, so a new descriptor allows read, write and share
        /// until code clears them.
        /// </summary>
        public bool CanRead = true;
        public bool CanWrite = true;
        public bool CanShare = true;

        public user.VelteZoDescriptor Gsd = null;
        public FileSysObjectType FSOTType = FileSysObjectType.FSOT_UNKNOWN;
        public Guid UserId = Guid.Empty;
        public string RelativePath = "";
        public string Name = null;
        public string Key = null;
        public int Ver = 0;
        public string ContentType = null;

        public bool Versioned = false;

        public FileSysObjectDescriptor()
        {
        }

        /// <summary>
        /// Shallow copy: the VelteZoDescriptor references are shared with old, not cloned, and a
        /// null old throws NullReferenceException.
        /// </summary>
        public FileSysObjectDescriptor(FileSysObjectDescriptor old)
        {
            ResolvedGsdHome = old.ResolvedGsdHome;
            ResolvedGsd = old.ResolvedGsd;
            ResolvedUserId = old.ResolvedUserId;
            ResolvedPath = old.ResolvedPath;
            ResolvedFSOTType = old.ResolvedFSOTType;
            ResolvedDomainId = old.ResolvedDomainId;
            CanRead = old.CanRead;
            CanWrite = old.CanWrite;
            CanShare = old.CanShare;
            Gsd = old.Gsd;
            FSOTType = old.FSOTType;
            UserId = old.UserId;
            Name = old.Name;
            Key = old.Key;
            Ver = old.Ver;
            ContentType = old.ContentType;
            Ver = old.Ver;
            Size = old.Size;
        }


        /// <summary>
        /// Uses Monitor on this instance, so it contends with any lock(descriptor) elsewhere;
        /// Unlock from a thread that does not hold it throws SynchronizationLockException.
        /// </summary>
        public void Lock()
        {
            System.Threading.Monitor.Enter(this);
        }

        public void Unlock()
        {
            System.Threading.Monitor.Exit(this);
        }
    }
}
