// Stand-in for Feel's MMFeedbackInstantiateObject, with the options this game added to it: instantiates its object when
// played, at the played position or at a transform of its own, with or without its rotation, as a child if asked.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [FeedbackPath("GameObject/Instantiate Object")]
    public class MMFeedbackInstantiateObject : MMFeedback
    {
        public GameObject GameObjectToInstantiate;
        public Vector3 PositionOffset;
        public Transform ParentTransform;

        public bool instantiateOnThisPosition;
        public Transform transformToInstantiate;
        public bool inheritRotation;
        public bool rotateOffset;
        public bool instantiateAsChildren;
        public bool parentRotation;

        // The last object made.
        public GameObject InstantiatedObject { get; protected set; }

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (!Active || GameObjectToInstantiate == null) return;

            Transform source = transformToInstantiate != null ? transformToInstantiate : transform;
            Vector3 basePosition = instantiateOnThisPosition ? source.position : position;
            Quaternion rotation = inheritRotation ? source.rotation : Quaternion.identity;
            Transform parent = instantiateAsChildren ? (ParentTransform != null ? ParentTransform : transform) : null;
            if (parentRotation && parent != null) rotation = parent.rotation;
            Vector3 offset = rotateOffset ? rotation * PositionOffset : PositionOffset;

            InstantiatedObject = parent != null
                ? Instantiate(GameObjectToInstantiate, basePosition + offset, rotation, parent)
                : Instantiate(GameObjectToInstantiate, basePosition + offset, rotation);
        }
    }
}
