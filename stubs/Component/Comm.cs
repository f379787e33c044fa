// Stand-in for the host library's Component.Comm (the maker's, can't be had here): a TCP client and a serial
// port behind one adapter, each read handed on from a background reader.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Component.Comm
{
    public delegate void ReceivedHandler(CommAdapter sender, byte[] data, int count);

    public abstract class CommAdapter
    {
        Stream _stream;

        /// <summary>
        /// Raised on the reader thread with an array of exactly count bytes.
        /// </summary>
        public event ReceivedHandler ReceivedEvent;

        public bool IsOpened { get; private set; }

        protected abstract Stream OpenStream();

        protected abstract void CloseStream();

        public bool Open()
        {
            try
            {
                _stream = OpenStream();
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is UnauthorizedAccessException)
            {
                Trace.WriteLine(e.Message);
                return false;
            }
            IsOpened = true;
            new Thread(ReadLoop) { IsBackground = true }.Start();
            return true;
        }

        public void Close()
        {
            IsOpened = false;
            CloseStream();
        }

        public void Write(byte[] data, int offset, int count)
        {
            _stream.Write(data, offset, count);
        }

        public void Write(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            Write(data, 0, data.Length);
        }

        void ReadLoop()
        {
            var buf = new byte[4096];
            try
            {
                int count;
                while ((count = _stream.Read(buf, 0, buf.Length)) > 0)
                {
                    ReceivedEvent?.Invoke(this, buf.AsSpan(0, count).ToArray(), count);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is OperationCanceledException)
            {
            }
            IsOpened = false;
        }
    }

    public class TcpAdapter : CommAdapter
    {
        readonly string _localIp, _server;
        readonly int _port;
        TcpClient _client;

        /// <param name="localIp">null, or the local address the connection is bound to</param>
        public TcpAdapter(string localIp, string server, int port)
        {
            _localIp = localIp;
            _server = server;
            _port = port;
        }

        protected override Stream OpenStream()
        {
            _client = _localIp == null ? new TcpClient() : new TcpClient(new IPEndPoint(IPAddress.Parse(_localIp), 0));
            _client.Connect(_server, _port);
            return _client.GetStream();
        }

        protected override void CloseStream()
        {
            _client?.Dispose();
        }
    }

    public class UartAdapter : CommAdapter
    {
        readonly SerialPort _port;

        public UartAdapter(SerialPort port)
        {
            _port = port;
        }

        public static string[] PortNames => SerialPort.GetPortNames();

        protected override Stream OpenStream()
        {
            _port.Open();
            return _port.BaseStream;
        }

        protected override void CloseStream()
        {
            _port.Close();
        }
    }

    public static class CommFactory
    {
        /// <summary>
        /// "TCPC:server:port", "TCPC:localIp:server:port", or a serial port as
        /// "port:baud:parity:dataBits:stopBits:flow:DTR"; null when the text fits none of them.
        /// </summary>
        public static CommAdapter Create(string text)
        {
            var parts = text.Split(':');
            try
            {
                if (parts[0] == "TCPC" && parts.Length == 3)
                    return new TcpAdapter(null, parts[1], int.Parse(parts[2]));
                if (parts[0] == "TCPC" && parts.Length == 4)
                    return new TcpAdapter(parts[1], parts[2], int.Parse(parts[3]));
                if (parts.Length == 7)
                    return new UartAdapter(new SerialPort(parts[0], int.Parse(parts[1]), Enum.Parse<Parity>(parts[2], true),
                                                          int.Parse(parts[3]), (StopBits)int.Parse(parts[4]))
                    {
                        Handshake = Enum.Parse<Handshake>(parts[5], true),
                        DtrEnable = parts[6] == "DTR"
                    });
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                Trace.WriteLine(e.Message);
            }
            return null;
        }
    }
}
