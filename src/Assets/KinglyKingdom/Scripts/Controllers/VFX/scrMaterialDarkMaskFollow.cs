/*
 * Empty class; Obsolete makes any reference to it raise a compiler warning.
 */
using System;
using MoreMountains.CorgiEngine;
using UnityEngine;

[Obsolete("Ahora se usa la variable global de posicion del rey y un bool global para activarla o desactivarla")]
public class scrMaterialDarkMaskFollow : MonoBehaviour
{
  
  
}
