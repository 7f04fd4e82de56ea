namespace user
{
    /// <summary>How an account was sold; stored as its number in the ResaleType account info.</summary>
    public enum ResaleType { ResellerDirect, ResellerShortLink, RESALETYPE_EXPIRE };

    /// <summary>The kind of a reseller sale record.</summary>
    public enum Sale_Type { SALE_DIRECT, SALE_UPGRADE };

    /// <summary>The ServiceType of a storage descriptor.</summary>
    public enum StorageType { STORAGETYPE_FILESYSTEM };
}
