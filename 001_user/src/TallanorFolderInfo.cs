using System;
using System.Runtime.Serialization;

namespace user
{
    /// <summary>The caller's rights on a file or folder.</summary>
    [DataContract(Namespace = "")]
    public class TallanorFolderInfo : Result
    {
        [DataMember(Order = 3)]
        public bool CanRead { get; set; }
        [DataMember(Order = 4)]
        public bool CanShare { get; set; }
    }
}
