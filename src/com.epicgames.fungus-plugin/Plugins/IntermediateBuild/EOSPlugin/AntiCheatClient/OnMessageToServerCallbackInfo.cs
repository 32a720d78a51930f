/*
 * Callback payload that holds caller-supplied context and a message byte slice. Set fills it by
 * copying both values from its internal counterpart.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct OnMessageToServerCallbackInfo : ICallbackInfo
	{
		public object ClientData { get; set; }

		public ArraySegment<byte> MessageData { get; set; }

		public Result? GetResultCode()
		{
			// Always null, so this callback reports no result code.
			return null;
		}

		internal void Set(ref OnMessageToServerCallbackInfoInternal other)
		{
			ClientData = other.ClientData;
			MessageData = other.MessageData;
		}
	}
}
