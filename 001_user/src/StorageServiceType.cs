namespace user
{
    /// <summary>
    /// The ServiceType a storage service writes into the descriptors it signs up (007 and 011): the main
    /// storage role, as every other sign-up writes it.
    /// </summary>
    public enum STORAGESERVICETYPE { OpenStack = Common.ServiceType_Main };
}
