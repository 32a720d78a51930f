/*
 * Empty component marked to run in edit mode; it defines no behaviour.
 */
using MoreMountains.Tools;
using UnityEngine;

[ExecuteInEditMode]
public class MaterialManagerEditor : MonoBehaviour
{
}
