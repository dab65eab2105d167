/*
 * Starts the process as a Windows service host, passing one Service instance to ServiceBase.Run,
 * which blocks until the service stops.
 */
using System.ServiceProcess;
using System.Timers;

namespace Talrodex.Core
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Service()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
