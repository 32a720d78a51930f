/*
 * Moves a set of transforms up and down along a sine wave using a Burst-compiled parallel
 * transform job. Start records each object's starting position and a random phase in persistent
 * native arrays. Update completes the previous job, then schedules a new one with the current
 * angle. OnDestroy waits for the last job and frees the arrays.
 */
using System.Linq;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;

public class TransformSinMovementJob : MonoBehaviour
{
  [SerializeField] Transform[] transforms;
  [SerializeField] Vector3 movementAmplitude;
  [SerializeField] float speed;
  [SerializeField] bool localSpace;

  TransformAccessArray _transforms;
  NativeArray<float> _randomSeeds;
  NativeArray<float3> _initialPositions;
  /// <summary>
  /// Angle in radians. It grows by speed per second, so speed π gives one full swing every 2
  /// seconds.
  /// </summary>
  float _currentAngle;

  private JobHandle _handle;

  void Start()
  {
    if (transforms == null || transforms.Length == 0)
    {
      // Disabling the component stops Update from ever running with unallocated arrays;
      // OnDestroy's IsCreated checks then skip the disposal.
      enabled = false;
      return;
    }
    
    transforms = System.Linq.Enumerable.Where(transforms, t => t != null).ToArray();

    _transforms = new TransformAccessArray(transforms);
    _randomSeeds = new NativeArray<float>(transforms.Length, Allocator.Persistent);
    _initialPositions = new NativeArray<float3>(transforms.Length, Allocator.Persistent);

    for (var i = 0; i < transforms.Length; i++)
    {
      // The integer overload returns a whole number from 0 to 99, used as a phase offset so the
      // objects do not move in step.
      _randomSeeds[i] = UnityEngine.Random.Range(0, 100);
      _initialPositions[i] = localSpace ? transforms[i].localPosition : transforms[i].position;
    }
  }

  void Update()
  {
    // The previous job must finish before its native arrays are handed to a new job.
    _handle.Complete();
    var movementJob = new MovementJob
    {
      randomSeeds = _randomSeeds,
      initialPositions = _initialPositions,
      amplitude = movementAmplitude,
      localSpace = localSpace,
      currentAngle = _currentAngle
    };
    _handle = movementJob.Schedule(_transforms);
    // The angle advances after scheduling, so the job just scheduled uses the angle from before
    // this increment.
    _currentAngle += speed * Time.deltaTime;
  }

  void OnDestroy()
  {
    _handle.Complete();
    if (_transforms.isCreated)
    {
      _transforms.Dispose();
    }
    if (_randomSeeds.IsCreated)
    {
      _randomSeeds.Dispose();
    }
    if (_initialPositions.IsCreated)
    {
      _initialPositions.Dispose();
    }
  }

  [BurstCompile]
  public struct MovementJob : IJobParallelForTransform
  {
    public NativeArray<float> randomSeeds;
    public NativeArray<float3> initialPositions;
    public float3 amplitude;
    public bool localSpace;
    public float currentAngle;

    public void Execute(int index, TransformAccess transform)
    {
      if (localSpace)
      {
        // Offsets each axis from the recorded start: start + sin(angle + phase) × amplitude. The
        // position stays within ±amplitude of where it began.
        transform.localPosition = initialPositions[index] + math.sin(currentAngle + randomSeeds[index]) * amplitude;
      }
      else
      {
        transform.position = initialPositions[index] + math.sin(currentAngle + randomSeeds[index]) * amplitude;
      }
    }
  }
}
