// Stand-in for Rewired's ControlMapper CustomButton: a UI Button of the remapping screen; nothing more is called.
using UnityEngine.UI;

namespace Rewired.UI.ControlMapper
{
    public class CustomButton : Button
    {
    }
}
