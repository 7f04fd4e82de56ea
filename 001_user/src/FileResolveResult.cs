using System;
using System.Runtime.Serialization;

namespace user
{
    /// <summary>What a path resolves to: the owner of the storage it lives in and the path there.</summary>
    [DataContract(Namespace = "")]
    public class FileResolveResult : Result
    {
        [DataMember(Order = 3)]
        public FileSysObjectType ObjetcType { get; set; }
        [DataMember(Order = 4)]
        public Guid UserId { get; set; }
        [DataMember(Order = 5)]
        public Guid DomainId { get; set; }
        [DataMember(Order = 6)]
        public string RelPath { get; set; }
        [DataMember(Order = 7)]
        public string ResolvedPath { get; set; }
    }

    public enum FileSysObjectType
    {
        File, Folder, Email
    }
}
