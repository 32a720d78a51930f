// Stand-in for Rewired's RewiredStandaloneInputModule (Rewired.Integration.UnityUI): the scene component on the event
// system that turns the players' UI actions into UI events: a direction pressed moves the selection, submit and cancel go
// to the selected object. It processes before the scripts' Update (Unity runs its event system first): put it on the first
// object of the scene.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    [RequireComponent(typeof(EventSystem))]
    public class RewiredStandaloneInputModule : UIBehaviour
    {
        [SerializeField] int[] rewiredPlayerIds = { 0 };
        [SerializeField] string m_HorizontalAxis = "UIHorizontal";
        [SerializeField] string m_VerticalAxis = "UIVertical";
        [SerializeField] string m_SubmitButton = "UISubmit";
        [SerializeField] string m_CancelButton = "UICancel";

        public string horizontalAxis { get => m_HorizontalAxis; set => m_HorizontalAxis = value; }
        public string verticalAxis { get => m_VerticalAxis; set => m_VerticalAxis = value; }
        public string submitButton { get => m_SubmitButton; set => m_SubmitButton = value; }
        public string cancelButton { get => m_CancelButton; set => m_CancelButton = value; }

        // The direction each player held last frame: a move goes out once per press.
        Vector2[] m_LastMove = new Vector2[0];

        static float Dir(float axis) => axis > 0.5f ? 1f : axis < -0.5f ? -1f : 0f;

        void Update()
        {
            var eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null || EventSystem.current != eventSystem) return;
            if (m_LastMove.Length != rewiredPlayerIds.Length) m_LastMove = new Vector2[rewiredPlayerIds.Length];

            for (int i = 0; i < rewiredPlayerIds.Length; i++)
            {
                var player = ReInput.players.GetPlayer(rewiredPlayerIds[i]);
                if (player == null) continue;

                var move = new Vector2(Dir(player.GetAxisRaw(m_HorizontalAxis)), Dir(player.GetAxisRaw(m_VerticalAxis)));
                var last = m_LastMove[i];
                m_LastMove[i] = move;
                if (move != Vector2.zero && move != last && eventSystem.currentSelectedGameObject != null)
                {
                    var axisEvent = new AxisEventData(eventSystem)
                    {
                        moveDir = move.x > 0f ? MoveDirection.Right : move.x < 0f ? MoveDirection.Left : move.y > 0f ? MoveDirection.Up : MoveDirection.Down
                    };
                    EventSystem.Send<IMoveHandler>(eventSystem.currentSelectedGameObject, h => h.OnMove(axisEvent));
                    continue;
                }

                var data = new BaseEventData(eventSystem);
                if (player.GetButtonDown(m_SubmitButton))
                    EventSystem.Send<ISubmitHandler>(eventSystem.currentSelectedGameObject, h => h.OnSubmit(data));
                if (player.GetButtonDown(m_CancelButton))
                    EventSystem.Send<ICancelHandler>(eventSystem.currentSelectedGameObject, h => h.OnCancel(data));
            }
        }
    }
}
