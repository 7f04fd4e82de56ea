using System;

namespace user
{
    /// <summary>
    /// One row of dbo.xaf_Users as DB reads it, with the user's own quota row (zero when none).
    /// </summary>
    public class DBUser
    {
        public Guid UserGuid { get; set; }
        public Guid DomainId { get; set; }
        public string EmailLowerCase { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Description { get; set; }
        public string AssignedServer { get; set; }
        public bool IsRootAdmin { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsActivated { get; set; }
        public DateTime LastVisit { get; set; }
        public DateTime Created { get; set; }
        public long Quota { get; set; }
        public long QuotaUsed { get; set; }
    }
}
