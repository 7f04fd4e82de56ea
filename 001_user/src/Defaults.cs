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
}
