/*
 * Talks to an NTRIP caster over a TCP link that CommFactory builds from a TCPC command string,
 * working first in a request/reply mode and then in a streaming mode. Until RequestRtcmData
 * succeeds, incoming bytes are appended under _rcvLock to a growing shared buffer, and
 * SentAndReceive polls that buffer to build a text reply. After it succeeds, _isRtcmReady routes
 * each received chunk straight to ReceivedEvent. GetMountpoint fetches and parses the source
 * table, and RequestRtcmData authenticates on a mountpoint and then sends a GGA position sentence;
 * both open the link before writing.
 */
using Component.GIS;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Component.Comm;
using System.Collections.Generic;

namespace RTKBase.Ntrip
{
    class NtripClient
    {
        private readonly string _user, _password;
        private CommAdapter _commAdapter;
        /// <summary>
        /// Counts the valid bytes in _rcvBuf; it is reset to 0 before each request and again after
        /// the reply is read.
        /// </summary>
        private int _rcvLen;
        private byte[] _rcvBuf = new byte[1024];
        private readonly object _rcvLock = new object();
        /// <summary>
        /// Once true, received data goes past the buffer to subscribers, and nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _isRtcmReady;
        public NtripClient(string serverIp, int serverPort, string user, string pwd, string localIp = null)
        {
            // Host names are resolved to an IPv4 address so that the TCPC command holds only
            // colon-separated numbers. If no IPv4 address is found, DnsGetIp returns null and
            // IPAddress.Parse throws.
            if (!IPAddress.TryParse(serverIp,out IPAddress ip))
            {
                ip = IPAddress.Parse(DnsGetIp(serverIp));
                serverIp = ip.ToString();
            }
            
            _user = user;
            _password = pwd;

            string cmd = $"TCPC:{serverIp}:{serverPort}";
            if(!string.IsNullOrEmpty(localIp))
            {
                cmd = $"TCPC:{localIp}:{serverIp}:{serverPort}";
            }
            _commAdapter = CommFactory.Create(cmd);
            if (_commAdapter != null)
            {
                _commAdapter.ReceivedEvent += OnReceivedEvent;
            }
            Trace.WriteLine(cmd);
        }

        public delegate void ReceivedHandler(byte[] data, int count);
        public event ReceivedHandler ReceivedEvent;

        private void OnReceivedEvent(CommAdapter sender, byte[] data, int count)
        {
            // Zero-length notifications carry no data and are dropped.
            if (count == 0)
                return;
            if(_isRtcmReady)
            {
                ReceivedEvent?.Invoke(data, count);
            }
            else lock (_rcvLock)
            {
                // The buffer at least doubles in size so that repeated appends rarely copy; for
                // example, 1000 buffered bytes plus 100 incoming exceed 1024, so it grows to 2048.
                if (_rcvLen + count > _rcvBuf.Length)
                {
                    Array.Resize(ref _rcvBuf, Math.Max(_rcvBuf.Length * 2, _rcvLen + count));
                }
                for (int i = 0; i < count; i++)
                {
                    _rcvBuf[_rcvLen++] = data[i];
                }
            }
        }

