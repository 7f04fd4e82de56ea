using System;
using System.Data.Linq.Mapping;

namespace user
{
    /// <summary>dbo.xaf_Resellers (021's reseller pages sign in and edit through it).</summary>
    [Table(Name = "dbo.xaf_Resellers")]
    public class xaf_Reseller
    {
        /// <summary>
        /// LINQ to SQL uses the primary key to find the row on update or delete. An entity mapped
        /// without one cannot be updated or deleted.
        /// </summary>
        [Column(IsPrimaryKey = true)] public Guid CompanyId { get; set; }
        /// <summary>
        /// A [Column] with no Name maps to the column named like the property.
        /// </summary>
        [Column] public string CompanyName { get; set; }
        [Column] public string ContactName { get; set; }
        [Column] public string Address1 { get; set; }
        [Column] public string Address2 { get; set; }
        [Column] public string City { get; set; }
        [Column] public string State { get; set; }
        [Column] public string ZipCode { get; set; }
        [Column] public string Country { get; set; }
        [Column] public string Phone { get; set; }
        [Column] public string Fax { get; set; }
        [Column] public string Url { get; set; }
        [Column] public string Email { get; set; }
        [Column] public string EmailLowerCase { get; set; }
        [Column] public string Password { get; set; }
        /// <summary>
        /// These are non-nullable types, so a NULL in the column fails when the row is read.
        /// </summary>
        [Column] public DateTime CreateDate { get; set; }
        [Column] public bool IsApproved { get; set; }
        [Column] public int ResellerLevel { get; set; }
        [Column] public int UserLine { get; set; }
        [Column] public int StorageLine { get; set; }
    }

    /// <summary>dbo.xaf_NamedValues, as the reseller context maps it.</summary>
    [Table(Name = "dbo.xaf_NamedValues")]
    public class xaf_NamedValue
    {
        /// <summary>
        /// NvGuid alone is the key, so one user may hold several rows with the same Name and Tag.
        /// </summary>
        [Column(IsPrimaryKey = true)] public Guid NvGuid { get; set; }
        [Column] public Guid UserGuid { get; set; }
        [Column] public string Name { get; set; }
        [Column] public string Value { get; set; }
        [Column] public string Tag { get; set; }
        [Column] public DateTime LastAccessTime { get; set; }
    }

    /// <summary>dbo.xaf_Quotas, as the reseller context maps it.</summary>
    [Table(Name = "dbo.xaf_Quotas")]
    public class xaf_Quota
    {
        [Column(IsPrimaryKey = true)] public Guid UserGuid { get; set; }
        [Column] public long Quota { get; set; }
        [Column] public long Used { get; set; }
        [Column] public long TotalFile { get; set; }
        [Column] public long TotalDir { get; set; }
    }
}
