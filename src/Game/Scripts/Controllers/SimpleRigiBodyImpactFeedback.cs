/*
 * Plays impactFeedback whenever a 2D collision comes from an object whose layer is in
 * _layerMaskAffect. Collisions from other layers are ignored.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class SimpleRigiBodyImpactFeedback : MonoBehaviour
{
    [SerializeField] private MMFeedbacks impactFeedback;
    [SerializeField] private LayerMask _layerMaskAffect;
    
    void OnCollisionEnter2D(Collision2D other)
    {
        if (MMLayers.LayerInLayerMask(other.gameObject.layer, _layerMaskAffect))
        {
            impactFeedback?.PlayFeedbacks();
        }
    }

}
