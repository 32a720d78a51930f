/*
 * On start, finds every SpriteShapeController, including inactive ones. After one frame it starts
 * a mesh bake job and bakes the collider for each, waits for all the bake jobs, then destroys the
 * controller components.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.U2D;
using Unity.Collections;
using Unity.Jobs;

public class SpriteShapeOptimizerManager : MonoBehaviour
{
    IEnumerator Start()
    {
        var shapes = FindObjectsByType<SpriteShapeController>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        if (shapes == null || shapes.Length == 0) yield break;

        // esperar un frame extra es opcional (seguridad nueva escena)
        yield return null;

        // Temp memory lasts only for the current frame, so no yield may come between this
        // allocation and the Dispose below.
        var handles = new NativeArray<JobHandle>(shapes.Length, Allocator.Temp);

        for (int i = 0; i < shapes.Length; i++)
        {
            var sc = shapes[i];
            handles[i] = sc.BakeMesh();
            sc.BakeCollider();
        }

        JobHandle.CompleteAll(handles);

        // destruir luego de completar
        foreach (var sc in shapes) Destroy(sc);

        handles.Dispose();
    }
}
