/*
 * Declares the data contracts that carry file listings, permissions, version histories, user
 * records and app or service entries, each serialized with an empty XML namespace and members
 * ordered by their Order values. Most result types derive from Result, and DirResult and
 * EnumFileVersionResult embed lists of FileNode and FileVersionNode. FileNode and FileVersionNode
 * can each be built from another FileNode whose Key carries suffixes after '@', '#' and '^'. Their
 * constructors strip those suffixes off the key and turn them into the last operation, the version
 * number, the EDTTag text and the updater identity. No state is shared between the types, and
 * apart from those constructors and FileNode.SetACE they only hold values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace user {
    /// <summary>
    /// Reports quota and usage, the two change counters, folder permissions and pending change
    /// notifications in one reply. The two lists stay null until a caller assigns them.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SysPollResult : Result {
        [DataMember(Order = 0)]
        public long Quota {
            get { return quota; }
            set { quota = value; }
        }

        [DataMember(Order = 1)]
        public long Used {
            get { return used; }
            set { used = value; }
        }

        [DataMember(Order = 2)]
        public long ChangeVer
        {
            get { return changever; }
            set { changever = value; }
        }

        [DataMember(Order = 3)]
        public long DChangeVer
        {
            get { return dchangever; }
            set { dchangever = value; }
        }

        /// <summary>
        /// A null list is still written out as an element, because EmitDefaultValue is left at its
        /// default of true.
        /// </summary>
        [DataMember(Order = 4)]
        public List<FolderAcls> Permissions
        {
            get { return facls; }
            set { facls = value; }
        }

        [DataMember(Order = 5)]
        public List<FileSysNotification> Changes
        {
            get { return changes; }
            set { changes = value; }
        }

        private long quota = 0;
        private long used = 0;
        private long changever = 0;
        private long dchangever = 0;
        private List<FolderAcls> facls = null;
        private List<FileSysNotification> changes = null;
    }

    /// <summary>
    /// Order starts at 1, and any data members of the base Result type are written before these.
    /// </summary>
    [DataContract(Namespace = "")]
    public class PermResult : Result {
        [DataMember(Order = 1)]
        public uint Perm
        {
            get { return perm; }
            set { perm = value; }
        }

        [DataMember(Order = 2)]
        public long ChangeVer
        {
            get { return changever; }
            set { changever = value; }
        }

        [DataMember(Order = 3)]
        public long DChangeVer
        {
            get { return dchangever; }
            set { dchangever = value; }
        }

        /// <summary>
        /// Defaults to the READ, WRITE, DELETE and LIST flags OR-ed together, the same default that
        /// DirResult and FileNode use.
        /// </summary>
        private uint perm = FileItemPermFlag.GLAD_PERM_READ | FileItemPermFlag.GLAD_PERM_WRITE |
                                    FileItemPermFlag.GLAD_PERM_DELETE | FileItemPermFlag.GLAD_PERM_LIST;
        private long changever = 0;
        private long dchangever = 0;
    }

    /// <summary>
    /// Both members share Order 0, so the serializer breaks the tie alphabetically and writes
    /// SupportPrice before UserPrice.
    /// </summary>
    [DataContract(Namespace = "")]
    public class GCEPlanResult : Result {
        [DataMember(Order = 0)]
        public double UserPrice
        {
            get { return _userprice; }
            set { _userprice = value; }
        }

        [DataMember(Order = 0)]
        public double SupportPrice
        {
            get { return _supportprice; }
            set { _supportprice = value; }
        }

        /// <summary>
        /// These prices are what a new instance carries when nobody sets them.
        /// </summary>
        private double _userprice = 59.99;
        private double _supportprice = 19.99;
    }

    /// <summary>
    /// Returns one page of a folder listing together with quota, permission and change-counter
    /// data. Any data members of Result are serialized ahead of Order 3.
    /// </summary>
    [DataContract(Namespace = "")]
    public class DirResult : Result {
        [DataMember(Order = 3)]
        public string Path
        {
            get { return PathField; }
            set { PathField = value; }
        }

        [DataMember(Order = 4)]
        public string Marker
        {
            get { return MarkerField; }
            set { MarkerField = value; }
        }
 
        [DataMember(Order = 5)]
        public bool IsTruncated
        {
            get { return IsTruncatedField; }
            set { IsTruncatedField = value; }
        }

        [DataMember(Order = 6)]
        public List<FileNode> Contents
        {
            get { return ContentsField; }
            set { ContentsField = value; }
        }

        [DataMember(Order = 7)]
        public long Quota
        {
            get { return quota; }
            set { quota = value; }
        }

        [DataMember(Order = 8)]
        public long Used
        {
            get { return used; }
            set { used = value; }
        }

        [DataMember(Order = 9)]
        public bool CanWrite
        {
            get { return _canwrite; }
            set { _canwrite = value; }
        }

        [DataMember(Order = 10)]
        public uint Perm
        {
            get { return perm; }
            set { perm = value; }
        }

        [DataMember(Order = 11)]
        public long ChangeVer
        {
            get { return changever; }
            set { changever = value; }
        }

        [DataMember(Order = 12)]
        public long DChangeVer
        {
            get { return dchangever; }
            set { dchangever = value; }
        }

        [DataMember(Order = 13)]
        public bool HasDeleted
        {
            get { return _hasdeletd; }
            set { _hasdeletd = value; }
        }

        [DataMember(Order = 14)]
        public bool Versioned
        {
            get { return _versioned; }
            set { _versioned = value; }
        }

        /// <summary>
        /// These fields have no access modifier, so they are private. They start with no path, no
        /// marker and the listing not truncated.
        /// </summary>
        string PathField = null;
        string MarkerField = null;
        bool IsTruncatedField = false;
        /// <summary>
        /// Left null until a listing is assigned, so consumers get null rather than an empty list
        /// when no contents were set.
        /// </summary>
        List<FileNode> ContentsField;

        private long quota = 0;
        private long used = 0;
        /// <summary>
        /// A new DirResult allows writing and carries the full READ, WRITE, DELETE and LIST
        /// permission set until told otherwise.
        /// </summary>
        private bool _canwrite = true;
        private uint perm = FileItemPermFlag.GLAD_PERM_READ | FileItemPermFlag.GLAD_PERM_WRITE |
                                    FileItemPermFlag.GLAD_PERM_DELETE | FileItemPermFlag.GLAD_PERM_LIST;
        private long changever = 0;
        private long dchangever = 0;
        private bool _hasdeletd = false;
        private bool _versioned = false;
    }

	/// <summary>
	/// FileMove defaults to false, so a reply built without setting it reports no file-move
	/// support.
	/// </summary>
	[DataContract(Namespace = "")]
	public class StoragePluginInfo: Result  {
		[DataMember(Order=1)]
		public bool FileMove
		{
			get { return _filemove; }
			set { _filemove = value; }
		}

		private bool _filemove = false;
	}

	/// <summary>
	/// LastUpload and ResolvedPath both use Order 9, so after Orders 3 to 6 they are written
	/// alphabetically: LastUpload first, then ResolvedPath.
	/// </summary>
	[DataContract(Namespace="")]
	public class BasicFileInfo : Result
	{
		[DataMember(Order = 9)]
		public string LastUpload { get; set; }
		[DataMember(Order = 9)]
		public string ResolvedPath { get; set; }
		[DataMember(Order=3)]
		public bool FileExist
		{
			get { return _exist; }
			set { _exist = value; }
		}

		[DataMember(Order=4)]
		public long Size
		{
			get { return _size; }
			set { _size = value; }
		}

		[DataMember(Order=5)]
		public string ETag
		{
			get { return _etag; }
			set { _etag = value; }
		}

		[DataMember(Order=6)]
		public string LastModified
		{
			get { return _lastmodified; }
			set { _lastmodified = value; }
		}

		/// <summary>
		/// With no initializers, FileExist starts false, Size starts at 0, and ETag and
		/// LastModified start null.
		/// </summary>
		private bool _exist;
		private long _size;
		private string _etag;
		private string _lastmodified;
	}

	/// <summary>
	/// Describes one file or folder entry in a listing. Its copy constructor also decodes the
	/// suffixes packed into a raw key.
	/// </summary>
	[DataContract(Namespace="")]
	public class FileNode
	{
		/// <summary>
		/// AliasLocation shares Order 9 with OrigKey, so the two are written in alphabetical order:
		/// AliasLocation first.
		/// </summary>
		[DataMember(Order = 9)]
		public string AliasLocation { get; set; }
		/// <summary>
		/// These auto-properties have no DataMember attribute, and the class is a DataContract, so
		/// DataContractSerializer does not write them.
		/// </summary>
		public string NodeId { get; set; }
		public string DescTitle { get; set; }
		public string DisplayName { get; set; }
		public string PreviewImgUrl { get; set; }
		public string TypeImgUrl { get; set; }
		/// <summary>
		/// The attribute codes are consecutive integers, not bit flags. ATTR_MOUNT | ATTR_SHARE
		/// equals ATTR_LOCAL, so Attribute holds exactly one code.
		/// </summary>
		public const int ATTR_NORMAL = 0;
		public const int ATTR_MOUNT = 1;
		public const int ATTR_SHARE	 = 2;
		public const int ATTR_LOCAL  = 3;
		public const int ATTR_PEERSHAREROOT = 4;
		public const int ATTR_PEERSHARE = 5;
		public const int ATTR_VERSIONED = 6;
		public const int ATTR_ATTACHED = 7;

		/// <summary>
		/// Unlike the attribute codes, these are single bits within AccessControlField, and SetACE
		/// sets or clears each one separately.
		/// </summary>
		public const int ACE_READ = 1;
		public const int ACE_WRITE = 2;

		bool IsFolderField;
		string KeyField;
		string LastModifiedField;
		string ETagField;
		long SizeField;
		string iconCls;
		string context;
		
		/// <summary>
		/// This public field has no DataMember, so it is not serialized with the node.
		/// </summary>
		public List<FileNode> VerList = null;
		long versionField = 0;
		/// <summary>
		/// Every constructor leaves 'u' here unless the copy constructor finds an '@' suffix in the
		/// key.
		/// </summary>
		char LastOpField = 'u';
		int AttributeField = ATTR_NORMAL;
        string OrigKeyField;
		string EDTTagField = "";
		/// <summary>
		/// Starts at 3 (read and write both set).
		/// </summary>
		int AccessControlField = ACE_READ | ACE_WRITE;
		string SPIDField = "";
		string SPVendorDataField = "";
		string _rawkey;
        uint perm = FileItemPermFlag.GLAD_PERM_READ | FileItemPermFlag.GLAD_PERM_WRITE |
                                    FileItemPermFlag.GLAD_PERM_DELETE | FileItemPermFlag.GLAD_PERM_LIST;
        long VCount = 0;
		/// <summary>
		/// Stays Guid.Empty unless the copy constructor finds a parseable GUID after the last '^'
		/// in the key.
		/// </summary>
		Guid _LastUpdaterGuid = Guid.Empty;
		string _LastUpdateUserName = "";

		[DataMember(Order=0)]
		public bool IsFolder
		{
			get
			{
				return IsFolderField;
			}
			set
			{
				IsFolderField = value;
			}
		}

		[DataMember(Order=1)]
		public string Key
		{
			get
			{
				return KeyField;
			}
			set
			{
				KeyField = value;
			}
		}

		[DataMember(Order=2)]
		public string LastModified
		{
			get
			{
				return LastModifiedField;
			}
			set
			{
				LastModifiedField = value;
			}
		}

		[DataMember(Order=3)]
		public string ETag
		{
			get
			{
				return ETagField;
			}
			set
			{
				ETagField = value;
			}
		}

		[DataMember(Order=4)]
		public long Size
		{
			get
			{
				return SizeField;
			}
			set
			{
				SizeField = value;
			}
		}

		[DataMember(Order=5)]
		public string IconClass
		{
			get
			{
				return iconCls;
			}
			set
			{
				iconCls = value;
			}
		}

		[DataMember(Order=6)]
		public string Context
		{
			get
			{
				return context;
			}
			set
			{
				context = value;
			}
		}

		[DataMember(Order=7)]
		public long Version
		{
			get
			{
				return versionField;
			}
			set
			{
				versionField = value;
			}
		}

		[DataMember(Order = 8)]
		public char LastOp
		{
			get
			{
				return LastOpField;
			}
			set
			{
				LastOpField = value;
			}
		}

        [DataMember(Order = 9)]
        public string OrigKey
        {
            get
            {
                return OrigKeyField;
            }
            set
            {
                OrigKeyField = value;
            }
        }

		[DataMember(Order=10)]
		public int Attribute
		{
			get
			{
				return AttributeField;
			}
			set
			{
				AttributeField = value;
			}
		}

        [DataMember(Order = 11)]
        public string SPID
        {
            get
            {
                return SPIDField;
            }
            set
            {
                SPIDField = value;
            }
        }

        [DataMember(Order = 12)]
        public string SPVendorData
        {
            get
            {
                return SPVendorDataField;
            }
            set
            {
                SPVendorDataField = value;
            }
        }

		[DataMember(Order = 13)]
		public string EDTTag
		{
			get {
				return EDTTagField;
			}
			set {
				EDTTagField = value;
			}
		}

		[DataMember(Order = 14)]
		public int AccessControl
		{
			get {
				return AccessControlField;
			}
			set {	
				AccessControlField = value;
			}
		}

		/// <summary>
		/// XmlIgnore only affects XmlSerializer. RawKey also has no DataMember, so
		/// DataContractSerializer skips it too.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string RawKey
		{
			get {
				return _rawkey;
			}
			set {
				_rawkey = value;
			}
		}

        [DataMember(Order = 15)]
        public uint Perm
        {
            get { return perm; }
            set { perm = value; }
        }

        [DataMember(Order = 16)]
        public long VersionCount
        {
            get { return VCount; }
            set { VCount = value; }
        }

        [DataMember(Order = 17)]
        public Guid LastUpdaterGuid
        {
            get { return _LastUpdaterGuid; }
            set { _LastUpdaterGuid = value; }
        }

        [DataMember(Order = 18)]
        public string LastUpdateUserName
        {
            get { return _LastUpdateUserName; }
            set { _LastUpdateUserName = value; }
        }

		/// <summary>
		/// Updates only the read and write bits from the given object and leaves any other bits as
		/// they are. A null argument changes nothing. For example, with the field at 3, CanRead
		/// true and CanWrite false, the result is 3 &amp; ~2 = 1.
		/// </summary>
		public void SetACE(ACE AccessControl)
		{
			if (AccessControl == null)
				return;

			SetReadACE(AccessControl.CanRead);
			SetWriteACE(AccessControl.CanWrite);
		}

		/// <summary>
		/// OR sets bit 1, and AND with the complement clears only that bit.
		/// </summary>
		private void SetReadACE(bool CanRead)
		{
			if (CanRead)
			{
				AccessControlField |= ACE_READ;
			}
			else
			{
				AccessControlField &= ~ACE_READ;
			}
		}

		/// <summary>
		/// Same pattern as SetReadACE, applied to bit 2.
		/// </summary>
		private void SetWriteACE(bool CanWrite)
		{
			if (CanWrite)
			{
				AccessControlField |= ACE_WRITE;
			}
			else
			{
				AccessControlField &= ~ACE_WRITE;
			}
		}

		/// <summary>
		/// IconClass starts as an empty string, while Key, LastModified and ETag start null.
		/// </summary>
		public FileNode()
		{
            IsFolderField = false;
            KeyField = null;
            LastModifiedField = null;
            ETagField = null;
            SizeField = 0;
            iconCls = "";
		}


		/// <summary>
		/// Builds a folder entry named after the last path segment. DirName must not be null.
		/// Fields it does not set, such as Perm and AccessControl, keep their initializers.
		/// </summary>
		public FileNode(string DirName)
		{
			// Only one trailing slash is removed, so that LastIndexOf finds the separator before
			// the last segment rather than the final slash itself.
			if (DirName.EndsWith("/"))
			{
				DirName = DirName.Substring(0, DirName.Length - 1);
			}

			// For example, "a/b/c/" becomes "a/b/c", and the text after the last '/' gives "c".
			// For "/" the key ends up as an empty string.
			int Pos =  DirName.LastIndexOf("/");
			if (Pos >= 0)
			{
				DirName = DirName.Substring(Pos + 1);
			}

			ETag = "";
			Key = DirName;
            // The "R" format writes the time with a fixed GMT label but does not convert it, so
            // the local time is turned to UTC first.
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            LastModified = now.ToString("R");
			Size = 0;
			IsFolder = true;
		}

		/// <summary>
		/// Copies the basic fields from Node and then decodes its key. The '^' suffix is stripped
		/// first; for files, the '@' suffix is decoded next. Node and Node.Key must be non-null.
		/// Members not copied here, such as Attribute, Perm, AccessControl and IconClass, keep
		/// their field initializers, so IconClass stays null. A key like "doc.txt@d#12^" followed
		/// by a GUID gives LastUpdaterGuid equal to that GUID, Key "doc.txt", LastOp 'd', Version
		/// 12 and EDTTag "12".
		/// </summary>
		public FileNode(FileNode Node)
		{
			IsFolder = Node.IsFolder;
			Key = Node.Key;
			LastModified = Node.LastModified;
			ETag = Node.ETag;
			Context = Node.Context;
			Version = Node.Version;
            Size = Node.Size;
            // Keeps Node's undecoded key, suffixes included, before Key is trimmed below.
            OrigKey = Node.Key;

            // The updater GUID must be the last suffix, since everything after the last '^' is
            // taken as the GUID and removed before the '@' search.
            int idpos = Key.LastIndexOf('^');
            if (idpos != -1)
            {
                string guid;
                // If the text after '^' is not a valid GUID, the exception is swallowed and
                // LastUpdaterGuid stays Guid.Empty, but the suffix is still removed from Key.
                try
                {
                    guid = Key.Substring(idpos + 1);
                    _LastUpdaterGuid = new Guid(guid);
                }
                catch (Exception)
                {}

                Key = Key.Substring(0, idpos);
            }

			// Folder keys keep any '@' text in their name. Only file keys have the operation and
			// version suffix decoded.
			if (!IsFolder)
			{
                int Pos = Key.LastIndexOf("@");

                if (Pos != -1)
                {
                    // op starts at the '@' itself, so opchars[1] is the character right after it.
                    string op = Key.Substring(Pos);
                    char[] opchars = op.ToCharArray();

                    // Needs at least one character after the op letter. "@d#12" gives 'd', while a
                    // bare "@" or "@d" falls back to 'm'.
                    if (opchars.Length > 2)
                        LastOp = opchars[1];
                    else
                        LastOp = 'm';

                    Key = Key.Substring(0, Pos);

                    // Without a '#', Version keeps the value copied from Node and EDTTag stays an
                    // empty string.
                    int hashpos = op.IndexOf('#');
                    if (hashpos == -1) 
                        return;

                    op = op.Substring(hashpos + 1);

                    // long.Parse throws for non-numeric or out-of-range text after '#', and that
                    // exception leaves this constructor.
                    long Ver = long.Parse(op);
                    // Values above Int32.MaxValue are shifted down by UInt32.MaxValue. For
                    // example, 4294967290 becomes 4294967290 - 4294967295 = -5.
                    if (Ver > Int32.MaxValue)
                    {
                        Ver -= UInt32.MaxValue;
                    }
                    Version = Ver;

                    // EDTTag stores the digit text as it appeared after '#', not the shifted
                    // Version value.
                    EDTTagField = op;
                }
			}
		}
	}

    /// <summary>
    /// Four members share Order 9 (VersionModifyTime, LastDeleteTick, LastDeleteUserId and
    /// UpdateUid). They are written alphabetically: LastDeleteTick, LastDeleteUserId, UpdateUid,
    /// then VersionModifyTime.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FileVersionNode
    {
        [DataMember(Order = 9)]
        public string VersionModifyTime { get; set; }
        [DataMember(Order = 9)]
        public long LastDeleteTick { get; set; }
        [DataMember(Order = 9)]
        public string LastDeleteUserId { get; set; }
        /// <summary>
        /// These three properties have no DataMember, so DataContractSerializer does not write
        /// them.
        /// </summary>
        public string OrigLastWriteTime { get; set; }
        public string OrigLastVerWriteTime { get; set; }
        public string VersionNote { get; set; }
        string KeyField;
        string LastModifiedField;
        string ETagField;
        long SizeField;
        string context;

        long versionField = 0;
        char LastOpField = 'u';
        string OrigKeyField;
        string EDTTagField = "";
        string UpdateUidField = "";
        string UpdateDisplayNameField = "";
        string _rawkey;

        [DataMember(Order = 0)]
        public string Key
        {
            get
            {
                return KeyField;
            }
            set
            {
                KeyField = value;
            }
        }

        [DataMember(Order = 1)]
        public string LastModified
        {
            get
            {
                return LastModifiedField;
            }
            set
            {
                LastModifiedField = value;
            }
        }

        [DataMember(Order = 2)]
        public string ETag
        {
            get
            {
                return ETagField;
            }
            set
            {
                ETagField = value;
            }
        }

        [DataMember(Order = 3)]
        public long Size
        {
            get
            {
                return SizeField;
            }
            set
            {
                SizeField = value;
            }
        }

        [DataMember(Order = 4)]
        public string Context
        {
            get
            {
                return context;
            }
            set
            {
                context = value;
            }
        }

        [DataMember(Order = 5)]
        public long Version
        {
            get
            {
                return versionField;
            }
            set
            {
                versionField = value;
            }
        }

        [DataMember(Order = 6)]
        public char LastOp
        {
            get
            {
                return LastOpField;
            }
            set
            {
                LastOpField = value;
            }
        }

        [DataMember(Order = 7)]
        public string OrigKey
        {
            get
            {
                return OrigKeyField;
            }
            set
            {
                OrigKeyField = value;
            }
        }

        [DataMember(Order = 8)]
        public string EDTTag
        {
            get
            {
                return EDTTagField;
            }
            set
            {
                EDTTagField = value;
            }
        }

        [DataMember(Order = 9)]
        public string UpdateUid
        {
            get
            {
                return UpdateUidField;
            }
            set
            {
                UpdateUidField = value;
            }
        }

        [DataMember(Order = 10)]
        public string UpdateDisplayName
        {
            get
            {
                return UpdateDisplayNameField;
            }
            set
            {
                UpdateDisplayNameField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string RawKey
        {
            get
            {
                return _rawkey;
            }
            set
            {
                _rawkey = value;
            }
        }

        public FileVersionNode()
        {
            KeyField = null;
            LastModifiedField = null;
            ETagField = null;
            SizeField = 0;
        }


        /// <summary>
        /// Takes the last path segment just like the FileNode folder constructor, but this type has
        /// no folder flag to set.
        /// </summary>
        public FileVersionNode(string DirName)
        {
            if (DirName.EndsWith("/"))
            {
                DirName = DirName.Substring(0, DirName.Length - 1);
            }

            int Pos = DirName.LastIndexOf("/");
            if (Pos >= 0)
            {
                DirName = DirName.Substring(Pos + 1);
            }

            ETag = "";
            Key = DirName;
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            LastModified = now.ToString("R");
            Size = 0;
        }

        /// <summary>
        /// Decodes the key like the FileNode copy constructor, with two differences. The text after
        /// the last '^' is kept as a plain string in UpdateUid, with no GUID parsing. The '@'
        /// suffix is decoded whether or not Node is a folder. Node and Node.Key must be non-null.
        /// </summary>
        public FileVersionNode(FileNode Node)
        {
            Key = Node.Key;
            LastModified = Node.LastModified;
            ETag = Node.ETag;
            Context = Node.Context;
            Version = Node.Version;
            Size = Node.Size;
            OrigKey = Node.Key;

            int idpos = Key.LastIndexOf('^');
            if (idpos != -1)
            {
                UpdateUidField = Key.Substring(idpos + 1);
                Key = Key.Substring(0, idpos);
            }

            // With no IsFolder check, a folder key containing '@' is also split into LastOp and
            // Version here.
            int Pos = Key.LastIndexOf("@");

            if (Pos != -1)
            {
                string op = Key.Substring(Pos);
                char[] opchars = op.ToCharArray();

                if (opchars.Length > 2)
                    LastOp = opchars[1];
                else
                    LastOp = 'm';

                Key = Key.Substring(0, Pos);

                int hashpos = op.IndexOf('#');
                if (hashpos == -1)
                    return;

                op = op.Substring(hashpos + 1);

                // Non-numeric text after '#' makes long.Parse throw out of the constructor. The
                // same shift by UInt32.MaxValue then applies to large values.
                long Ver = long.Parse(op);
                if (Ver > Int32.MaxValue)
                {
                    Ver -= UInt32.MaxValue;
                }
                Version = Ver;

                EDTTagField = op;
            }
        }

    }

    /// <summary>
    /// VersionList (Order 0) is written before CanWrite (Order 9), and it stays null until
    /// assigned.
    /// </summary>
    [DataContract(Namespace = "")]
    public class EnumFileVersionResult : Result
    {
        [DataMember(Order = 9)]
        public bool CanWrite { get; set; }
        [DataMember(Order = 0)]
        public List<FileVersionNode> VersionList
        {
            get
            {
                return _vers;
            }
            set
            {
                _vers = value;
            }
        }

        List<FileVersionNode> _vers = null;
    }

    /// <summary>
    /// UserList stays null until a caller fills it.
    /// </summary>
    [DataContract(Namespace = "")]
    public class EnumUserResult : Result
    {
        [DataMember(Order=3)]
        public List<SingleUser> UserList
        {
            get { return _users; }
            set { _users = value; }
        }

        List<SingleUser> _users = null;
    }

    /// <summary>
    /// All three name and email fields start null.
    /// </summary>
    [DataContract(Namespace = "")]
    public class QueryUserResult : Result
    {
        [DataMember(Order=3)]
        public string FirstName
        {
            get { return _firstname; }
            set { _firstname = value; }
        }

        [DataMember(Order=4)]
        public string LastName
        {
            get { return _lastname; }
            set { _lastname = value; }
        }

        [DataMember(Order=5)]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        
        private string _firstname = null;
        private string _lastname = null;
        private string _email = null;
    }

    /// <summary>
    /// Holds one user account record for listings. Members without a DataMember, such as
    /// PwdHashHash, are not serialized.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SingleUser
    {
        static DateTime InvalidTime = new DateTime(2000, 1, 1);

        private string _firstname = null;
        private string _lastname = null;
        private string _email = null;
        private DateTime _lastvisit;
        private DateTime _created;
        private string _assignserver = null;
        private Guid _userguid;
        private bool _isadmin;
        private bool _isactivated;
        private bool _isdeleted;
        private Guid _domainid;
         private bool _isrootadmin = false;
        /// <summary>
        /// 1 * 1024 * 1024 * 1024 is 1073741824, computed in int arithmetic. A constant of 2^31 or
        /// more written this way would not compile as an int expression, so a larger default needs
        /// a long operand.
        /// </summary>
        private long _quota = 1* 1024 * 1024 * 1024;
        /// <summary>
        /// A new record reports this amount as already used until QuotaUsed is set.
        /// </summary>
        private long _used = 286000000;
        private string _ProductType = "GCLOUD";
        private bool _HasStorage = true;
        private bool _SnapshotBackup = true;
        private bool _MountCloudStorage = true;

        private string _Read = "";
        private string _Write = "";
        private bool _EnforceQuotaOnClient = true;
        private string _Edition = "";
        private string _Delete = "";
        private string _List = "";
        private string _MemberOf = "";
        private string _Desc = "";
        private string _Sid = "";
        private bool _IsADUser = false;
        /// <summary>
        /// A fixed identifier string is used as the default user type.
        /// </summary>
        private string _UserType = "9379F3BF-16C4-4B24-8FF7-5164142F0A47";

        [DataMember(Order = 0)]
        public string FirstName
        {
            get { return _firstname; }
            set { _firstname = value; }
        }

        [DataMember(Order=1)]
        public string LastName
        {
            get { return _lastname; }
            set { _lastname = value; }
        }

        [DataMember(Order = 2)]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        [DataMember(Order=3)]
        public DateTime LastVisit
        {
            get { return _lastvisit; }
            set { _lastvisit = value; }
        }

        [DataMember(Order=4)]
        public DateTime Created
        {
            get { return _created; }
            set { _created = value; }
        }

        [DataMember(Order=5)]
        public string AssignedServer
        {
            get { return _assignserver; }
            set { _assignserver = value; }
        }

        [DataMember(Order=6)]
        public Guid UserGuid
        {
            get { return _userguid; }
            set { _userguid = value; }
        }

        [DataMember(Order=7)]
        public bool IsAdmin
        {
            get { return _isadmin; }
            set { _isadmin = value; }
        }

        [DataMember(Order=8)]
        public bool IsActivated
        {
            get { return _isactivated; }
            set { _isactivated = value; }
        }

        [DataMember(Order=9)]
        public bool IsDeleted
        {
            get { return _isdeleted; }
            set { _isdeleted = value; }
        }

        [DataMember(Order=10)]
        public Guid DomainId
        {
            get { return _domainid; }
            set { _domainid = value; }
        }

        [DataMember(Order = 11)]
        public bool IsRootAdmin
        {
            get { return _isrootadmin; }
            set { _isrootadmin = value; }
        }

        [DataMember(Order=12)]
        public long Quota
        {
            get { return _quota; }
            set { _quota = value; }
        }

        [DataMember(Order=13)]
        public long QuotaUsed
        {
            get { return _used; }
            set { _used = value; }
        }

        [DataMember(Order=14)]
        public string ProductType
        {
            get { return _ProductType; }
            set { _ProductType = value; }
        }
        
        [DataMember(Order=15)]
        public bool HasStorage
        {
            get { return _HasStorage; }
            set { _HasStorage = value; }
        }

        [DataMember(Order = 16)]
        public bool SnapshotBackup
        {
            get { return _SnapshotBackup; }
            set { _SnapshotBackup = value; }
        }

        [DataMember(Order = 17)]
        public bool MountCloudStorage
        {
            get { return _MountCloudStorage; }
            set { _MountCloudStorage = value; }
        }

        [DataMember(Order = 18)]
        public string ReadRight
        {
            get { return _Read; }
            set { _Read = value; }
        }

        /// <summary>
        /// ReadRight and WriteRight both use Order 18, so the serializer writes them
        /// alphabetically: ReadRight, then WriteRight.
        /// </summary>
        [DataMember(Order = 18)]
        public string WriteRight
        {
            get { return _Write; }
            set { _Write = value; }
        }

        [DataMember(Order = 19)]
        public bool EnforceQuotaOnClient
        {
            get { return _EnforceQuotaOnClient; }
            set { _EnforceQuotaOnClient = value; }
        }

        [DataMember(Order = 20)]
        public string Edition
        {
            get { return _Edition; }
            set { _Edition = value; }
        }

        [DataMember(Order = 21)]
        public string DeleteRight
        {
            get { return _Delete; }
            set { _Delete = value; }
        }

        [DataMember(Order = 22)]
        public string ListRight
        {
            get { return _List; }
            set { _List = value; }
        }

        [DataMember(Order = 23)]
        public string MemberOf
        {
            get { return _MemberOf; }
            set { _MemberOf = value; }
        }

        [DataMember(Order = 24)]
        public string Description
        {
            get { return _Desc; }
            set { _Desc = value; }
        }

        [DataMember(Order = 25)]
        public string Sid
        {
            get { return _Sid; }
            set { _Sid = value; }
        }

        [DataMember(Order = 26)]
        public bool IsADUser
        {
            get { return _IsADUser; }
            set { _IsADUser = value; }
        }

        /// <summary>
        /// Shares Order 26 with IsADUser, and the alphabetical tie-break writes IsADUser first.
        /// </summary>
        [DataMember(Order = 26)]
        public string UserType
        {
            get { return _UserType; }
            set { _UserType = value; }
        }

        /// <summary>A hash of the stored password hash: the portal session keeps it to see a password change.</summary>
        public string PwdHashHash { get; set; }
    }

    /// <summary>
    /// Describes an app entry: its name, id, icon, action and signup links, help and description,
    /// written in that order.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AppNode
    {
        private string name;
        private Guid uid;
        private string iconUrl;
        private string actionUrl;
        private string help;
        private string desc;
        private string signupUrl;

        [DataMember(Order = 0)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember(Order = 1)]
        public Guid Uid
        {
            get { return uid; }
            set { uid = value; }
        }

        [DataMember(Order = 2)]
        public string IconUrl
        {
            get { return iconUrl; }
            set { iconUrl = value; }
        }

        [DataMember(Order = 3)]
        public string ActionUrl
        {
            get { return actionUrl; }
            set { actionUrl = value; }
        }

        [DataMember(Order = 4)]
        public string SignupUrl
        {
            get { return signupUrl; }
            set { signupUrl = value; }
        }

        [DataMember(Order = 5)]
        public string Help
        {
          get { return help; }
          set { help = value; }
        }

        [DataMember(Order = 6)]
        public string Description
        {
            get { return desc; }
            set { desc = value; }
        }

    }

    /// <summary>
    /// Describes a service entry with its name, id and endpoint address.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ServiceNode
    {
        private string name;
        private Guid uid;
        private string serviceUrl;

        [DataMember(Order = 0)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember(Order = 1)]
        public Guid Uid
        {
            get { return uid; }
            set { uid = value; }
        }

        [DataMember(Order = 2)]
        public string ServiceUrl
        {
            get { return serviceUrl; }
            set { serviceUrl = value; }
        }
    }
 }
