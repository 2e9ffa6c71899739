/*
 * Runs the client library from connect to disconnect. It connects to the server on port 8550,
 * starts continuous telegrams and an address check, then polls the model until the device and its
 * first parameter groups have arrived. It prints the locations and every parameter, reads one
 * parameter, writes its cached value plus one, reads it again, saves the device to an XML file and
 * disconnects. The exit code is 1 when the server connection fails, 2 when no device appears, and
 * 0 otherwise.
 */
using System;
using System.Threading;
using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.Model;

namespace ThyroExample
{
    /// <summary>
    /// Example of ModelAccess: connects to the Thyro service, finds the device at an IP address,
    /// prints what it holds, reads and writes one parameter and disconnects.
    ///   ThyroExample.exe [device address] [server address]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] astrArgs)
        {
            string strDevice = astrArgs.Length > 0 ? astrArgs[0] : "127.0.0.1";
            string strServer = astrArgs.Length > 1 ? astrArgs[1] : "localhost";
            ModelAccess oModelAccess = new ModelAccess();
            oModelAccess.SetUseConfigFromFile(true);
            ReturnCode rc = oModelAccess.ConnectServer(strServer, 8550);
            Console.WriteLine("ConnectServer: " + rc);
            if (rc != ReturnCode.OK)
            {
                return 1;
            }
            oModelAccess.DoOrder("", new Link(), OrderCode.ContinuousTelegramm);
            oModelAccess.DoOrder(strDevice, new Link(), OrderCode.CheckIPAddress);

            // wait until the device and its parameters have arrived
            Device oDevice = null;
            // Waits up to 300 * 100 ms = 30 s and stops early once the device, its first
            // sub-device and at least one group are present.
            for (int i = 0; i < 300 && (oDevice == null || oDevice.oFirstSubDevice == null || oDevice.oFirstSubDevice.listGroupParamAssembly.Count == 0); i++)
            {
                Thread.Sleep(100);
                oDevice = oModelAccess.GetDevice(strDevice);
            }
            // A device whose groups did not arrive in time still passes this check, because only
            // the device and its sub-device are tested.
            if (oDevice == null || oDevice.oFirstSubDevice == null)
            {
                Console.WriteLine("No device at " + strDevice);
                oModelAccess.DisconnectServer();
                return 2;
            }
            Thread.Sleep(1000);

            foreach (Location oLocation in oModelAccess.GetLocationList().listLocation)
            {
                Console.WriteLine("Location " + oLocation.strLocation + " (" + oLocation.oLocationType + ")");
            }
            SubDevice oSubDevice = oDevice.oFirstSubDevice;
            Console.WriteLine("Device " + System.Text.Encoding.ASCII.GetString(oDevice.aucDeviceNumber) + ", sub-device " + oSubDevice.strInstanceName);
            foreach (GroupParamAssembly oGroup in oSubDevice.listGroupParamAssembly)
            {
                foreach (ParamAssembly oAssembly in oGroup.listParamAssembly)
                {
                    foreach (Param oParam in oAssembly.listParam)
                    {
                        Console.WriteLine("  " + oParam.oLink.GetString() + " " + oParam.strSymbol + " = " + oParam.ValueToStringConverter());
                    }
                }
            }

            Link oLink = new Link(oSubDevice.oLink, "x_x_1_0_3");
            ReturnReadParamValue(oModelAccess, strDevice, oLink);
            // The new value comes from the cached model, not from the read just before it, and the
            // cast in the write call cuts it to 32 bits.
            ulong ulNew = oModelAccess.GetParam(strDevice, oLink).ulValue + 1;
            Console.WriteLine("WriteParam " + oLink.GetString() + " = " + ulNew + ": " + oModelAccess.WriteParam(strDevice, oLink, (uint)ulNew));
            ReturnReadParamValue(oModelAccess, strDevice, oLink);

            string strFile = System.IO.Path.GetFullPath("ThyroDevice.xml");
            Console.WriteLine("SaveAs " + strFile + ": " + oModelAccess.SaveAs(strDevice, new Link(), strFile));

            oModelAccess.DisconnectServer();
            Console.WriteLine("Disconnected");
            return 0;
        }

        private static void ReturnReadParamValue(ModelAccess oModelAccess, string strDevice, Link oLink)
        {
            ThyroWCFLibrary.ThyroServiceReference.ReturnReadParam oRead = oModelAccess.ReadParam(strDevice, oLink);
            Console.WriteLine("ReadParam " + oLink.GetString() + ": " + (ReturnCode)oRead.m_unRC + ", value " + oRead.m_ulValue);
        }
    }
}
