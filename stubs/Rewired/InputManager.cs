// Stand-in for Rewired's InputManager component: the scene object that holds Rewired's setup. The stand-in's input needs
// none (ReInput is always ready); the component only stands in the scene for the ControlMapper to find.
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
    }
}
