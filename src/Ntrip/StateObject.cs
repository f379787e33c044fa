/*
 * Holds per-socket state for asynchronous reads: the socket, a 512-byte buffer and the accumulated
 * text.
 */
using System.Net.Sockets;
using System.Text;

namespace RTKBase.Ntrip
{
	class StateObject
	{
		public Socket WorkSocket;
		public const int BufferSize = 512;
		public byte[] Buf = new byte[BufferSize];
		public StringBuilder sb = new StringBuilder();
	}
}
