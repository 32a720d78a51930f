/*
 * Options value with one unsigned message length, in sequential layout with 8-byte packing.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct PollStatusOptions
	{
		public uint OutMessageLength { get; set; }
	}
}
