// Stand-in for Rewired's ControlMapper (the remapping screen): it only holds its settings and whether it is open.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        [SerializeField] InputManager _rewiredInputManager;
        [SerializeField] LanguageData _language;

        public InputManager rewiredInputManager { get => _rewiredInputManager; set => _rewiredInputManager = value; }
        public LanguageData language { get => _language; set => _language = value; }
        public bool isOpen { get; private set; }

        // Opens the screen when it is closed, closes it when it is open.
        public void Toggle() => isOpen = !isOpen;
    }

    // The texts of the remapping screen in one language (an asset).
    public class LanguageData : ScriptableObject
    {
    }
}
