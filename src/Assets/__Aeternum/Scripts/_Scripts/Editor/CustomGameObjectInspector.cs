/*
 * Declares a class with no members and no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomGameObjectInspector
{
}
