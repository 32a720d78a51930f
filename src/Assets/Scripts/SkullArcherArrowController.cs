using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Scripts.Controller.AchievementControllers;
using UnityEngine;

public class SkullArcherArrowController : MonoBehaviour
{
    [SerializeField] private float shootDelay = 0.1f;
    
    [SerializeField] private float destroyTime = 5f;
    [SerializeField] private float speed;
    [SerializeField] private float lifeTimeNailed;

    [SerializeField] private MMFeedbacks hitFeedbacks;
    [SerializeField] private MMFeedbacks hitAmbientFeedbacks;
    
    private bool _isNailed;
    private Vector3 _direction = Vector3.zero;
    private Rigidbody2D _rigidbody2D;
    private float _instantiateTime;

    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        _instantiateTime = Time.time;
        Destroy(gameObject, shootDelay + destroyTime);
    }

    void Update()
    {
        if(Time.time - _instantiateTime > shootDelay) 
            transform.position += Time.deltaTime * speed * _direction;
    }

    private void FixedUpdate()
    {
        if (_isNailed)
        {
            speed = 0;
            _rigidbody2D.velocity = Vector2.zero;
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezeAll;
        }
    }

    public void TargetPosition(Vector3 position)
    {
        TargetDirection((position - transform.position).normalized);
    }

    public void TargetDirection(Vector3 direction)
    {
        _direction = direction;
        var angle = Vector2.SignedAngle(Vector3.right, _direction);
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        Collide(other.gameObject);
    }
    
    
    void OnCollisionEnter2D(Collision2D collision2D)
    {
        Collide(collision2D.gameObject);
    }
    
    void Collide(GameObject other)
    {
        int otherLayer = 1 << other.layer;
        if (other.gameObject.name == "The King")
        {
            CancelInvoke("DestroyObject");
            hitAmbientFeedbacks?.StopFeedbacks();
            hitFeedbacks.PlayFeedbacks();
            return;
        }
        
        if ((otherLayer & LayerMask.GetMask("Enemies")) == 0)
        {
            if ((otherLayer & LayerMask.GetMask("FixedEnemies", "Dark")) == 0)
            {
                if ((otherLayer & LayerMask.GetMask("MovingPlatforms", "MovingOneWayPlatforms")) != 0)
                {
                    transform.SetParent(other.transform);
                }
                
                if (!hitFeedbacks || !hitFeedbacks.IsPlaying)
                {
                    hitAmbientFeedbacks?.PlayFeedbacks();
                }


                _isNailed = true;
                GetComponent<BoxCollider2D>().enabled = false;
                CancelInvoke("DestroyObject");
                Invoke("DestroyObject", lifeTimeNailed);
            }
        }
    }
    
    public void DestroyObject()
    {
        Destroy(gameObject);
    }
}
