/*
 * Sets each listed renderer's material render queue from its z: z 0 gives 3500 and z 500 gives
 * 3000, so farther objects draw first.
 */
using MoreMountains.Tools;
using UnityEngine;

public class ScrOrderAlphaByZ : MonoBehaviour
{
    [SerializeField] private GameObject[] obj;

    void Start()
    {
        foreach (var o in obj)
        {
            if (o.TryGetComponent<Renderer>(out var renderer))
            {
                var remap = (int) MMMaths.Remap(renderer.transform.position.z, 0, 500, 500, 0);
                renderer.material.renderQueue = 3000 + remap;
            }
        }
    }
}
