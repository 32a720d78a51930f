// Stand-in for Rewired's input events: delegates that a player calls when an action's event happens in a frame.
namespace Rewired
{
    public enum UpdateLoopType
    {
        Update
    }

    public enum InputActionEventType
    {
        ButtonJustPressed,
        NegativeButtonJustPressed,
        ButtonDoublePressSingleStart,
        NegativeButtonDoublePressSingleStart
    }

    public readonly struct InputActionEventData
    {
        internal InputActionEventData(int playerId, int actionId, string actionName, InputActionEventType eventType)
        {
            this.playerId = playerId;
            this.actionId = actionId;
            this.actionName = actionName;
            this.eventType = eventType;
        }

        public int playerId { get; }
        public int actionId { get; }
        public string actionName { get; }
        public InputActionEventType eventType { get; }
    }
}