        private static string DnsGetIp(string domainIp)
        {
            IPHostEntry ipHostEntry = Dns.GetHostEntry(domainIp); //根据域名获得IP地址 

            if (ipHostEntry.AddressList.Length == 0)
            {
                return null;
            }

            // TCPC命令以':'分隔,只能使用IPv4地址
            return Array.Find(ipHostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();
        }

        // 发送rtcm数据请求
        internal bool RequestRtcmData(string mountPoint, AbsPos pos)
        {
            int tryCount = 0;
            _commAdapter.Open();
            string result;
            while (true)
            {
                // A header is resent on every attempt, and a reply containing "ICY 200 OK" counts
                // as acceptance.
                result = SentAndReceive(HeaderForRtcmData(mountPoint));
                if (result.Contains("ICY 200 OK"))
                {
                    Trace.WriteLine("Ntrip服务联机认证成功");

                    var req = AssembleRtcmDataReq(pos);
                    Trace.WriteLine(req);
                    _commAdapter.Write(req);
                    // From this point on, received bytes are forwarded to ReceivedEvent instead of
                    // being buffered.
                    _isRtcmReady = true;
                    return true;
                }
                else
                {
                    // tryCount is tested before it is incremented, so attempts with counts 0 to 3
                    // retry after a 1 s pause, and the fifth failure ends the loop.
                    if (tryCount++ > 3)
                        break;
                    Thread.Sleep(1000);
                }
            }
            Trace.WriteLine("未能接收到正确返回结果:" + result);
            return false;
        }

        public List<Mountpoint> GetMountpoint()
        {
            List<Mountpoint> listMountpoint = new List<Mountpoint>();
            _commAdapter.Open();
            string source = SentAndReceive(HeaderForSourceTable);
            // Returns null when the reply lacks the OK status and an empty list when the table
            // holds no STR lines; CAS and NET lines are skipped.
            if (source.Contains("SOURCETABLE 200 OK"))
            {
                var list = source.Split("\r\n");
                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i].StartsWith("STR;"))
                    {
                        Mountpoint point = new Mountpoint(list[i]);
                        listMountpoint.Add(point);
                    }
                }
                return listMountpoint;

            }
            return null;
        }

        private string SentAndReceive(string request)
        {
            var cmd = Encoding.ASCII.GetBytes(request);
            string response = string.Empty;
            if (_commAdapter.IsOpened)
            {
                // Clearing the buffer before the write drops leftover bytes, so the reply starts
                // at offset 0.
                lock (_rcvLock) _rcvLen = 0;
                _commAdapter.Write(cmd, 0, cmd.Length);
                // 最多等待3秒,直到收到一整行回复;源列表须收到ENDSOURCETABLE
                for (int t = 0; t < 30; t++)
                {
                    Thread.Sleep(100);
                    lock (_rcvLock) response = Encoding.ASCII.GetString(_rcvBuf, 0, _rcvLen);
                    // Example: "ICY 200 OK\r\n" ends the wait at once, while a reply starting with
                    // "SOURCETABLE" keeps waiting until ENDSOURCETABLE arrives or the 30 polls run
                    // out; on timeout the partial text is returned.
                    if (response.Contains("\r\n") && (!response.StartsWith("SOURCETABLE") || response.Contains("ENDSOURCETABLE")))
                        break;
                }
                lock (_rcvLock) _rcvLen = 0;
            }

            // Credentials are masked only in the trace text, and the request that was sent is
            // unchanged.
            string logRequest = Regex.Replace(request, "Authorization: Basic [^\r\n]*", "Authorization: Basic ***");
            Trace.WriteLine("SND:\r\n" + logRequest + "\r\n RCV:\r\n" + response);
            return response;
        }

        private static string HeaderForSourceTable => "GET / HTTP/1.0\r\nUser-Agent: NTRIP GNSSInternetRadio/1.4.10\r\nAccept: */*\r\nConnection: close\r\n\r\n";
        private string HeaderForRtcmData(string mountpoint)
        {
            string header = "GET /" + mountpoint + " HTTP/1.0\r\nUser-Agent: NTRIP GNSSInternetRadio/1.4.10\r\nAccept: */*\r\nConnection: close\r\n";
            // A header is added when either credential is non-null, and a null one concatenates as
            // empty; for example, user "u" with a null password encodes "u:".
            if (_user != null || _password != null)
                header += "Authorization: Basic " + ToBase64(_user + ":" + _password) + "\r\n";
            header += "\r\n\r\n";
            return header;
        }

        private static string AssembleRtcmDataReq(AbsPos pos)
        {
            // Builds a GGA sentence from the current UTC time and the position text from GeoUtils.
            // The hemisphere letters come from the signs of Lat and Lng, and the numeric part is
            // that text with its trailing letter removed, multiplied by 100.
            string time = DateTime.UtcNow.ToString("HHmmss");
            string latTag = pos.Lat < 0 ? "S" : "N";
            double lat = double.Parse(GeoUtils.GetAbsPosInfoLat(GeoUtils.AbsPosFormat.NoSplitChar, pos.Lat).TrimEnd("SN".ToCharArray())) * 100;
            string lonTag = pos.Lng < 0 ? "W" : "E";
            double lon = double.Parse(GeoUtils.GetAbsPosInfoLng(GeoUtils.AbsPosFormat.NoSplitChar, pos.Lng).TrimEnd("WE".ToCharArray())) * 100;
            // The remaining fields are fixed: fix quality 4, 10 satellites, HDOP 1, altitude 200
            // M, geoid separation 1 M, age 8 and station 0.
            string content = $"GPGGA,{time},{lat},{latTag},{lon},{lonTag},4,10,1,200,M,1,M,8,0";
            byte xor = CalcXOR(Encoding.ASCII.GetBytes(content));
            // The $ and * characters are outside the checksum, and X2 writes two uppercase hex
            // digits, so 0x5A becomes "5A".
            return $"${content}*{xor:X2}\r\n";
        }

        private static byte CalcXOR(byte[] cmd)
        {
            // Seeding the result from the first two bytes requires at least two bytes of input;
            // the result is the XOR of all the bytes.
            byte xor = (byte)(cmd[0] ^ cmd[1]);
            for (int i = 2; i < cmd.Length; i++)
            {
                xor = (byte)(xor ^ cmd[i]);
            }
            return xor;
        }

        private static string ToBase64(string str)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(str);
            return Convert.ToBase64String(bytes, 0, bytes.Length);
        }

        public void Close()
        {
            _commAdapter.Close();
        }
    }
}
