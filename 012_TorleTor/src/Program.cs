using System.ServiceProcess;

namespace TorleTor
{
    static class Program
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1() 
			};
            // Blocks until the services stop; it works only when launched by the service control
            // manager.
            ServiceBase.Run(ServicesToRun);
        }

    }
}
