/*
 * Collects base-station correction data and queues it for sending. A subclass hands raw bytes to
 * OnReceiveData. That method counts them and keeps the buffer only if it checks out as one RTCM or
 * CMR frame. It then splits the buffer into chunks of at most MaxPacketLen bytes on the concurrent
 * Cache queue, which a separate consumer drains. The CORS subclass takes bytes from an NTRIP
 * client event, and the serial subclass gathers port data until 200 ms pass with no new bytes,
 * then hands over everything it gathered. The WiFi subclass never starts.
 */
using Component;
using Component.Comm;
using Component.GIS;
using RTKBase.Ntrip;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;

namespace RTKBase
{
    internal abstract class BaseClient
    {
        /// <summary>
        /// Upper size of each chunk put on Cache; a longer frame is split into several chunks, not
        /// rejected.
        /// </summary>
        const int MaxPacketLen = 100;

        public abstract bool Start(AbsPos pos = null);
        public abstract bool Stop();

        const byte RTCM_HEADER1 = 0xd3; // 211
        const byte RTCM_HEADER2 = 0x00;

        const byte CMR_HEADER1 = 0x02; //  2
        const byte CMR_HEADER2 = 0x00;

        /// <summary>
        /// 接储总数
        /// </summary>
        public int ReceivedCount { get; set; }

        /// <summary>
        /// 发送总数
        /// </summary>
        public int SendCount { get; set; }
        /// <summary>
        /// 接收包数
        /// </summary>
        public int RcvPacketCount { get; set; }

