using System.Web.Util;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Enterprise.Tests
{
    static class TestSetup
    {
        // Mono's first HttpUtility encode reads the encoder from the web configuration, which swaps
        // the test domain's App.config out (its settings and connection strings then read as empty).
        // Setting the encoder first leaves App.config in force.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Run()
        {
            HttpEncoder.Current = new HttpEncoder();
        }
    }
}
