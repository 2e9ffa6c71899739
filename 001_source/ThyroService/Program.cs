/*
 * Hosts the WCF service type in a console process. Opening the host builds the endpoints from the
 * configuration, and each endpoint address is printed. The service then runs until Enter is
 * pressed, and the host gets two seconds to close before the using block disposes it.
 */
using System;
using System.ServiceModel;

namespace ThyroService
{
    /// @brief Konsolenprogramm, das den ThyroService (WCF) nach seiner App.config bereitstellt.
    internal static class Program
    {
        private static void Main(string[] astrArgs)
        {
            using (ServiceHost oServiceHost = new ServiceHost(typeof(ThyroServiceLibrary.Service.WCF.ThyroService)))
            {
                oServiceHost.Open();
                foreach (System.ServiceModel.Description.ServiceEndpoint oEndpoint in oServiceHost.Description.Endpoints)
                {
                    Console.WriteLine("ThyroService runs at " + oEndpoint.Address);
                }
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
                oServiceHost.Close(TimeSpan.FromSeconds(2));
            }
        }
    }
}
