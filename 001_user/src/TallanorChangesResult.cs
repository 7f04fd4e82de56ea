using System;
using System.Collections.Generic;

namespace user
{
    /// <summary>A file's recent changes, newest first.</summary>
    public class TallanorChangesResult : Result
    {
        public List<GladFileChangeEntry> Changes { get; set; }
    }
}
