/*
 * Process entry point that registers a single JALSAVEL instance with the Windows service control
 * manager.
 */
using System.ServiceProcess;

namespace jalsavel
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new JALSAVEL()
            };
            // Blocks until every listed service has stopped.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
