/*
 * Declares the serializable data contracts that this service exchanges. QuotaFullScanStatus is a
 * running record of a full scan: timing, progress counters, grand totals, file-size bucket counts
 * and a per-suffix tally. Its bucket and record counters are cleared together by reset(). Result
 * holds success, reason and context, and most response types here extend it with one payload such
 * as login data, quota figures, a Guid, or share and ACL lists. The remaining classes are small
 * holders for name/value pairs, domain users, file-system notifications and folder ACLs.
 * DataContractSerializer writes base members before derived ones, so a derived class may reuse
 * Order values its base already uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using user;

namespace user
{
    /// <summary>
    /// Live status of a full scan, serialized under an empty XML namespace. A caller fills it in by
    /// setting the counters, calling AddSuffix once per file and calling reset() to clear the
    /// per-pass counts. Several Order values repeat. Within one Order value, DataContractSerializer
    /// writes members alphabetically, so the element order stays stable but does not follow
    /// declaration order.
    /// </summary>
    [DataContract(Namespace = "")]
    public class QuotaFullScanStatus
    {
        /// <summary>
        /// Starts as true, so a freshly constructed status reports that a full scan should run
        /// until a caller sets it to false.
        /// </summary>
        private bool _FullScanShallRun = true;
        [DataMember(Order = 0)]
        public bool FullScanShallRun
        {
            get { return _FullScanShallRun; }
            set { _FullScanShallRun = value; }
        }
        /// <summary>
        /// These DateTime.Now initializers run only when the object is constructed.
        /// DataContractSerializer creates objects without running constructors or initializers, so
        /// after deserialization each time comes from the payload instead.
        /// </summary>
        private DateTime _FullScan_LastStart = DateTime.Now;
        [DataMember(Order = 1)]
        public DateTime FullScan_LastStart
        {
            get { return _FullScan_LastStart; }
            set { _FullScan_LastStart = value; }
        }
        private DateTime _FullScan_LastFinish = DateTime.Now;
        [DataMember(Order = 2)]
        public DateTime FullScan_LastFinish
        {
            get { return _FullScan_LastFinish; }
            set { _FullScan_LastFinish = value; }
        }

        /// <summary>
        /// Derived on every read and not serialized. For example, a start of 10:00:00 and a finish
        /// of 10:05:30 give 00:05:30. If a new start is recorded after the last finish, the span is
        /// negative until the finish is updated.
        /// </summary>
        public TimeSpan FullScan_LastDuration
        {
            get
            {
                return FullScan_LastFinish.Subtract(FullScan_LastStart);
            }
        }


        private int _FullScan_TotalUsers = 0;
        [DataMember(Order = 3)]
        public int FullScan_TotalDomains
        {
            get { return _FullScan_TotalUsers; }
            set { _FullScan_TotalUsers = value; }
        }
        private int _FullScan_WorkOnUser = 0;
        [DataMember(Order = 4)]
        public int FullScan_WorkOnUser
        {
            get { return _FullScan_WorkOnUser; }
            set { _FullScan_WorkOnUser = value; }
        }
        private DateTime _FullScan_HeartBeat = DateTime.Now;
        [DataMember(Order = 5)]
        public DateTime FullScan_HeartBeat
        {
            get { return _FullScan_HeartBeat; }
            set { _FullScan_HeartBeat = value; }
        }
        private bool _LiveThread = false;
        [DataMember(Order = 6)]
        public bool FullScan_LiveThread
        {
            get { return _LiveThread; }
            set { _LiveThread = value; }
        }
        private int _FullScan_TotalNormalUser = 0;
        /// <summary>
        /// Shares Order 4 with FullScan_WorkOnUser, so alphabetically this member is written first.
        /// </summary>
        [DataMember(Order = 4)]
        public int FullScan_TotalNormalUser
        {
            get { return _FullScan_TotalNormalUser; }
            set { _FullScan_TotalNormalUser = value; }
        }

        private CurrentStage _stage;
        /// <summary>
        /// Shares Order 6 with FullScan_LiveThread, which sorts first alphabetically, so ScanStage
        /// follows it.
        /// </summary>
        [DataMember(Order = 6)]
        public CurrentStage ScanStage
        {
            get { return _stage; }
            set { _stage = value; }
        }

        private int _loopcount;
        [DataMember(Order = 7)]
        public int LoopCount
        {
            get { return _loopcount; }
            set { _loopcount = value; }
        }
        /// <summary>
        /// Holds the construction time of a new instance.
        /// </summary>
        private DateTime _borndate = DateTime.Now;
        [DataMember(Order = 8)]
        public DateTime BornDate
        {
            get { return _borndate; }
            // The setter accepts and discards any value, so the property can be written during
            // serialization without changing the field. On a deserialized copy the initializer
            // never ran, so BornDate reads as default(DateTime).
            set
            {
            }
        }
        private int _FullScan_TotalDomainHasActivities = 0;
        [DataMember(Order = 9)]
        public int FolderScan_TotalDomainHasActivities
        {
            get { return _FullScan_TotalDomainHasActivities; }
            set { _FullScan_TotalDomainHasActivities = value; }
        }



        private int _FolderScan_WorkOnDomain = 0;
        [DataMember(Order = 10)]
        public int FolderScan_WorkOnDomain
        {
            get { return _FolderScan_WorkOnDomain; }
            set { _FolderScan_WorkOnDomain = value; }
        }


        private long _FullScan_GrandTotalFile = 0;
        [DataMember(Order = 11)]
        public long FullScan_GrandTotalFile
        {
            get { return _FullScan_GrandTotalFile; }
            set { _FullScan_GrandTotalFile = value; }
        }


        private long _FullScan_GrandTotalDir = 0;
        [DataMember(Order = 12)]
        public long FullScan_GrandTotalDir
        {
            get { return _FullScan_GrandTotalDir; }
            set { _FullScan_GrandTotalDir = value; }
        }


        private long _FullScan_GrandTotalSize = 0;
        [DataMember(Order = 13)]
        public long FullScan_GrandTotalSize
        {
            get { return _FullScan_GrandTotalSize; }
            set { _FullScan_GrandTotalSize = value; }
        }

        private long _ActiveGrandTotalSize = 0;
        /// <summary>
        /// Orders 35 to 37 place these three totals after FullScan_ErrMsg (Order 34) in the
        /// serialized output.
        /// </summary>
        [DataMember(Order = 35)]
        public long FullScan_ActiveGrandTotalSize
        {
            get { return _ActiveGrandTotalSize; }
            set { _ActiveGrandTotalSize = value; }
        }
        private long _InActiveGrandTotalSize = 0;
        [DataMember(Order = 36)]
        public long FullScan_InActiveGrandTotalSize
        {
            get { return _InActiveGrandTotalSize; }
            set { _InActiveGrandTotalSize = value; }
        }

        private long _UnknownGrandTotalSize = 0;
        [DataMember(Order = 37)]
        public long FullScan_UnknownGrandTotalSize
        {
            get { return _UnknownGrandTotalSize; }
            set { _UnknownGrandTotalSize = value; }
        }

        /// <summary>
        /// Twelve size-bucket counters, from 100K to 500M, all zeroed together by reset().
        /// </summary>
        private int _FullScan_100K = 0;
        [DataMember(Order = 15)]
        public int FullScan_100K
        {
            get { return _FullScan_100K; }
            set { _FullScan_100K = value; }
        }
        private int _FullScan_200K = 0;
        [DataMember(Order = 16)]
        public int FullScan_200K
        {
            get { return _FullScan_200K; }
            set { _FullScan_200K = value; }
        }
        private int _FullScan_500K = 0;
        [DataMember(Order = 17)]
        public int FullScan_500K
        {
            get { return _FullScan_500K; }
            set { _FullScan_500K = value; }
        }
        private int _FullScan_1M = 0;
        [DataMember(Order = 18)]
        public int FullScan_1M
        {
            get { return _FullScan_1M; }
            set { _FullScan_1M = value; }
        }
        private int _FullScan_2M = 0;
        [DataMember(Order = 19)]
        public int FullScan_2M
        {
            get { return _FullScan_2M; }
            set { _FullScan_2M = value; }
        }
        private int _FullScan_5M = 0;
        [DataMember(Order = 20)]
        public int FullScan_5M
        {
            get { return _FullScan_5M; }
            set { _FullScan_5M = value; }
        }
        private int _FullScan_10M = 0;
        [DataMember(Order = 21)]
        public int FullScan_10M
        {
            get { return _FullScan_10M; }
            set { _FullScan_10M = value; }
        }
        private int _FullScan_20M = 0;
        [DataMember(Order = 22)]
        public int FullScan_20M
        {
            get { return _FullScan_20M; }
            set { _FullScan_20M = value; }
        }
        private int _FullScan_50M = 0;
        [DataMember(Order = 23)]
        public int FullScan_50M
        {
            get { return _FullScan_50M; }
            set { _FullScan_50M = value; }
        }
        private int _FullScan_100M = 0;
        [DataMember(Order = 24)]
        public int FullScan_100M
        {
            get { return _FullScan_100M; }
            set { _FullScan_100M = value; }
        }
        private int _FullScan_200M = 0;
        [DataMember(Order = 25)]
        public int FullScan_200M
        {
            get { return _FullScan_200M; }
            set { _FullScan_200M = value; }
        }
        private int _FullScan_500M = 0;
        [DataMember(Order = 26)]
        public int FullScan_500M
        {
            get { return _FullScan_500M; }
            set { _FullScan_500M = value; }
        }
        private long _FullScan_GrandTotalTallanorTestingSize = 0;
        [DataMember(Order = 27)]
        public long FullScan_GrandTotalTallanorTestingSize
        {
            get { return _FullScan_GrandTotalTallanorTestingSize; }
            set { _FullScan_GrandTotalTallanorTestingSize = value; }
        }
        private long _FullScan_GrandTotalTallanorTestingSize_Active = 0;
        [DataMember(Order = 38)]
        public long FullScan_GrandTotalTallanorTestingSizeActive
        {
            get { return _FullScan_GrandTotalTallanorTestingSize_Active; }
            set { _FullScan_GrandTotalTallanorTestingSize_Active = value; }
        }
        private long _FullScan_GrandTotalTallanorTestingSize_InActive =0;

        /// <summary>
        /// Shares Order 27 with FullScan_GrandTotalTallanorTestingSize, while its Active
        /// counterpart sits at Order 38.
        /// </summary>
        [DataMember(Order = 27)]
        public long FullScan_GrandTotalTallanorTestingSizeInActive
        {
            get { return _FullScan_GrandTotalTallanorTestingSize_InActive; }
            set { _FullScan_GrandTotalTallanorTestingSize_InActive = value; }
        }



        /// <summary>
        /// Zeroes the twelve size buckets, the testing-size grand total, scan size and the record,
        /// exception, path-trim and non-Tallanor counters. It leaves untouched the timing fields,
        /// progress counters, the other grand totals, the Active and InActive testing sizes, the
        /// error message and the suffix tally in _SuffixMap.
        /// </summary>
        public void reset()
        {
            _FullScan_100K = 0;
            _FullScan_200K = 0;
            _FullScan_500K = 0;
            _FullScan_1M = 0;
            _FullScan_2M = 0;
            _FullScan_5M = 0;
            _FullScan_10M = 0;
            _FullScan_20M = 0;
            _FullScan_50M = 0;
            _FullScan_100M = 0;
            _FullScan_200M = 0;
            _FullScan_500M = 0;
            _FullScan_GrandTotalTallanorTestingSize = 0;


            _FullScan_ScanSize = 0;
            _FullScan_RecordCount = 0;
            _FullScan_RecordExceptionCount = 0;
            _FullScan_RecordPathTrimCount = 0;
            _FullScan_NonTallanorBasedFile = 0;

        }
        private long _FullScan_ScanSize = 0;
        [DataMember(Order = 28)]
        public long FullScan_ScanSize
        {
            get { return _FullScan_ScanSize; }
            set { _FullScan_ScanSize = value; }
        }
        private long _FullScan_RecordCount = 0;
        [DataMember(Order = 29)]
        public long FullScan_RecordCount
        {
            get { return _FullScan_RecordCount; }
            set { _FullScan_RecordCount = value; }
        }

        private long _FullScan_RecordExceptionCount = 0;
        [DataMember(Order = 30)]
        public long FullScan_RecordExceptionCount
        {
            get { return _FullScan_RecordExceptionCount; }
            set { _FullScan_RecordExceptionCount = value; }
        }


        private long _FullScan_RecordPathTrimCount = 0;
        [DataMember(Order = 31)]
        public long FullScan_RecordPathTrimCount
        {
            get { return _FullScan_RecordPathTrimCount; }
            set { _FullScan_RecordPathTrimCount = value; }
        }
        private long _FullScan_NonTallanorBasedFile = 0;

        [DataMember(Order=32)]
        public long FullScan_NonTallanorBasedFile
        {
            get { return _FullScan_NonTallanorBasedFile; }
            set { _FullScan_NonTallanorBasedFile = value; }
        }

        /// <summary>
        /// Holds the count per suffix. It has no DataMember of its own and reaches the wire only as
        /// the formatted strings produced by SuffixMap.
        /// </summary>
        Dictionary<string, int> _SuffixMap = new Dictionary<string, int>();

        /// <summary>
        /// DataContractSerializer skips field initializers, so without this hook _SuffixMap would
        /// be null on a deserialized instance and the first AddSuffix call would throw
        /// NullReferenceException.
        /// </summary>
        [OnDeserializing]
        private void InitSuffixMapOnDeserializing(StreamingContext context)
        {
            _SuffixMap = new Dictionary<string, int>();
        }

        /// <summary>
        /// Adds one to the count for the given suffix, creating the entry at 1 on its first
        /// occurrence. For example, calling it with "txt", "txt" and "pdf" leaves txt at 2 and pdf
        /// at 1.
        /// </summary>
        public void AddSuffix(string s)
        {
            // Evaluates as (false == IsNullOrEmpty(s)) == false, which is true only for a null or
            // empty string. Such input is therefore counted under "(no-suffix)".
            if (false == String.IsNullOrEmpty(s) == false)
            {
                s = "(no-suffix)";
            }

            if (_SuffixMap.ContainsKey(s) == true)
            {
                _SuffixMap[s] = _SuffixMap[s] + 1;
            }
            else
            {
                _SuffixMap[s] = 1;
            }
        }

        /// <summary>
        /// Each read builds a new list of "key = count" strings, for example "txt = 2", in the
        /// dictionary's enumeration order. The setter discards its input, so a deserialized
        /// instance starts with an empty tally. This member shares Order 33 with
        /// FullScan_ScanFileEtag, which sorts first alphabetically.
        /// </summary>
        [DataMember(Order = 33)]
        public List<string> SuffixMap
        {
            get
            {
                List<string> rc = new List<string>();

                foreach (string k in _SuffixMap.Keys)
                {
                    rc.Add(k + " = " + _SuffixMap[k]);
                }

                return rc;
            }
            set
            {

            }
        }



        private bool _FullScan_ScanFileEtag = false;
        [DataMember(Order = 33)]
        public bool FullScan_ScanFileEtag
        {
            get { return _FullScan_ScanFileEtag; }
            set { _FullScan_ScanFileEtag = value; }
        }
        private string _errmsg = "";
        [DataMember(Order = 34)]
        public string FullScan_ErrMsg
        {
            get { return _errmsg; }
            set { _errmsg = value; }
        }

    }

    /// <summary>
    /// Base outcome type: a success flag, a reason text and a context string, all reset to false or
    /// "" on construction. Derived result types add their payload at Order 3 and above, and
    /// DataContractSerializer writes those members after these.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Result
    {
        /// <summary>
        /// Context1 is not touched by Reset() or by the copy constructor, so it keeps whatever it
        /// was last assigned.
        /// </summary>
        [DataMember(Order = 9)]
        public string Context1 { get; set; }
        private bool success = false;
        [DataMember(Order = 0)]
        public bool Success { get { return success; } set { success = value; } }
        private string reason = "";
        [DataMember(Order = 1)]
        public string Reason { get { return reason; } set { reason = value; } }
        private string context = "";
        [DataMember(Order = 2)]
        public string Context { get { return context; } set { context = value; } }

        /// <summary>
        /// Reset() puts the three fields into the same state that their initializers already give.
        /// </summary>
        public Result()
        {
            Reset();
        }
        public Result(bool _Success)
        {
            Reset();
            Success = _Success;
        }

        /// <summary>
        /// Copies only Success, Reason and Context; Context1 is not copied. Passing null throws
        /// NullReferenceException on the first member access.
        /// </summary>
        public Result(Result rin)
        {
            success = rin.Success;
            reason = rin.Reason;
            context = rin.Context;
        }
        public void Reset()
        {
            success = false;
            reason = "";
            context = "";
        }
        /// <summary>
        /// Builds the reason as "Prompt : other reason". For example, "Upload failed" with another
        /// reason of "disk full" gives "Upload failed : disk full". A null Prompt leaves the reason
        /// unchanged. If the other result or its reason is null, the reason becomes Prompt alone.
        /// </summary>
        public void CopyReason(Result AnotherResult, String Prompt)
        {
            if (Prompt == null)
                return;

            reason = Prompt;

            if (AnotherResult == null)
                return;
            if (AnotherResult.reason == null)
                return;

            reason += " : ";
            reason += AnotherResult.reason;
        }
    }

    /// <summary>
    /// Result of a partner login: a token, a name-server endpoint and a validity span in hours.
    /// </summary>
    [DataContract(Namespace = "")]
    public class PartnerLoginResult : Result
    {
        private string cookieOrTicket = "";
        [DataMember(Order = 3)]
        public string Token { get { return cookieOrTicket; } set { cookieOrTicket = value; } }

        private string nsserver = "";
        [DataMember(Order = 4)]
        public string NSEndPoint { get { return nsserver; } set { nsserver = value; } }

        /// <summary>
        /// Defaults to 4 hours when no value is assigned.
        /// </summary>
        private int _hours = 4;
        [DataMember(Order = 5)]
        public int Hours { get { return _hours; } set { _hours = value; } }
    }

    /// <summary>
    /// Result of a web login. XmlRootAttribute affects only XmlSerializer, which names the root
    /// element WebLoginResult, while DataContractSerializer uses the class name.
    /// </summary>
    [DataContract(Namespace = "")]
    [XmlRootAttribute("WebLoginResult")]
    public class LoginResult : Result
    {
        private string cookieOrTicket = "";
        [DataMember(Order = 3)]
        public string Cookie { get { return cookieOrTicket; } set { cookieOrTicket = value; } }

        private string nsserver = "";
        [DataMember(Order = 4)]
        public string NSEndPoint { get { return nsserver; } set { nsserver = value; } }
        private string localserver = "";
        [DataMember(Order = 5)]
        public string LSEndPoint { get { return localserver; } set { localserver = value; } }

        private string relayserver = "";
        [DataMember(Order = 6)]
        public string RelayServer { get { return relayserver; } set { relayserver = value; } }




        private int _hours = 4;
        [DataMember(Order = 7)]
        public int Hours{ get { return _hours; } set { _hours = value; } }

        /// <summary>
        /// Null until assigned, in which case the User element is sent as nil.
        /// </summary>
        private SingleUser user;
        [DataMember(Order = 8)]
        public SingleUser User { get { return this.user; } set { this.user = value; } }

        private string portalserver = "";
        [DataMember(Order = 9)]
        public string PortalServer { get { return portalserver; } set { portalserver = value; } }
    }


    /// <summary>
    /// Result that carries a Guid, which stays Guid.Empty until it is set.
    /// </summary>
    [DataContract(Namespace = "")]
    public class GuidResult : Result
    {
        /// <summary>Seconds the identity ticket was issued for (888 marks a read-only ticket).</summary>
        [DataMember(Order = 9)]
        public int LapseSeconds { get; set; }
        private Guid _guid = Guid.Empty;
        [DataMember(Order = 3)]
        public Guid Guid { get { return _guid; } set { _guid = value; } }
    }

    /// <summary>
    /// Its Orders 0 to 4 do not clash with the base Result's 0 to 2, because the serializer writes
    /// base members first and then these.
    /// </summary>
    [DataContract(Namespace = "")]
    public class GetVerListConfig : Result
    {
        private string _Path = "";
        [DataMember(Order = 0)]
        public string Path { get { return _Path; } set { _Path = value; } }

        private string _HomeConfig = "";
        [DataMember(Order = 1)]
        public string HomeConfig { get { return _HomeConfig; } set { _HomeConfig = value; } }

        private string _StorConfig = "";
        [DataMember(Order = 2)]
        public string StorConfig { get { return _StorConfig; } set { _StorConfig = value; } }

        private string _Token = "";
        [DataMember(Order = 3)]
        public string Token { get { return _Token; } set { _Token = value; } }

        private string _DomainId = "";
        [DataMember(Order = 4)]
        public string DomainId { get { return _DomainId; } set { _DomainId = value; } }
    }


    /// <summary>
    /// Quota figures for a user and for the user's domain, along with change version counters,
    /// admin and deletion flags, and the user's name and email.
    /// </summary>
    [DataContract(Namespace = "")]
    [XmlRootAttribute("QuotaResult")]
    public class QuotaResult : Result
    {
        private long _Quota = 0;
        [DataMember(Order = 3)]
        public long Quota { get { return _Quota; } set { _Quota = value; } }
        private long _Used = 0;
        [DataMember(Order = 4)]
        public long Used { get { return _Used; } set { _Used = value; } }
        private long _TotalFile = 0;
        [DataMember(Order = 5)]
        public long TotalFile { get { return _TotalFile; } set { _TotalFile = value; } }
        private long _TotalDir = 0;
        [DataMember(Order = 6)]
        public long TotalDir { get { return _TotalDir; } set { _TotalDir = value; } }

        private long _DomainQuota = 0;
        [DataMember(Order = 7)]
        public long DomainQuota { get { return _DomainQuota; } set { _DomainQuota = value; } }
        private long _DomainUsed = 0;
        [DataMember(Order = 8)]
        public long DomainUsed { get { return _DomainUsed; } set { _DomainUsed = value; } }
        private bool _isAdmin = false;
        [DataMember(Order = 9)]
        public bool IsRootAdmin { get { return _isAdmin; } set { _isAdmin = value; } }
        private Guid _DomainId = Guid.Empty;
        [DataMember(Order = 10)]
        public Guid DomainId { get { return _DomainId; } set { _DomainId = value; } }

        private long _domainver = 0;
        [DataMember(Order = 11)]
        public long DomainChangeVer { get { return _domainver; } set { _domainver = value; } }

        private long _selfver = 0;
        [DataMember(Order=12)]
        public long SelfChangeVer { get { return _selfver; } set { _selfver = value; } }


        private String _selffullname = "";
        [DataMember(Order = 13)]
        public String Fullname { get { return _selffullname; } set { _selffullname = value; } }

        private String _selfemail = "";
        [DataMember(Order = 14)]
        public String Email { get { return _selfemail; } set { _selfemail = value; } }


        private bool _isDeletd = false;
        [DataMember(Order = 15)]
        public bool IsDeletd { get { return _isDeletd; } set { _isDeletd = value; } }
    }

    /// <summary>
    /// A name/value pair with an optional Guid and a last-access time. The last-access time is set
    /// to the local time when the pair is constructed.
    /// </summary>
    [DataContract(Namespace = "")]
    public class NamedValue
    {
        private String _name = "";
        [DataMember(Order = 0)]
        public String Name { get { return _name; } set { _name = value; } }

        private String _value = "";
        [DataMember(Order = 1)]
        public String Value { get { return _value; } set { _value = value; } }

        private Guid _guid = Guid.Empty;
        [DataMember(Order = 2)]
        public Guid NvGuid { get { return _guid; } set { _guid = value; } }

        private DateTime _lastaccess = DateTime.Now;
        [DataMember(Order = 3)]
        public DateTime LastAccessTime { get { return _lastaccess; } set { _lastaccess = value; } }
    }

    /// <summary>
    /// Its UserGuid uses Order 3 like the base class's LastAccessTime, which causes no clash
    /// because the base members are written first.
    /// </summary>
    [DataContract(Namespace = "")]
    public class NamedValueWithOwner : NamedValue
    {
        private Guid _userguid;
        [DataMember(Order = 3)]
        public Guid UserGuid { get { return _userguid; } set { _userguid = value; } }
    }

    /// <summary>
    /// MetaList starts null rather than as an empty list, so a reader should check both it and
    /// Empty.
    /// </summary>
    [DataContract(Namespace = "")]
    public class MetaResult : Result
    {
        private List<NamedValue> _meta = null;
        [DataMember(Order = 3)]
        public List<NamedValue> MetaList { get { return _meta; } set { _meta = value; } }

        private bool _empty = false; //tell us whether the returned list is empty or not
        [DataMember(Order = 4)]
        public bool Empty { get { return _empty; } set { _empty = value; } }
    }

    [DataContract(Namespace = "")]
    public class FolderAclResult : Result
    {
        private user.FolderACL _meta = null;
        [DataMember(Order = 3)]
        public user.FolderACL MetaList { get { return _meta; } set { _meta = value; } }

    }


    [DataContract(Namespace = "")]
    public class PeerShareResult : Result
    {
        private List<PeerShare> _meta = null;
        [DataMember(Order = 3)]
        public List<PeerShare> ShareList { get { return _meta; } set { _meta = value; } }
    }

    [DataContract(Namespace = "")]
    public class ShareResult : Result
    {
        private List<Share> _meta = null;
        [DataMember(Order = 3)]
        public List<Share> ShareList { get { return _meta; } set { _meta = value; } }
    }

    [DataContract(Namespace = "")]
    public class PeerReceivedResult : Result
    {
        private List<PeerShareReceived> _meta = null;
        [DataMember(Order = 3)]
        public List<PeerShareReceived> ACLList { get { return _meta; } set { _meta = value; } }
    }

    [DataContract(Namespace = "")]
    public class PeerACLResult : Result
    {
        PeerShare _ShareObject = null;
        [DataMember(Order = 2)]
        public PeerShare ShareObject { get { return _ShareObject; } set { _ShareObject = value; } }


        private List<PeerShareACL> _meta = null;
        /// <summary>
        /// Both members use Order 2, so alphabetical ordering writes ACLList before ShareObject.
        /// </summary>
        [DataMember(Order = 2)]
        public List<PeerShareACL> ACLList { get { return _meta; } set { _meta = value; } }
    }

    [DataContract(Namespace = "")]
    public class ACLResult : Result
    {
        private List<ShareACL> _meta = null;
        [DataMember(Order = 3)]
        public List<ShareACL> ACLList { get { return _meta; } set { _meta = value; } }
    }

    [DataContract(Namespace = "")]
    public class TallanorGroupResult : Result
    {
        private TallanorGroup _g = null;
        [DataMember(Order = 3)]
        public TallanorGroup Group { get { return _g; } set { _g = value; } }
    }

    public class RegisterAdminResult : Result
    {
        private Guid _domainid = Guid.Empty;
        [DataMember(Order=3)]
        public Guid DomainGuid { get { return _domainid; } set { _domainid = value; } }
    }


    /// <summary>
    /// A user email with an optional list of attributes. Attributes stays null until the first
    /// AddAttribute call or an explicit assignment.
    /// </summary>
    [DataContract(Namespace = "")]
    public class DomainUser
    {
        private String _email;
        [DataMember(Order = 0)]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        private List<NamedValue> _attribute;
        [DataMember(Order = 1)]
        public List<NamedValue> Attributes
        {
            set { _attribute = value; }
            get { return _attribute; }
        }

        public DomainUser()
        {
            _email = "";
            _attribute = null;
        }
        /// <summary>
        /// Wraps the name and value in a NamedValue, which gets a Guid.Empty id and the current
        /// time, and appends it. On the first call the list is created inside lock(this), and the
        /// Add runs after the lock is released.
        /// </summary>
        public void AddAttribute(String name, String value)
        {
            NamedValue nv = new NamedValue();
            nv.Name = name;
            nv.Value = value;
            lock (this)
            {
                if (_attribute == null)
                {
                    _attribute = new List<NamedValue>();
                }
            }
            _attribute.Add(nv);
        }
    }

    /// <summary>
    /// A file-system event with its origin user, time, operation type, target and description. The
    /// public fields hold the data, and the M-prefixed properties expose them with DataMember
    /// orders.
    /// </summary>
    public class FileSysNotification
    {
        public string OrigUserId;
        public DateTime TimeStamp = DateTime.Now;
        public FileSysOperationType OpType;
        public string Target = "";
        public string Desc = "";
        public Guid OrigUserGuid = Guid.Empty;
        /// <summary>
        /// Set from DateTime.Now.ToFileTime(), the count of 100-nanosecond intervals since
        /// 1601-01-01 UTC. It reads the clock separately from TimeStamp, so the two can differ
        /// slightly.
        /// </summary>
        public long Index = DateTime.Now.ToFileTime();

        [DataMember(Order = 0)]
        public string MOrigUserId { get { return OrigUserId; } set { OrigUserId = value; } }
        /// <summary>
        /// Formats TimeStamp with the current culture's ToString(). It has no setter, so this text
        /// cannot be assigned back.
        /// </summary>
        [DataMember(Order = 1)]
        public string MTimeStamp { get { return TimeStamp.ToString(); } }
        [DataMember(Order = 2)]
        public FileSysOperationType MOpType { get { return OpType; } set { OpType = value; } }
        [DataMember(Order = 3)]
        public string MTarget { get { return Target; } set { Target = value; } }
        [DataMember(Order = 4)]
        public string MDesc { get { return Desc; } set { Desc = value; } }
        [DataMember(Order = 5)]
        public Guid MOrigUserGuid { get { return OrigUserGuid; } set { OrigUserGuid = value; } }
        [DataMember(Order=6)]
        public long MIndex { get { return Index; } set { Index = value; } }

    }

    /// <summary>
    /// Holds a folder location, a permission string and a list of FolderACL entries in public
    /// fields. Location and FolderPerms are exposed as properties, and both carry Order 0.
    /// </summary>
    public class FolderAcls
    {
        [DataMember(Order = 0)]
        public String Location { get { return m_Location; } set { m_Location = value; } }


        [DataMember(Order = 0)]
        public String FolderPerms { get { return m_PemStr; } set { m_PemStr = value; } }

        public String m_Location = "";
        /// <summary>
        /// Starts null and has no property wrapper, so it appears only through direct field access.
        /// </summary>
        public List<FolderACL> m_Acls = null;
        public String m_PemStr = null;
    }
}
