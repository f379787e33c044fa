/*
 * Holds parsed NTRIP source table content. NET lines become NtripNetwork records, and SourceTable
 * groups the lists of streams, casters and networks, each of which starts empty.
 */
using System;
using System.Collections.Generic;

namespace RTKBase.Ntrip
{
	public struct NtripNetwork
	{
		public string Identifier;
		public string Operator;
		public SourceTable.AuthenticationType Authentication;
		public Boolean Fee;
		public Uri WebAddress, WebStream, WebRegistration;

		public static NtripNetwork ParseFromString(string line)
		{
			string[] split = line.Trim().Split(';');

			NtripNetwork network = new NtripNetwork
			{
				Identifier = split[1],
				Operator = split[2]
			};

			SourceTable.AuthenticationType authentication;
			// An unknown authentication code falls back to None, the same as "N".
			switch (split[3])
			{
			case "N":
				authentication = SourceTable.AuthenticationType.None;
				break;
			case "B":
				authentication = SourceTable.AuthenticationType.Basic;
				break;
			case "D":
				authentication = SourceTable.AuthenticationType.Digest;
				break;
			default:
				authentication = SourceTable.AuthenticationType.None;
				break;
			}
			network.Authentication = authentication;
			
			// Only "Y" sets Fee.
			network.Fee = split[4] == "Y";
			
			// Each URL field is parsed on its own, so a field that is missing, empty or not an
			// absolute URI leaves only that Uri null.
			try
			{
				network.WebAddress = new Uri(split[5]);
			}
			catch
			{
				//ignored
			}
			
			try
			{
				network.WebStream = new Uri(split[6]);
			}
			catch
			{
				//ignored
			}
			
			try
			{
				network.WebRegistration = new Uri(split[7]);
			}
			catch
			{
				//ignored
			}

			return network;
		}
	}

	public class SourceTable
	{
		public enum AuthenticationType
		{
			None,
			Basic,
			Digest
		}

		public List<Mountpoint> DataStreams;
		public List<NtripCaster> Casters;
		public List<NtripNetwork> Networks;
	
		public SourceTable()
		{
			DataStreams = new List<Mountpoint>();
			Casters = new List<NtripCaster>();
			Networks = new List<NtripNetwork>();
		}
	}
}
