// Stand-in for MoreMountains Tools' MMTouchButton: the game only keeps references to these buttons.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMTouchButton : MonoBehaviour
    {
    }
}
