/*
 * Empty MonoBehaviour; its presence on a GameObject is all it adds.
 */
using UnityEngine;

public class IndicatorController : MonoBehaviour
{
}
