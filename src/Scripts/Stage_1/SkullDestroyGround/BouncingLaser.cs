/*
 * Moves a projectile along transform.right each physics step and reflects it off colliders in
 * bounceLayers; when bounces run out a hit plays the destroy feedbacks and removes it.
 */
using System.Linq;
using MoreMountains.Feedbacks;
using UnityEngine;

public class BouncingLaser : MonoBehaviour
{
   [SerializeField] private float speed;
   [SerializeField] private int bounceAmount;
   [SerializeField] private float destroyTime;
   [SerializeField] private LayerMask bounceLayers;
   [SerializeField] private Transform rayCastLimit;
   [SerializeField] private MMFeedbacks bounceLaserFeedbacks;
   [SerializeField] private MMFeedbacks destroyLaserFeedbacks;
   
   private Rigidbody2D _rigidbody2D;
   private Vector2 _lastNormal;
   private RaycastHit2D[] _hits = new RaycastHit2D[1];
   
   private void Awake()
   {
      _rigidbody2D = GetComponent<Rigidbody2D>();
   }

   private void Start()
   {
      Invoke(nameof(DestroyMe), destroyTime);
   }

   private void FixedUpdate()
   {
      _rigidbody2D.position += (Vector2)transform.right * (speed * Time.fixedDeltaTime);
   }

   private void OnCollisionEnter2D(Collision2D other)
   {
      // Hits on other layers neither bounce, count nor play feedbacks.
      if (!bounceLayers.Match(other.gameObject)) return;
      
      bounceLaserFeedbacks?.PlayFeedbacks();
      if (bounceAmount > 0)
      {
         var contacts = other.contacts.Select(c => c.normal);
         var normal = contacts.FirstOrDefault(n => n != _lastNormal);
         if (normal != default)
         {
            float angle = Vector2.SignedAngle(transform.right, -normal);
            // Mirror over the surface: for example travelling down (0,-1) onto a floor with normal
            // (0,1) gives angle 0 and new direction (0,1).
            Vector3 direction = Quaternion.AngleAxis(2f * angle, Vector3.forward) * -transform.right;
            transform.right = direction;
            
            bounceAmount--;
            // Restarting the timer makes the laser expire destroyTime after its last bounce; for
            // example destroyTime 2 and a bounce at 1.5 s give expiry at 3.5 s.
            CancelInvoke(nameof(DestroyMe));
            Invoke(nameof(DestroyMe), destroyTime);
            _lastNormal = normal;
            return;
         }
      }
      else
      {
         destroyLaserFeedbacks?.PlayFeedbacks();
         Destroy(gameObject);
      }
   }
   
   private void DestroyMe()
   {
      destroyLaserFeedbacks?.PlayFeedbacks();
      Destroy(gameObject);
   }
}
