/*
 * Drives a two-stage blast effect. On enable it casts one ray toward finalTarget against the
 * Platforms layer and aims the sprite shader's _TargetPos at the first hit as a warning. After
 * warningTime it fires the animator's Active trigger, and a quarter second later it sets the
 * impact flag. FixedUpdate picks up that flag, stretches the target to finalTarget and starts
 * Impact over the hits from that single ray. The _hits list, the property block and the impact
 * flag carry state between OnEnable, the coroutine and FixedUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class ScrDragonInterfaseBlast : MonoBehaviour
{
    [SerializeField, BoxGroup("Parameters")] private float warningTime;
    [SerializeField, BoxGroup("Transforms")] private Transform finalTarget;
    [SerializeField, BoxGroup("Transforms")] private Transform target;
    [SerializeField, BoxGroup("Transforms")] private Transform sprite;
    private Animator animator;
    private Renderer rend;
    private MaterialPropertyBlock properties;
    [SerializeField, BoxGroup("Feedbacks")] private MMFeedbacks impactFeedbacks;
    [ReadOnly] private bool impact;
    
    private void OnEnable()
    {
        rend = sprite.GetComponent<Renderer>();
        print(rend.sharedMaterial.name);
        // The block is created once and reused across re-enables; reading it first keeps values
        // already set on the renderer.
        if (properties == null) properties = new MaterialPropertyBlock();
        rend.GetPropertyBlock(properties);
        animator = GetComponent<Animator>();
        filter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = LayerMask.GetMask("Platforms")
        };
        _hits = new List<RaycastHit2D>();
        StartCoroutine(RayTracking());
    }
    
      
    IEnumerator RayTracking()
    {
        // The direction is finalTarget minus this position, and with no distance given the ray is
        // not cut off at finalTarget, so platforms beyond it can also be recorded.
        Physics2D.Raycast(new Vector2(transform.position.x, transform.position.y), new Vector2(finalTarget.position.x - transform.position.x, finalTarget.position.y - transform.position.y), filter , _hits);
        if (_hits.Count > 0)
        {
            target.position = _hits[0].point;
            rend.GetPropertyBlock(properties);
            properties.SetVector("_TargetPos", target.position);
            rend.SetPropertyBlock(properties);
            
        }
        
        // Timeline example: warningTime 1 gives the Active trigger at 1 s and the impact flag at
        // 1.25 s.
        yield return new WaitForSeconds(warningTime);
        animator.SetTrigger("Active");
        yield return new WaitForSeconds(0.25f);
        impact = true;
        
    }

    void FixedUpdate()
    {
        // impact is cleared below, so each activation runs Impact and the retarget once.
        if (!impact) return;
        
        StartCoroutine(Impact());
        target.position = finalTarget.position;
        rend.GetPropertyBlock(properties);
        properties.SetVector("_TargetPos", target.position);
        rend.SetPropertyBlock(properties);
        impact = false;

    }

    private LayerMask _mask;
    private List<RaycastHit2D> _hits;
    private ContactFilter2D filter;
    private int contactNum;
    IEnumerator Impact()
    {
        if (_hits.Count > 0) {
            for (var i = 0; i < _hits.Count; i++)
            {
                var box = _hits[i].collider.GetComponent<BoxCollider2D>();
                if (box != null) box.enabled = false;
                var block = _hits[i].collider.GetComponent<MMFeedbacks>();
                block?.PlayFeedbacks();
                // Each hit gets the shared impact feedback moved to its point and turned to the
                // sprite's rotation, then one frame passes before it plays.
                var feedback = impactFeedbacks.gameObject;
                feedback.transform.position = _hits[i].point;
                feedback.transform.rotation = sprite.rotation;
                yield return null;
                impactFeedbacks?.PlayFeedbacks();
            }
        }
        
    }
}
