using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RTKBase.Tests
{
    /// <summary>
    /// A real NTRIP caster on loopback: rtklib's str2str in ntripc mode, relaying what Feed writes into its input.
    /// </summary>
    sealed class Str2StrCaster : IDisposable
    {
        public const string User = "rover", Password = "secret", MountPoint = "RTCM32_GGB";

        readonly Process _process;
        readonly TcpClient _input = new TcpClient();

        public int Port { get; } = FreePort();

        public Str2StrCaster()
        {
            int inputPort = FreePort();
            var start = new ProcessStartInfo("str2str") { RedirectStandardError = true };
            start.ArgumentList.Add("-in");
            start.ArgumentList.Add($"tcpsvr://:{inputPort}");
            start.ArgumentList.Add("-out");
            start.ArgumentList.Add($"ntripc://{User}:{Password}@:{Port}/{MountPoint}:RTCM 3.2;RTCM 3.2;1004(1),1005(10),1077;2;GPS+BDS;NET;CHN;31.00;121.00;1;0;sNTRIP;none;B;N;2400");
            _process = Process.Start(start);
            _process.ErrorDataReceived += delegate { };
            _process.BeginErrorReadLine();
            for (int i = 0; !_input.Connected; i++)
            {
                try
                {
                    _input.Connect(IPAddress.Loopback, inputPort);
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
            // str2str takes up its input connection late: give it time before the first frame.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// One frame per write, with a pause after it, so the client reads it as one frame.
        /// </summary>
        public void Feed(byte[] frame)
        {
            _input.GetStream().Write(frame, 0, frame.Length);
            Thread.Sleep(300);
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _input.Dispose();
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
