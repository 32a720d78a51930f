// Stand-in for MoreMountains Tools' MMPath: points relative to the object's starting position. Something else moves the
// object towards CurrentPoint(); when it gets within MinDistanceToGoal the path moves on to the next point, looping,
// going back and forth or stopping at the end as its cycle option says. With the members this game added to it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMPathMovementElement
    {
        public Vector3 PathElementPosition;
        public float Delay;
    }

    public class MMPath : MonoBehaviour
    {
        public enum CycleOptions { BackAndForth, Loop, OnlyOnce }
        public enum MovementDirection { Ascending, Descending }

        public CycleOptions CycleOption = CycleOptions.Loop;
        public MovementDirection LoopInitialMovementDirection = MovementDirection.Ascending;
        public List<MMPathMovementElement> PathElements = new List<MMPathMovementElement>();
        public float MinDistanceToGoal = 0.1f;

        // Whether the end of a path that plays only once has been reached.
        public bool EndReached => _endReached;

        protected Vector3 _originalTransformPosition;
        protected bool _originalTransformPositionStatus;
        protected int _currentIndex;
        protected int _direction = 1;
        protected bool _endReached;
        protected bool _initialized;

        protected virtual void Start()
        {
            if (!_initialized) Initialization();
        }

        public virtual void Initialization()
        {
            _initialized = true;
            if (!_originalTransformPositionStatus)
            {
                _originalTransformPosition = transform.position;
                _originalTransformPositionStatus = true;
            }
            _endReached = false;
            _direction = LoopInitialMovementDirection == MovementDirection.Ascending ? 1 : -1;
            _currentIndex = 0;
            if (_direction < 0 && CycleOption == CycleOptions.Loop && PathElements != null && PathElements.Count > 0)
                _currentIndex = PathElements.Count - 1;
        }

        // The game's own: starts the path again from where the object stands now.
        public virtual void InitFalso()
        {
            _originalTransformPositionStatus = false;
            Initialization();
        }

        public virtual Vector3 GetOriginalTransformPosition() => _originalTransformPosition;

        // The point the object is heading for, in world space.
        public virtual Vector3 CurrentPoint()
        {
            if (PathElements == null || PathElements.Count == 0) return _initialized ? _originalTransformPosition : transform.position;
            _currentIndex = Mathf.Clamp(_currentIndex, 0, PathElements.Count - 1);
            return (_initialized ? _originalTransformPosition : transform.position) + PathElements[_currentIndex].PathElementPosition;
        }

        // The game's own: makes the point of that index the one to head for.
        public virtual void CurrentIndex(int index)
        {
            if (PathElements == null || PathElements.Count == 0) return;
            _currentIndex = Mathf.Clamp(index, 0, PathElements.Count - 1);
            _endReached = false;
        }

        // Turns back: the point the object came from becomes the one to head for.
        public virtual void ChangeDirection()
        {
            _direction = -_direction;
            _endReached = false;
            _currentIndex = NextIndex(_currentIndex, ref _direction);
        }

        protected virtual void Update()
        {
            if (!_initialized || PathElements == null || PathElements.Count == 0 || _endReached) return;
            if (Vector3.Distance(transform.position, CurrentPoint()) >= MinDistanceToGoal) return;

            if (CycleOption == CycleOptions.OnlyOnce && IsLastIndex())
            {
                _endReached = true;
                return;
            }
            _currentIndex = NextIndex(_currentIndex, ref _direction);
        }

        bool IsLastIndex() => _direction > 0 ? _currentIndex >= PathElements.Count - 1 : _currentIndex <= 0;

        int NextIndex(int index, ref int direction)
        {
            int count = PathElements == null ? 0 : PathElements.Count;
            if (count <= 1) return 0;
            int next = index + direction;
            switch (CycleOption)
            {
                case CycleOptions.Loop:
                    return (next % count + count) % count;
                case CycleOptions.BackAndForth:
                    if (next < 0 || next >= count)
                    {
                        direction = -direction;
                        next = index + direction;
                    }
                    return next;
                default:
                    return Mathf.Clamp(next, 0, count - 1);
            }
        }
    }
}
