using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;

/// <summary>
/// Single scene object, created on demand by Create, that drives every pendulum with one transform
/// job per frame.
/// </summary>
public class PendulumMovementJobManager : MonoBehaviour
{
    private static bool _instanced;
    private static bool _modified;

    private JobHandle _jobHandle;
    private TransformAccessArray _transformsArray;

    public NativeArray<float> _maxAngles;
    public NativeArray<float> _maxSpeeds;
    public NativeArray<float> _maxTimeOffsets;
    public NativeArray<float> _resultAngles;

    private bool _firstIteration = true;

    /// <summary>
    /// Index i here matches index i in every native array after a rebuild.
    /// </summary>
    private static readonly List<PendulumConfig> PendulumConfigs = new List<PendulumConfig>();
    
    public static void Create()
    {
        if (_instanced)
        {
            return;
        }

        var go = new GameObject("PendulumMovementJobManager");
        go.AddComponent<PendulumMovementJobManager>();
        // Reset in OnDestroy so that a later scene can create a new manager.
        _instanced = true;
    }
    
    public static void AddConfig(PendulumConfig config)
    {
        PendulumConfigs.Add(config);
        // Any add or remove forces the native arrays to be rebuilt on the next Update.
        _modified = true;
    }

    public static void RemoveConfig(PendulumConfig config)
    {
        PendulumConfigs.Remove(config);
        _modified = true;
    }
    
    private void Update()
    {
        // The previous frame's job must finish before its results are read or its arrays disposed.
        _jobHandle.Complete();

        // With no pendulums the old arrays are kept and no job runs.
        if (PendulumConfigs.Count <= 0)
        {
            return;
        }

        if (_firstIteration)
        {
            // Cleared so the arrays just built are not disposed and rebuilt again below.
            _modified = false;
            RecreateArrays();
        }
        else
        {
            // Bounded by both lengths because the list may have changed since the arrays were
            // built.
            for (var i = 0; i < PendulumConfigs.Count && i < _resultAngles.Length; i++)
            {
                PendulumConfigs[i].resultAngle = _resultAngles[i];
            }
        }        

        if (_modified)
        {
            _transformsArray.Dispose();
            _maxAngles.Dispose();
            _maxSpeeds.Dispose();
            _maxTimeOffsets.Dispose();
            _resultAngles.Dispose();
            RecreateArrays();
        }

        // Set up the job data
        var pendulumJob = new PendulumJob()
        {
            maxAngles = _maxAngles,
            maxSpeeds = _maxSpeeds,
            maxTimeOffsets = _maxTimeOffsets,
            resultAngles = _resultAngles,
            time = Time.time
        };

        // Schedule a job over every registered transform.
        _jobHandle = pendulumJob.Schedule(_transformsArray);

        _firstIteration = false;
        _modified = false;
    }

    private void RecreateArrays()
    {
        // Sized and filled from the current list. resultAngles stays zero until a job writes it.
        _transformsArray = new TransformAccessArray(PendulumConfigs.Count);
        _maxAngles = new NativeArray<float>(PendulumConfigs.Count, Allocator.TempJob);
        _maxSpeeds = new NativeArray<float>(PendulumConfigs.Count, Allocator.TempJob);
        _maxTimeOffsets = new NativeArray<float>(PendulumConfigs.Count, Allocator.TempJob);
        _resultAngles = new NativeArray<float>(PendulumConfigs.Count, Allocator.TempJob);

        for (var i = 0; i < PendulumConfigs.Count; i++)
        {
            _transformsArray.Add(PendulumConfigs[i].transform);
            _maxAngles[i] = PendulumConfigs[i].maxAngle;
            _maxSpeeds[i] = PendulumConfigs[i].maxSpeed;
            _maxTimeOffsets[i] = PendulumConfigs[i].timeOffset;
        }
    }

    private void OnDestroy()
    {
        // Make sure that the job has completed
        // This is not really needed if joB.Complete has already been called,
        // but since you should
        // always call JobHandle.Complete before you Dispose arrays since jobs that read or write the
        // arrays might still be running you should always complete  your jobs before cleaning up.
        _jobHandle.Complete();

        _instanced = false;
        // Native arrays must be disposed manually
        _transformsArray.Dispose();
        _maxAngles.Dispose();
        _maxSpeeds.Dispose();
        _maxTimeOffsets.Dispose();
        _resultAngles.Dispose();
    }

    // The [BurstCompile] attribute tells Unity's Burst compiler to optimize
    // the code to run at maximum speed. It can optimize specifically for the
    // platforms you compile for.
    [BurstCompile]
    private struct PendulumJob : IJobParallelForTransform
    {
        private static readonly float3 RotationAxis = new float3(0, 0, 1);

        // Burst natively supports NativeContainers; and for performance and safety,
        // you should always use them when accessing mutable state from jobs.
        // Just keep in mind that you must use NativeContainers for both input and output.
        public NativeArray<float> maxAngles;
        public NativeArray<float> maxSpeeds;
        public NativeArray<float> maxTimeOffsets;
        public NativeArray<float> resultAngles;
        public float time;

        // The code actually running on the job
        public void Execute(int i, TransformAccess transform)
        {
            // In degrees. With maxAngle 30, speed 2 and offset 0, time 0.785 gives 30 * sin(1.57),
            // about 30.
            var angle = maxAngles[i] * math.sin((time + maxTimeOffsets[i]) * maxSpeeds[i]);
            // Rotates about local Z and replaces any previous local rotation.
            transform.localRotation = quaternion.AxisAngle(RotationAxis, math.radians(angle));
            resultAngles[i] = angle;
        }
    }
}
