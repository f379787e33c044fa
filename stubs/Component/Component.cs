// Stand-in for the host library Component (the maker's, can't be had here): the plug-in event marker, the
// aircraft link, positions, CRC-24Q and the serial-port watcher that RTKBase calls.
using Component.Comm;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Component
{
    public interface IPlugInEvent
    {
    }
}

namespace Component.TPLink
{
    /// <summary>
    /// Plain stand-in for the aircraft link: traces what it is handed.
    /// </summary>
    public class TPLink
    {
        public void SendCmdRtcmUpdate(byte[] data)
        {
            Trace.WriteLine("RTCM -> UAV: " + Share.DataUtils.HexStr(data));
        }
    }
}

namespace Component.GIS
{
    public class AbsPos
    {
        public double Lat { get; set; }
        public double Lng { get; set; }

        public override string ToString() => $"{Lat:F7}, {Lng:F7}";
    }

    public static class GeoUtils
    {
        public enum AbsPosFormat { NoSplitChar }

        /// <summary>
        /// Degrees, then minutes as the two digits after the point and the rest of the fraction, then N or S:
        /// 31.5 gives 31.300000N.
        /// </summary>
        public static string GetAbsPosInfoLat(AbsPosFormat format, double lat) => DegreesMinutes(lat) + (lat < 0 ? "S" : "N");

        public static string GetAbsPosInfoLng(AbsPosFormat format, double lng) => DegreesMinutes(lng) + (lng < 0 ? "W" : "E");

        static string DegreesMinutes(double value)
        {
            value = Math.Abs(value);
            double degrees = Math.Floor(value);
            return (degrees + (value - degrees) * 60 / 100).ToString("0.000000");
        }
    }
}

namespace Component.Share
{
    public static class CRC24
    {
        /// <summary>
        /// CRC-24Q (polynomial 0x1864CFB, initial value 0) of the first len bytes, as RTCM 3 frames carry it.
        /// </summary>
        public static uint CRC24Q(byte[] data, uint len)
        {
            uint crc = 0;
            for (uint i = 0; i < len; i++)
            {
                crc ^= (uint)data[i] << 16;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc <<= 1;
                    if ((crc & 0x1000000) != 0)
                        crc ^= 0x1864CFB;
                }
            }
            return crc;
        }
    }

    public static class DataUtils
    {
        public static string HexStr(byte[] data) => BitConverter.ToString(data).Replace('-', ' ');
    }
}

namespace Component.Tools
{
    /// <summary>
    /// Plain stand-in for the host's USB watcher: polls the serial port names on the window's dispatcher and
    /// reports the ports that go (isRemove true) or come.
    /// </summary>
    public class USBWatcher
    {
        public delegate void ChangedHandler(string devName, bool isRemove);

        public event ChangedHandler ChangedEvent;

        public USBWatcher(Window window)
        {
        }

        public void Start(Window window)
        {
            var known = UartAdapter.PortNames;
            var timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (s, e) =>
            {
                var now = UartAdapter.PortNames;
                foreach (var name in known.Except(now))
                    ChangedEvent?.Invoke(name, true);
                foreach (var name in now.Except(known))
                    ChangedEvent?.Invoke(name, false);
                known = now;
            }, window.Dispatcher);
            window.Closed += (s, e) => timer.Stop();
        }
    }
}
