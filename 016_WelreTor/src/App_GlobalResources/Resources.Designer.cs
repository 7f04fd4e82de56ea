namespace Resources
{
    /// <summary>The portal's global strings (App_GlobalResources/Resources.resx, embedded in WelreTor.dll).</summary>
    internal class Resources
    {
        static readonly System.Resources.ResourceManager ResourceManager =
            new System.Resources.ResourceManager("Resources.Resources", typeof(Resources).Assembly);

        internal static string DeviceWippingTaskIsScheduled
        {
            get { return ResourceManager.GetString("DeviceWippingTaskIsScheduled", System.Threading.Thread.CurrentThread.CurrentUICulture); }
        }
    }
}
