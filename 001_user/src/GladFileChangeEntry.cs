using System;

namespace user
{
    /// <summary>One line of a change log (only the members the file panel reads).</summary>
    public class GladFileChangeEntry
    {
        public string Action { get; set; }
        public string FileName { get; set; }
        public string ResolvedFileName { get; set; }
        public string Trace { get; set; }
        public string TraceTime { get; set; }
        public string UserEmail { get; set; }
        public string UserId { get; set; }
        public string AbbrevName { get; set; }
    }
}
