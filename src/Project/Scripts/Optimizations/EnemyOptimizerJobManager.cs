/*
 * Decides each frame which registered enemies are on screen, using a Burst-compiled parallel job.
 * AddOptimizer creates the manager GameObject on first use, and both AddOptimizer and
 * RemoveOptimizer mark the static list as modified. Update completes the job scheduled the
 * previous frame and applies its results through TurnOn or TurnOff. It then rebuilds the native
 * arrays if the list changed, copies in positions and sprite sizes, and schedules the next job, so
 * each result is applied one frame after it was computed. The native arrays persist between frames
 * and are freed in OnDestroy.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public class EnemyOptimizerJobManager : MonoBehaviour
{
    /// <summary>
    /// Static so only one manager is spawned; OnDestroy clears it so the next AddOptimizer spawns a
    /// replacement.
    /// </summary>
    private static bool _created;
    private static bool _modified;

    private JobHandle _jobHandle;
    private NativeArray<float3> _enemyPositions;
    private NativeArray<float> _enemyDistances;
    private NativeArray<bool> _results;
    private bool _firstIteration = true;
    /// <summary>
    /// Snapshot of Optimizers taken when the arrays are built; its indices match the native arrays
    /// until the next rebuild.
    /// </summary>
    private readonly List<EnemyOptimizer> _cachedOptimizers = new List<EnemyOptimizer>();
    private static readonly List<EnemyOptimizer> Optimizers = new List<EnemyOptimizer>();

    public static void AddOptimizer(EnemyOptimizer optimizer)
    {
        if (!_created)
        {
            var go = new GameObject("EnemyOptimizerJobManager");
            go.AddComponent<EnemyOptimizerJobManager>();
            _created = true;
        }
        Optimizers.Add(optimizer);
        _modified = true;
    }

    public static void RemoveOptimizer(EnemyOptimizer optimizer)
    {
        Optimizers.Remove(optimizer);
        _modified = true;
    }

    private void Update()
    {
        // On the first frame there is no job to complete, so the arrays are built straight from
        // the current list.
        if (_firstIteration)
        {
            CreateArrays();
            _modified = false;
            _firstIteration = false;
        }
        else
        {
            // Must finish before results are read or the arrays are disposed, because the job
            // writes into them.
            _jobHandle.Complete();
            CheckResults();

            // With no optimizers registered nothing new is scheduled, and the handle kept from
            // before is already complete.
            if (Optimizers.Count <= 0)
                return;
            
            if (_modified)
            {
                // The arrays hold one slot per optimizer, so any add or remove means reallocating
                // at the new count.
                DisposeArrays();
                CreateArrays();
                _modified = false;
            }
        }
        
        PopulateArrays();
        OptimizerJob job = new OptimizerJob
        {
            cameraPosition = MainCameraUtilities.MainCameraTransform.position,
            frustumRect = MainCameraUtilities.MainCameraRect,
            enemyPositions = _enemyPositions,
            enemyDistances = _enemyDistances, 
            results = _results
        };

        // The batch size of 32 is the number of indices each worker takes at a time.
        _jobHandle = job.Schedule(_cachedOptimizers.Count, 32);
    }

    private void CreateArrays()
    {
        _cachedOptimizers.Clear();
        _cachedOptimizers.AddRange(Optimizers);
        // Persistent allocation lets the arrays outlive a frame, so they must be disposed
        // explicitly.
        _enemyPositions = new NativeArray<float3>(_cachedOptimizers.Count, Allocator.Persistent);
        _enemyDistances = new NativeArray<float>(_cachedOptimizers.Count, Allocator.Persistent);
        _results = new NativeArray<bool>(_cachedOptimizers.Count, Allocator.Persistent);
    }

    private void DisposeArrays()
    {
        _enemyPositions.Dispose();
        _enemyDistances.Dispose();
        _results.Dispose();
    }
    
    private void PopulateArrays()
    {
        for (int i = 0; i < _cachedOptimizers.Count; i++)
        {
            var optimizer = _cachedOptimizers[i];
            _enemyPositions[i] = optimizer.CachedTransform.position;
            // The sprite size is the distance the job steps from the enemy toward the camera.
            _enemyDistances[i] = optimizer.SpriteSize;
        }
    }

    private void CheckResults()
    {
        for (int i = 0; i < _cachedOptimizers.Count; i++)
        {
            if (_results[i])
            {
                _cachedOptimizers[i].TurnOn();
            }
            else
            {
                _cachedOptimizers[i].TurnOff();
            }
        }
    }
    
    private void OnDestroy()
    {
        // Completing first keeps the job from touching arrays after they are freed.
        _jobHandle.Complete();
        _created = false;
        DisposeArrays();
    }

    [BurstCompile]
    private struct OptimizerJob : IJobParallelFor
    {
        public float3 cameraPosition;
        public Rect frustumRect;
        public NativeArray<float3> enemyPositions;
        public NativeArray<float> enemyDistances;
        public NativeArray<bool> results;
        
        public void Execute(int i)
        {
            var v = cameraPosition - enemyPositions[i];
            // Steps from the enemy toward the camera by at most the sprite size; e.g. enemy
            // (10,0,0), camera (0,0,-10), size 1 gives the point (9.29,0,-0.71), and Contains
            // tests its x and y against the rect.
            float3 f3 = enemyPositions[i] + (math.normalizesafe(v) * Mathf.Min(enemyDistances[i], math.length(v)));
            results[i] = frustumRect.Contains(f3);
        }
    }
}
