/*
 * Entry point that hands a single MsgToSIServer instance to the service control manager through
 * ServiceBase.Run.
 */
using System.ServiceProcess;

namespace IxviTra.Adapter.MsgToSIServer
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] 
            { 
                new MsgToSIServer() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
