/*
 * Declares a component with no fields or methods; it does nothing.
 */
using UnityEngine;

public class ActivePistonMain : MonoBehaviour
{
    
}
