/*
 * Inspector buttons that rewrite spawn settings on every MMFeedbackInstantiateObject in this
 * object's children, inactive ones included.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class FeedbacksRotationFixer : MonoBehaviour
{
    [Button]
    public void Fix()
    {
        // Fix makes each feedback spawn at its own transform, inheriting its rotation and rotating
        // the offset.
        foreach (var instator in GetComponentsInChildren<MMFeedbackInstantiateObject>(true))
        {
            instator.instantiateOnThisPosition = true;
            instator.transformToInstantiate = instator.transform;
            instator.inheritRotation = true;
            instator.rotateOffset = true;
        }
    }

    [Button]
    public void Fix2()
    {
        foreach (var instator in GetComponentsInChildren<MMFeedbackInstantiateObject>(true))
        {
            // Fix2 undoes those settings only for feedbacks that spawn as children and switches
            // them to parent rotation; run after Fix, it wins for those.
            if (instator.instantiateAsChildren)
            {
                instator.instantiateOnThisPosition = false;
                instator.transformToInstantiate = null;
                instator.inheritRotation = false;
                instator.rotateOffset = false;
                instator.parentRotation = true;
            }
        }
    }
}
