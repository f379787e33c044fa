/*
 * Parses a CAS line of an NTRIP source table into a caster record and resolves its host name
 * through DNS to the first address returned. Latitude and longitude are left at 0 when their
 * fields are not numeric, and a tenth field, if present, becomes FallbackHost.
 */
using System;
using System.Net;

namespace RTKBase.Ntrip
{
    public struct NtripCaster
    {
        public IPEndPoint Host;
        public string Identifier;
        public string Operator;
        public bool NMEA;
        public string Country;
        public Double Latitude;
        public Double Longitude;
        public string FallbackHost;

        public static NtripCaster ParseFromString(string line)
        {
            string[] split = line.Trim().Split(';');

            // The DNS lookup blocks, and it throws if the name does not resolve or if the port
            // field is not an integer.
            NtripCaster caster =new NtripCaster
            {
                Host = new IPEndPoint(Dns.GetHostEntry(split[1]).AddressList[0], int.Parse(split[2])),
                Identifier = split[3],
                Operator = split[4],
                NMEA = split[5] == "1",
                Country = split[6]
            };

            Double.TryParse(split[7], out caster.Latitude);
            Double.TryParse(split[8], out caster.Longitude);

            if (split.Length > 9)
            {
                caster.FallbackHost = split[9];
            }
            return caster;
        }
    }
}
