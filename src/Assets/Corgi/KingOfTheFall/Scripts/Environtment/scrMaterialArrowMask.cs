/*
 * Empty component flagged obsolete; it holds no fields or behaviour.
 */
using UnityEngine;
[System.Obsolete("Ahora se actualiza una variable global en cada flecha en escena")]
public class scrMaterialArrowMask : MonoBehaviour {
}
