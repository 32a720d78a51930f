/*
 * A class with no members; nothing in it runs.
 */
using UnityEngine;

public class SonyPS5CommonDialog
{

}