        /// <summary>
        /// Treats the first len bytes as exactly one frame, so a buffer holding a partial frame or
        /// several frames fails. For RTCM the last three bytes are read as a big-endian 24-bit
        /// value, e.g. trailing 0x12 0x34 0x56 gives 0x123456, and compared with CRC-24Q over all
        /// bytes before them. Requiring the second byte to be 0x00 admits only frames whose RTCM 3
        /// length field is below 256.
        /// </summary>
        protected static bool IsValidCorrectData(byte[] data, int len)
        {
            // Fewer than three bytes cannot hold header and trailer, and would also push the index
            // arithmetic below zero.
            if (len < 3)
            {
                return false;
            }

            if (data[0] == RTCM_HEADER1 && data[1] == RTCM_HEADER2)
            {
                uint v1 = BitConverter.ToUInt32(new[] { data[len - 1], data[len - 2], data[len - 3], (byte)0x00 }, 0);
                uint v2 = Component.Share.CRC24.CRC24Q(data, (uint)len - 3);
                if (v1 == v2) return true;
            }
            else if (data[0] == CMR_HEADER1 && data[1] == CMR_HEADER2)
            {
                // CMR branch: a byte sum taken from index 1 up to len-3 is compared, modulo 256,
                // with the checksum byte before the closing ETX.
                int s = 0;
                // With len 6 this sums indices 1 to 3 and compares the result with index 4; a sum
                // of 300 matches a checksum byte of 44.
                for (int i = 1; i < len - 2; i++)
                {
                    s += data[i];
                }
                if (data[len - 2] == s % 256)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ReceivedCount grows by every incoming byte count even when the frame is rejected, while
        /// RcvPacketCount counts only accepted frames. For count 250 the loop queues two 100-byte
        /// chunks and the remainder branch adds a 50-byte chunk; for count 200 only the two full
        /// chunks are queued.
        /// </summary>
        protected void OnReceiveData(byte[] data, int count)
        {
            ReceivedCount += count;
            if (!IsValidCorrectData(data, count))
            {
                return;
            }

            RcvPacketCount++;
            int start = 0;
            for (int i = 0; i < count / MaxPacketLen; i++)
            {
                var buf = new byte[MaxPacketLen];
                Array.Copy(data, start, buf, 0, buf.Length);
                start += MaxPacketLen;
                Cache.Enqueue(buf);
            }

            if (count % MaxPacketLen != 0)
            {
                var buf = new byte[count % MaxPacketLen];
                Array.Copy(data, start, buf, 0, buf.Length);
                Cache.Enqueue(buf);
            }
        }

        /// <summary>
        /// Filled here and drained by a consumer on another thread, hence a concurrent queue;
        /// chunks keep their arrival order.
        /// </summary>
        public ConcurrentQueue<byte[]> Cache { get; set; } = new ConcurrentQueue<byte[]>();
    }

    /// <summary>
    /// 通过CORS站获取数据
    /// </summary>
    class BaseClientCors : BaseClient
    {
        NtripClient _client;
        /// <summary>
        /// Reads a fresh copy of the saved settings and refuses to start if address, port,
        /// mountpoint, user or password is empty; a non-numeric port makes int.Parse throw instead.
        /// The result is whatever RequestRtcmData reports, and the data handler is attached either
        /// way.
        /// </summary>
        public override bool Start(AbsPos pos)
        {
            var set = new RTKBaseSetting();
            if (string.IsNullOrEmpty(set.CorsServerAddr)
                || string.IsNullOrEmpty(set.CorsServerPort)
                || string.IsNullOrEmpty(set.CorsMountpint)
                || string.IsNullOrEmpty(set.CorsUser)
                || string.IsNullOrEmpty(set.CorsPwd))
            {
                return false;
            }

            _client = new NtripClient(set.CorsServerAddr,
                                      int.Parse(set.CorsServerPort),
                                      set.CorsUser,
                                      set.CorsPwd,
                                      set.LocalIp);
            bool ready = _client.RequestRtcmData(set.CorsMountpint, pos);
            _client.ReceivedEvent += OnReceiveData;
            return ready;
        }

        /// <summary>
        /// Detaches the handler before closing so no further bytes reach the queue; returns true
        /// even when Start never created a client.
        /// </summary>
        public override bool Stop()
        {
            if (_client != null)
            {
                _client.ReceivedEvent -= OnReceiveData;
                _client.Close();
            }
            return true;
        }
    }

    /// <summary>
    /// 通过串口获取数据
    /// </summary>
    class BaseClientSerial : BaseClient
    {
        CommAdapter _comAdapter;
        DispatcherTimer _dlyTmr;

        public override bool Start(AbsPos pos)
        {
            var set = new RTKBaseSetting();
            // Only name and baud rate come from settings, e.g. port COM3 at 115200 gives
            // COM3:115200:NONE:8:1:NONE:DTR.
            string comArgs = set.BaseSerialPortName + ":" + set.BaseSerialPortBaudRate + ":" + "NONE" + ":" + "8" + ":" + "1" + ":NONE:" + "DTR";
            _comAdapter = CommFactory.Create(comArgs);
            if (_comAdapter == null)
            {
                return false;
            }
            _comAdapter.ReceivedEvent += OnDataReceived;
            System.Diagnostics.Trace.WriteLine(comArgs);
            bool rlt = _comAdapter.Open();
            if (rlt)
            {
                // The timer exists only after a successful open. Each arrival restarts it, so it
                // fires once the port has been quiet for 200 ms and passes everything gathered so
                // far to OnReceiveData, which checks it as a single frame.
                _dlyTmr = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 200)
                };

                _dlyTmr.Tick += delegate (object sender, EventArgs e)
                {
                    // Stopped first so the tick runs once per quiet gap rather than every 200 ms.
                    _dlyTmr.Stop();
                    OnReceiveData(_cache.ToArray(), _cache.Count);
                    _cache.Clear();
                };
            }
            return rlt;
        }

        /// <summary>
        /// Bytes gathered since the last quiet gap; emptied after each delivery.
        /// </summary>
        List<byte> _cache = new List<byte>();
        void OnDataReceived(CommAdapter sender, byte[] data, int count)
        {
            _cache.AddRange(data);
            System.Diagnostics.Trace.WriteLine(Component.Share.DataUtils.HexStr(data));
            // Stop followed by Start resets the countdown, so a steady stream keeps postponing
            // delivery until it pauses.
            _dlyTmr.Stop();
            _dlyTmr.Start();
        }

        /// <summary>
        /// Stops the timer first so no delivery runs after close; returns true when there was no
        /// adapter, otherwise whether the adapter reports itself closed.
        /// </summary>
        public override bool Stop()
        {
            if (_dlyTmr != null)
            {
                _dlyTmr.Stop();
            }

            if (_comAdapter == null)
            {
                return true;
            }
            _comAdapter.ReceivedEvent -= OnDataReceived;
            _comAdapter.Close();
            return !_comAdapter.IsOpened;
        }
    }

    /// <summary>
    /// 通过WiFi热点获取数据
    /// </summary>
    class BaseClientWifi : BaseClient
    {
        /// <summary>
        /// Always reports failure, so choosing the WIFI source never brings the screen into the
        /// working state.
        /// </summary>
        public override bool Start(AbsPos pos = null)
        {
            return false;
        }

        public override bool Stop()
        {
            return true;
        }
    }
}
