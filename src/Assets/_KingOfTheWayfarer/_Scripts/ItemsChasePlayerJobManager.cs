/*
 * Moves every registered chasing item toward the king with a Burst parallel job each physics step.
 * Items register through the static AddItem, which creates the single manager GameObject on first
 * use, and unregister through RemoveItem. FixedUpdate completes the job scheduled on the step
 * before, writes its results to those rigidbodies, rebuilds the native arrays from the current
 * list and schedules the next job. Each computed position is therefore applied one physics step
 * later.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class ItemsChasePlayerJobManager : MonoBehaviour
{
    private static readonly List<ItemsChasePlayerConfig> Configs = new List<ItemsChasePlayerConfig>();
    private static bool _managerCreated;
    private static bool _listModified;

    private readonly List<ItemsChasePlayerConfig> _cachedConfigs = new List<ItemsChasePlayerConfig>();

    private bool _arraysCreated;
    private bool _firstIteration = true;

    private JobHandle _jobHandle;

    #region arrays

    private NativeArray<float2> _chaseItemPositions;
    private NativeArray<float> _chaseItemSpeeds;
    private NativeArray<float> _chaseItemDistances;
    
    private NativeArray<float2> _results;

    #endregion

    #region ManagerStuffs

    public static void AddItem(ItemsChasePlayerConfig config)
    {
        if (_managerCreated == false)
        {
            var newGameObject = new GameObject
            {
                name = nameof(ItemsChasePlayerJobManager)
            };

            newGameObject.AddComponent<ItemsChasePlayerJobManager>();

            _managerCreated = true;
        }

        Configs.Add(config);
        _listModified = true;
    }

    public static void RemoveItem(ItemsChasePlayerConfig config)
    {
        // Removal matches by rigidbody, so every config for the same body is removed, and removing
        // an item that was never registered does nothing.
        Configs.RemoveAll(c => c.rigidbody == config.rigidbody);
        _listModified = true;
    }

    #endregion


    private void FixedUpdate()
    {
        // Completing comes first because the previous job still writes into _results, which must
        // be read before the arrays are disposed and reallocated.
        _jobHandle.Complete();
        CheckResults();
        DisposeArrays();
        CreateAndPopulateArrays();

        var kingPosition = (float2)(Vector2)KingVariables._theKing.transform.position;
        var job = new ItemChaseJob
        {
            kingPosition = kingPosition,
            fixedDeltaTime = Time.fixedDeltaTime,
            chaseItemPositions = _chaseItemPositions,
            chaseItemSpeeds = _chaseItemSpeeds,
            chaseItemDistances = _chaseItemDistances,
            results = _results
        };

        _jobHandle = job.Schedule(_cachedConfigs.Count, 32);
    }

    private void OnDestroy()
    {
        _jobHandle.Complete();
        // Clearing the flag lets the next AddItem create a new manager once this one is destroyed.
        _managerCreated = false;
        DisposeArrays();
    }

    private void CreateAndPopulateArrays()
    {
        _cachedConfigs.Clear();

        // Configs whose rigidbody has been destroyed are left out, so array index i always matches
        // _cachedConfigs[i].
        _cachedConfigs.AddRange(Configs.FindAll(c => c.rigidbody != null));
        _chaseItemPositions =
            new NativeArray<float2>(_cachedConfigs.Count, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        _chaseItemSpeeds =
            new NativeArray<float>(_cachedConfigs.Count, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        _chaseItemDistances =
            new NativeArray<float>(_cachedConfigs.Count, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        
        _results = new NativeArray<float2>(_cachedConfigs.Count, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        

        for (var i = 0; i < _cachedConfigs.Count; i++)
        {
            var config = _cachedConfigs[i];

            _chaseItemPositions[i] = config.rigidbody.position;
            _chaseItemSpeeds[i] = config.speed;
            _chaseItemDistances[i] = config.distance;
        }

        _arraysCreated = true;
    }

    private void DisposeArrays()
    {
        if (_arraysCreated == false)
            return;

        _chaseItemPositions.Dispose();
        _chaseItemSpeeds.Dispose();
        _chaseItemDistances.Dispose();
        _results.Dispose();

        _arraysCreated = false;
    }

    private void CheckResults()
    {
        // Results are applied to the list captured when the job was scheduled. On the first step
        // that list is empty, so arrays that were never allocated are not read.
        for (var i = 0; i < _cachedConfigs.Count; i++)
        {
            if (_cachedConfigs[i].rigidbody == null)
                continue;
            _cachedConfigs[i].rigidbody.position = _results[i];
        }
    }

    #region Job

    [BurstCompile]
    private struct ItemChaseJob : IJobParallelFor
    {
        public float2 kingPosition;
        public float fixedDeltaTime;

        public NativeArray<float2> chaseItemPositions;
        public NativeArray<float> chaseItemSpeeds;
        public NativeArray<float> chaseItemDistances;
        
        public NativeArray<float2> results;
        
        public void Execute(int i)
        {
            var rigidbodyPosition = chaseItemPositions[i];

            var direction = kingPosition - rigidbodyPosition;

            if (math.isnan(direction.x) || math.isnan(direction.y))
            {
                results[i] = kingPosition;
                return;
            }

            // remap maps the remaining length from the range [distance, 0] to [speed*0.2, speed],
            // so items speed up as they close in. With distance 6 and speed 10, a length of 6
            // gives 2, a length of 3 gives 6 and a length of 0 gives 10. remap does not clamp, so
            // lengths beyond distance give less than 20% of the speed.
            var speedRemapped =
                math.remap(chaseItemDistances[i], 0, chaseItemSpeeds[i] * 0.2f, chaseItemSpeeds[i],
                    math.length(direction));
            

            // A zero distance makes remap divide by zero, and a zero direction cannot be
            // normalized; when either gives NaN the item is placed on the king.
            if (math.isnan(speedRemapped))
            {
                results[i] = kingPosition;
                return;
            }
            
            var kingChaseAttempPosition =
                rigidbodyPosition + math.normalize(direction) * (speedRemapped * fixedDeltaTime);

            if (math.isnan(kingChaseAttempPosition.x) || math.isnan(kingChaseAttempPosition.y))
            {
                results[i] = kingPosition;
                return;
            }

            results[i] = kingChaseAttempPosition;
        }
    }

    #endregion
}

public class ItemsChasePlayerConfig
{
    public Rigidbody2D rigidbody;
    public float speed;
    public float distance;
}
