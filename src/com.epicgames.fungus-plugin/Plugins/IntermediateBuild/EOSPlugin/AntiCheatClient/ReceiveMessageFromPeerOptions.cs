/*
 * Options pairing a raw peer handle pointer with a byte slice of message data, in sequential
 * 8-byte-packed layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct ReceiveMessageFromPeerOptions
	{
		public IntPtr PeerHandle { get; set; }

		public ArraySegment<byte> Data { get; set; }
	}
}
