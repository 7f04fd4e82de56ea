/*
 * Defines result wrappers for quota queries and the QuotaActivity record they carry. Each record
 * is tied to one user Guid and path, and pairs an older size and its timestamp with a newer size
 * and its timestamp. QuotaGuidsResult returns a list of Guids, and QuotaActivityResult returns a
 * list of activities plus a DeltaSize value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace user
{
    public class QuotaGuidsResult : Result
    {
        /// <summary>
        /// Starts as an empty list, so a fresh result can be appended to without a null check. The
        /// setter can still replace it with null.
        /// </summary>
        List<Guid> _guids = new List<Guid>();

        public List<Guid> Guids
        {
            get { return _guids; }
            set { _guids = value; }
        }

        public QuotaGuidsResult() { }
    }

    public class QuotaActivityResult : Result
    {
        /// <summary>
        /// Starts empty for the same reason. DeltaSize is a separate stored value: nothing here
        /// derives it from the activities.
        /// </summary>
        List<QuotaActivity> _activities = new List<QuotaActivity>();
        long _delta;

        public List<QuotaActivity> Activities
        {
            get { return _activities; }
            set { _activities = value; }
        }

        public long DeltaSize
        {
            get { return _delta; }
            set { _delta = value; }
        }


        public QuotaActivityResult() { }
    }

    /// <summary>
    /// Sizes are longs, so byte counts beyond the int range fit. Each size keeps its own DateTime
    /// instead of one shared timestamp.
    /// </summary>
    [DataContract(Namespace = "")]
    public class QuotaActivity
    {
        Guid _guid;
        string _path;
        long _oldsize;
        long _newsize;
        DateTime _oldsizedate;
        DateTime _newsizedate;

        [DataMember(Order = 0)]
        public Guid UserGuid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [DataMember(Order = 1)]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        [DataMember(Order = 2)]
        public long OldSize
        {
            get { return _oldsize; }
            set { _oldsize = value; }
        }

        [DataMember(Order = 3)]
        public DateTime OldSizeDate
        {
            get { return _oldsizedate; }
            set { _oldsizedate = value; }
        }

        [DataMember(Order = 4)]
        public long NewSize
        {
            get { return _newsize; }
            set { _newsize = value; }
        }

        [DataMember(Order = 5)]
        public DateTime NewSizeDate
        {
            get { return _newsizedate; }
            set { _newsizedate = value; }
        }
    }
}
