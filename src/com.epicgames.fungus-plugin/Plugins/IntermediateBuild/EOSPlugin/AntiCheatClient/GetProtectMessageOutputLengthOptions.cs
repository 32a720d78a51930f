/*
 * Options value carrying one unsigned byte count, laid out sequentially with 8-byte packing.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct GetProtectMessageOutputLengthOptions
	{
		public uint DataLengthBytes { get; set; }
	}
}
