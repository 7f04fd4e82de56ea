using System.Configuration;

namespace user
{
    /// <summary>Settings of the shared library read from the application's config file.</summary>
    public static class Config
    {
        /// <summary>
        /// The user database, connectionStrings entry "userConnectionString1" (the one 021's reseller
        /// context reads), handed to the LINQ to SQL contexts.
        /// </summary>
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["userConnectionString1"].ConnectionString; }
        }
    }
}
