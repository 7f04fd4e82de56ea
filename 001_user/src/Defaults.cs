namespace user
{
    /// <summary>Names of the portal's cookies.</summary>
    public static class DefaultCookie
    {
        public const string Token = "y-glad-token";
        public const string State = "y-glad-state";
        public const string GoogleCookieStorageCounter = "y-glad-gcsc";
        public const string HPCloudStorageCounter = "y-glad-hpsc";
    }

    /// <summary>Purposes of the system tokens one service hands another (AccessTicket.GetSystemToken).</summary>
    public static class DefaultTokens
    {
        public const string UserRegisterAdminToken = "user_registeradmin";
        public const string InitStorageToken = "initstorage";
    }

    public static class DefaultConfig
    {
        /// <summary>The application setting naming the default storage endpoint.</summary>
        public const string DefaultStorage = "DefaultStorage";
    }

    /// <summary>Tags of the user meta records (UserMgmtLib.User_PutMeta).</summary>
    public static class WSResourceType
    {
        public const string ServiceStorage = "service_storage";
    }

    /// <summary>The desktop product (Tallanor Cloud Desktop, product type GCD) and its editions.</summary>
    public static class TallanorCloudDesktop
    {
        public const string ProductType = "GCD";

        public static class ProductEdition
        {
            public const user.ProductEdition Free = user.ProductEdition.Free;
            public const user.ProductEdition Pro = user.ProductEdition.Pro;
            public const user.ProductEdition Premium = user.ProductEdition.Premium;
        }
    }

    /// <summary>The enterprise (team) product, product type GCLOUD.</summary>
    public static class TallanorCloudEnterprise
    {
        public const string ProductType = "GCLOUD";
    }
}
