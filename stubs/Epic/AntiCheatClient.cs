// Stand-in for Epic Online Services' anti-cheat client types that the SDK files in src/ read (no anti-cheat here).
using System;

namespace Epic.OnlineServices.AntiCheatClient
{
    public struct OnMessageToServerCallbackInfoInternal
    {
        public object ClientData { get; set; }

        public ArraySegment<byte> MessageData { get; set; }
    }
}
