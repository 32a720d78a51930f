// Stand-in for the Corgi Engine's MovingPlatform (as this game had it): moves along its path points (relative to where it
// started) at MovementSpeed, looping, going back and forth or stopping at the end, or goes to one point and stops there;
// its CurrentSpeed is what it moved last frame (the controllers standing on it ride along); back to its start when the
// player respawns, if asked.
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Moves itself with Vector3.MoveTowards at a constant MovementSpeed, where the engine's
    /// platform builds on MMPathMovement with its acceleration types; here OnlyOnce and
    /// StopAtBounds both just stop at the last point.
    /// </summary>
    public class MovingPlatform : MonoBehaviour, MMEventListener<CorgiEngineEvent>
    {
        public enum CycleOptions { BackAndForth, Loop, OnlyOnce, StopAtBounds }

        public CycleOptions CycleOption = CycleOptions.BackAndForth;
        public List<MMPathMovementElement> PathElements = new List<MMPathMovementElement>();
        public float MovementSpeed = 1f;
        public float MinDistanceToGoal = 0.01f;
        public bool ResetPositionWhenPlayerRespawns;

        public Vector3 CurrentSpeed { get; set; }
        public bool EndReached { get; protected set; }
        protected int CurrentIndex { get; set; }

        protected Vector3 _originalTransformPosition;
        protected bool _originalSet;
        protected int _direction = 1;
        protected int _goToIndex = -1;
        protected float _waitUntil;
        protected Vector3 _lastPosition;

        protected virtual void Awake()
        {
            if (!_originalSet) UpdateOriginalTransformPosition(transform.position);
            _lastPosition = transform.position;
        }

        protected virtual void OnEnable() => this.MMEventStartListening<CorgiEngineEvent>();

        protected virtual void OnDisable() => this.MMEventStopListening<CorgiEngineEvent>();

        // The path's points are relative to this position.
        public virtual void UpdateOriginalTransformPosition(Vector3 newOriginalTransformPosition)
        {
            _originalTransformPosition = newOriginalTransformPosition;
            _originalSet = true;
        }

        protected virtual Vector3 PointPosition(int index) => _originalTransformPosition + PathElements[index].PathElementPosition;

        public virtual void SetMovementSpeed(float movementSpeed)
        {
            MovementSpeed = movementSpeed;
        }

        // Heads for that point and stops once there.
        public virtual void GoToPathIndex(int index)
        {
            if (PathElements == null || PathElements.Count == 0) return;
            _goToIndex = Mathf.Clamp(index, 0, PathElements.Count - 1);
            CurrentIndex = _goToIndex;
            EndReached = false;
        }

        public virtual void GoToPathIndexZero() => GoToPathIndex(0);

        public virtual void ResetEndReached()
        {
            EndReached = false;
        }

        protected virtual void Update()
        {
            if (PathElements == null || PathElements.Count == 0 || EndReached || MovementSpeed <= 0f) return;
            if (Time.time < _waitUntil) return;
            CurrentIndex = Mathf.Clamp(CurrentIndex, 0, PathElements.Count - 1);
            Vector3 target = PointPosition(CurrentIndex);
            transform.position = Vector3.MoveTowards(transform.position, target, MovementSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.position, target) > MinDistanceToGoal) return;

            transform.position = target;
            _waitUntil = Time.time + PathElements[CurrentIndex].Delay;
            if (_goToIndex >= 0)
            {
                _goToIndex = -1;
                EndReached = true;
                return;
            }
            NextIndex();
        }

        protected virtual void NextIndex()
        {
            int count = PathElements.Count;
            if (count <= 1) { EndReached = true; return; }
            int next = CurrentIndex + _direction;
            switch (CycleOption)
            {
                case CycleOptions.Loop:
                    CurrentIndex = (next % count + count) % count;
                    break;
                case CycleOptions.BackAndForth:
                    if (next < 0 || next >= count) { _direction = -_direction; next = CurrentIndex + _direction; }
                    CurrentIndex = next;
                    break;
                default:
                    if (next < 0 || next >= count) EndReached = true;
                    else CurrentIndex = next;
                    break;
            }
        }

        protected virtual void LateUpdate()
        {
            if (Time.deltaTime > 0f) CurrentSpeed = (transform.position - _lastPosition) / Time.deltaTime;
            _lastPosition = transform.position;
        }

        public virtual void OnMMEvent(CorgiEngineEvent engineEvent)
        {
            if (engineEvent.EventType != CorgiEngineEventTypes.Respawn || !ResetPositionWhenPlayerRespawns) return;
            transform.position = _originalTransformPosition;
            _lastPosition = transform.position;
            CurrentIndex = 0;
            _direction = 1;
            _goToIndex = -1;
            EndReached = false;
        }
    }
}
