/*
 * Options pairing an input byte slice with an unsigned output buffer size, laid out sequentially.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct ProtectMessageOptions
	{
		public ArraySegment<byte> Data { get; set; }

		public uint OutBufferSizeBytes { get; set; }
	}
}
