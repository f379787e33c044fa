/*
 * Tests the NTRIP side of RTKBase against a real str2str caster on loopback, or against a bare
 * listener where the timing must be controlled. BaseClientCors reads its connection from
 * RTKBaseSetting, so each CORS test first calls SaveCorsSetting, and that saved state carries over
 * between tests. Frames go into the caster one write at a time. The tests then compare what the
 * source queued in Cache and its packet and byte counts, and they check what NtripClient and the
 * source-table parsers read.
 */
using Component.GIS;
using RTKBase.Ntrip;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RTKBase.Tests
{
    public class NtripTests
    {
        /// <summary>
        /// A 25-byte RTCM 3 frame. The bad-CRC copy below has the same length, which is why
        /// ReceivedCount adds 25 twice.
        /// </summary>
        static readonly byte[] Rtcm1005 =
        {
            0xD3, 0x00, 0x13, 0x3E, 0xD7, 0xD3, 0x02, 0x02, 0x98, 0x0E, 0xDE, 0xEF, 0x34,
            0xB4, 0xBD, 0x62, 0xAC, 0x09, 0x41, 0x98, 0x6F, 0x33, 0x36, 0x0B, 0x98
        };

        /// <summary>
        /// CMR: STX, status, type, length, data, checksum (status + type + length + data, mod 256), ETX.
        /// </summary>
        static byte[] Cmr(int dataLength)
        {
            // i * 7 is cast to byte, so from i = 37 on the values wrap modulo 256 (37 * 7 = 259
            // gives 3).
            var data = Enumerable.Range(0, dataLength).Select(i => (byte)(i * 7)).ToArray();
            var body = new byte[] { 0x00, 0x93, (byte)dataLength }.Concat(data).ToArray();
            // The checksum is the int sum cut to one byte. For Cmr(3), the body is 00 93 03 00 07
            // 0E and its sum is 171, or 0xAB, so the frame is 02 00 93 03 00 07 0E AB 03, which is
            // 9 bytes.
            return new byte[] { 0x02 }.Concat(body).Append((byte)body.Sum(b => b)).Append((byte)0x03).ToArray();
        }

        /// <summary>
        /// The user and the mount point always match the caster; only the address, the port and the
        /// password change. The port is stored as text.
        /// </summary>
        static void SaveCorsSetting(string addr, int port, string pwd)
        {
            var setting = new RTKBaseSetting();
            setting.CorsServerAddr = addr;
            setting.CorsServerPort = $"{port}";
            setting.CorsUser = Str2StrCaster.User;
            setting.CorsPwd = pwd;
            setting.CorsMountpint = Str2StrCaster.MountPoint;
            setting.LocalIp = "";
            setting.Save();
        }

        [Fact]
        public void CorsSourceQueuesValidFramesInChunks()
        {
            using var caster = new Str2StrCaster();
            SaveCorsSetting("127.0.0.1", caster.Port, Str2StrCaster.Password);
            var source = new BaseClientCors();
            Assert.True(source.Start(new AbsPos { Lat = 31.5, Lng = 121.25 }));

            var badCrc = (byte[])Rtcm1005.Clone();
            // Flipping the lowest bit of the last CRC byte breaks the checksum but keeps the frame
            // length.
            badCrc[^1] ^= 0x01;
            var shortCmr = Cmr(3);
            var longCmr = Cmr(244);
            // 244 data bytes plus six framing bytes (STX, status, type, length, checksum, ETX).
            Assert.Equal(250, longCmr.Length);
            foreach (var frame in new[] { Rtcm1005, badCrc, shortCmr, longCmr })
                caster.Feed(frame);
            source.Stop();

            // The bad-CRC frame is expected to be dropped, and the short CMR frame queued whole.
            // The 250-byte frame is expected as pieces of 100, 100 and 50 bytes.
            var expected = new[] { Rtcm1005, shortCmr, longCmr[..100], longCmr[100..200], longCmr[200..] };
            Assert.Equal(expected, source.Cache.ToArray());
            // Only the three valid frames count, not the chunks and not the bad frame.
            Assert.Equal(3, source.RcvPacketCount);
            // Every byte read counts here, the bad frame included: 25 + 25 + 9 + 250 = 309.
            Assert.Equal(25 + 25 + shortCmr.Length + 250, source.ReceivedCount);
        }

        [Fact]
        public void CorsSourceWithAnEmptySettingOrARejectedLoginDoesNotStart()
        {
            // First case: an empty password with no caster started, and Start must return false.
            SaveCorsSetting("127.0.0.1", 2101, "");
            Assert.False(new BaseClientCors().Start(new AbsPos()));

            using var caster = new Str2StrCaster();
            // Second case: a running caster given the wrong password.
            SaveCorsSetting("127.0.0.1", caster.Port, "wrong");
            var source = new BaseClientCors();
            Assert.False(source.Start(new AbsPos()));
            source.Stop();
        }

        [Fact]
        public void MountPointsAreReadFromTheCasterSourceTable()
        {
            using var caster = new Str2StrCaster();
            var client = new NtripClient("localhost", caster.Port, Str2StrCaster.User, Str2StrCaster.Password, null);
            // Exactly one mount point is expected, the one described in the caster's -out
            // argument.
            var point = Assert.Single(client.GetMountpoint());
            client.Close();

            Assert.Equal("RTCM32_GGB", point.Name);
            // DataRate is indexed by the position of the message in "1004(1),1005(10),1077", and a
            // message with no rate in brackets gives 0.
            Assert.Equal(1, point.DataRate[0]["1004"]);
            Assert.Equal(10, point.DataRate[1]["1005"]);
            Assert.Equal(0, point.DataRate[2]["1077"]);
            // The carrier field "2" is expected to read as DoubleFrequency.
            Assert.Equal(CarrierPhaseData.DoubleFrequency, point.CarrierPhase);
            Assert.Equal(31, point.Lat);
            Assert.Equal(121, point.Lng);
            // 'B' is taken from the authentication field of the STR line.
            Assert.Equal('B', point.Access);
        }

        [Fact]
        public void SourceTableSlowerThanHalfASecondIsReadWhole()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var caster = Task.Run(() =>
            {
                using var socket = listener.AcceptSocket();
                // The client's request is read and ignored before the table is sent.
                socket.Receive(new byte[1024]);
                socket.Send(Encoding.ASCII.GetBytes("SOURCETABLE 200 OK\r\n\r\nSTR;SLOW;RTCM 3.2;RTCM 3.2;1004(1)"));
                // The 700 ms pause splits the STR line in the middle. The client must go on
                // reading until ENDSOURCETABLE rather than stop after half a second of silence.
                Thread.Sleep(700);
                socket.Send(Encoding.ASCII.GetBytes(";2;GPS;NET;CHN;31.00;121.00;1;0;sNTRIP;none;B;N;2400\r\nENDSOURCETABLE\r\n"));
            });
            var client = new NtripClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, null, null, null);
            var points = client.GetMountpoint();
            client.Close();
            // Wait rethrows any exception raised in the caster task.
            caster.Wait();
            listener.Stop();

            Assert.Equal("SLOW", Assert.Single(points).Name);
        }

        [Fact]
        public void CasterAndNetworkLinesAreParsed()
        {
            var caster = NtripCaster.ParseFromString("CAS;127.0.0.1;2101;RTKBase;Operator;0;CHN;31.00;121.00;127.0.0.1;2102;none");
            // The address and the port are the second and third fields.
            Assert.Equal("127.0.0.1:2101", caster.Host.ToString());
            Assert.Equal("RTKBase", caster.Identifier);
            // The NMEA field "0" is expected to read as false.
            Assert.False(caster.NMEA);
            Assert.Equal(121, caster.Longitude);

            var network = NtripNetwork.ParseFromString("NET;RTKNET;Operator;B;N;https://rtk.example.com/;none;none;none");
            // The authentication field "B" gives Basic, and the fee field "N" gives false.
            Assert.Equal(SourceTable.AuthenticationType.Basic, network.Authentication);
            Assert.False(network.Fee);
            Assert.Equal(new Uri("https://rtk.example.com/"), network.WebAddress);
        }
    }
}
