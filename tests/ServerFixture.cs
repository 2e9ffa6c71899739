/*
 * Starts the device process and the service host under Mono and keeps them running for the tests
 * of the "Server" collection, and supplies ServiceClient, a raw duplex WCF client that queues
 * every callback. Start launches each exe, waits for its ready line on standard output and tracks
 * the process; Stop ends one through standard input, and Dispose kills any still tracked. Both the
 * fixture and every ServiceClient wait SETTLE_MS before talking to the host. The exe paths come
 * from the solution root and the build configuration of the test assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Service.WCF;
using Xunit;

namespace ThyroTests
{
    /// <summary>Starts the device stand-in and the service host as a user does (mono ThyroDevice.exe, mono ThyroService.exe).</summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string ADDRESS = "net.tcp://localhost:8550/ThyroServiceLibrary";
        public const int SETTLE_MS = 1000; // Mono's net.tcp listener can lose a client that connects while the host still ends the last session (README)
        /// <summary>
        /// Computed once per process, before any exe path is built.
        /// </summary>
        public static readonly string s_strRoot = FindRoot();
        private readonly List<Process> m_listProcess = new List<Process>();
        public Process oHost;

        public ServerFixture()
        {
            StartDevice();
            StartHost();
            // Mono's callback formatter fills its serializer cache without a lock: the first callback goes alone
            using (ServiceClient oClient = new ServiceClient())
            {
                Assert.Equal(0u, oClient.oService.DoOrder("1", null, (byte)OrderCode.SetVersion));
                oClient.WaitFor(InformationTyp.RemovePort);
            }
        }

        private static string Configuration()
        {
            // Takes the directory above the base directory: from ".../bin/Debug/net48/" the
            // trimmed path's parent is ".../bin/Debug", so this returns "Debug".
            return Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Walks up from the base directory until it finds Thyro.sln; at the filesystem root
        /// GetDirectoryName returns null and Path.Combine then throws.
        /// </summary>
        private static string FindRoot()
        {
            string strDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            while (!File.Exists(Path.Combine(strDir, "Thyro.sln")))
            {
                strDir = Path.GetDirectoryName(strDir);
            }
            return strDir;
        }

        public Process StartDevice(string strArgs = "")
        {
            return Start(Path.Combine(s_strRoot, "stubs", "ThyroDevice", "bin", Configuration(), "net48", "ThyroDevice.exe"), "Thyro device stand-in at", strArgs);
        }

        public Process StartHost()
        {
            // oHost is replaced on every start, so after a restart it refers to the new host
            // process.
            oHost = Start(Path.Combine(s_strRoot, "001_source", "ThyroService", "bin", Configuration(), "net48", "ThyroService.exe"), "ThyroService runs at");
            return oHost;
        }

        private Process Start(string strExe, string strReady, string strArgs = "")
        {
            // The exe path is quoted so spaces in it survive; standard input is redirected for
            // Stop and output for the ready check.
            ProcessStartInfo oInfo = new ProcessStartInfo("mono", "\"" + strExe + "\" " + strArgs)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(strExe)
            };
            oInfo.EnvironmentVariables["TZ"] = "Europe/Berlin"; // a host whose local time is not UTC, as most users' are
            Process oProcess = Process.Start(oInfo);
            string strLine;
            // Reads output until a line starts with the ready prefix; if the process exits first
            // the stream ends, strLine is null and the assertion fails.
            while ((strLine = oProcess.StandardOutput.ReadLine()) != null && !strLine.StartsWith(strReady))
            {
            }
            Assert.NotNull(strLine);
            // Only processes that reported ready are tracked for Stop and Dispose.
            m_listProcess.Add(oProcess);
            return oProcess;
        }

        public void Stop(Process oProcess)
        {
            // An empty line on standard input asks the process to end; after 5 s it is killed, and
            // it is then untracked so Dispose does not touch it.
            oProcess.StandardInput.WriteLine();
            if (!oProcess.WaitForExit(5000))
            {
                oProcess.Kill();
            }
            m_listProcess.Remove(oProcess);
        }

        public void Dispose()
        {
            foreach (Process oProcess in m_listProcess)
            {
                // Kill throws InvalidOperationException for a process that has already exited;
                // that is ignored so the rest are still killed.
                try { oProcess.Kill(); } catch (InvalidOperationException) { }
            }
        }
    }

    /// <summary>A WCF duplex client of the host with its own callback object.</summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ServiceClient : IThyroServiceCallback, IDisposable
    {
        public readonly BlockingCollection<Information> listInfo = new BlockingCollection<Information>();
        public readonly IThyroService oService;
        private readonly DuplexChannelFactory<IThyroService> m_oFactory;

        public ServiceClient()
        {
            // Waits SETTLE_MS before creating the channel, for the same reason as Connect in the
            // client tests.
            Thread.Sleep(ServerFixture.SETTLE_MS);
            m_oFactory = new DuplexChannelFactory<IThyroService>(new InstanceContext(this), new NetTcpBinding(), new EndpointAddress(ServerFixture.ADDRESS));
            oService = m_oFactory.CreateChannel();
        }

        [OperationBehavior]
        public void NewInfo(Information oInfo)
        {
            listInfo.Add(oInfo);
        }

        /// <summary>Waits for the first information that matches.</summary>
        public Information WaitFor(Func<Information, bool> oMatch, int nSeconds = 30, [System.Runtime.CompilerServices.CallerLineNumber] int nLine = 0)
        {
            // Each take waits only for the remaining time, clamped to 0 because TryTake rejects
            // negative timeouts other than -1.
            DateTime oEnd = DateTime.Now.AddSeconds(nSeconds);
            Information oInfo;
            while (listInfo.TryTake(out oInfo, Math.Max(0, (int)(oEnd - DateTime.Now).TotalMilliseconds)))
            {
                // Information that does not match is taken out and dropped, so a later WaitFor
                // cannot see it.
                if (oMatch(oInfo))
                {
                    return oInfo;
                }
            }
            throw new TimeoutException("information not received, line " + nLine);
        }

        public Information WaitFor(InformationTyp oTyp, int nSeconds = 30, [System.Runtime.CompilerServices.CallerLineNumber] int nLine = 0)
        {
            return WaitFor(e => e.m_unInfoTyp == (uint)oTyp, nSeconds, nLine);
        }

        /// <summary>Opens the telegram gate and asks for the stand-in at the address (default 127.0.0.1).</summary>
        public void ConnectDevice(string strAddress = "127.0.0.1")
        {
            // The three orders go in this order: set version, open continuous telegrams, then
            // probe the address.
            Assert.Equal(0u, oService.DoOrder("1", null, (byte)OrderCode.SetVersion));
            Assert.Equal(0u, oService.DoOrder("", null, (byte)OrderCode.ContinuousTelegramm));
            Assert.Equal(0u, oService.DoOrder(strAddress, null, (byte)OrderCode.CheckIPAddress));
        }

        public void Dispose()
        {
            ((ICommunicationObject)oService).Abort();
            m_oFactory.Abort();
        }
    }
}
