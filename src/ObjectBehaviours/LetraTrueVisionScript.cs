/*
 * Does nothing unless the AskedOracle key existed at Start. After that, it enables this object's
 * collider only while some crystal arrow is closer than 14 units. The first time the collider is
 * enabled, it saves a key named after this object and plays the map feedback.
 */
using NaughtyAttributes;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Linq;
using UnityEngine;
using MoreMountains.Feedbacks;

public class LetraTrueVisionScript : MonoBehaviour
{
    private BoxCollider2D boxCollider2D;
    private bool askedOracle;

    [SerializeField] private MMFeedbacks mapFeedbacks;
    
    
    // Start is called before the first frame update
    void Start()
    {
        boxCollider2D = GetComponent<BoxCollider2D>();
        // This is read only once, so an AskedOracle key saved later takes effect only when the
        // object starts again.
        askedOracle = ESAsync.KeyExists("AskedOracle");
    }

    // Update is called once per frame
    void Update()
    {
        if(askedOracle)
        {
            // Any returns false on an empty arrow list, so the collider stays off when no arrows
            // exist.
            boxCollider2D.enabled = NewCrystalArrowController.CrystalArrows.Any(arrow => Vector2.Distance(arrow.transform.position, transform.position) < 14);

            if (boxCollider2D.enabled && !ESAsync.KeyExists(gameObject.name))
            {
                ESAsync.Save(gameObject.name, true);
                mapFeedbacks?.PlayFeedbacks();
            }
        }
        
    }
}
