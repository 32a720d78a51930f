using UnityEngine;

/**
 * Just a structure to store all data need for a cube
 */
public struct Cube
{
    /// <summary>
    /// A default Cube has zero position and rotation, and a color with every channel 0, which is
    /// transparent black.
    /// </summary>
    public Vector3 position;
    public Vector3 rotation;
    public Color color;
    public float randomSeed;
}
