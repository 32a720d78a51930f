using MoreMountains.CorgiEngine;
using UnityEngine;

/// <summary>
/// Opens an item box by animation, either on any trigger entry or, with activateByEvent, once
/// eventTrigger's Health reaches zero.
/// </summary>
public class ActivateItemAnimation : MonoBehaviour
{

    [SerializeField]
    private GameObject altarItem;
    public bool activateByEvent;
    public GameObject eventTrigger;
    protected bool boxOpened;
    protected Animator _animator;



    void Start()
    {
        _animator = GetComponent<Animator>();
    }

    void Update()
    {
        if (activateByEvent)
        {
            // Unity's null check also treats a destroyed eventTrigger as false. boxOpened makes
            // the open step, which also enables the altar item's collider, run only once.
            if (eventTrigger && !boxOpened)
            {
                if (eventTrigger.GetComponent<Health>().CurrentHealth == 0)
                {                   
                    _animator.SetBool("Open", true);
                    altarItem.GetComponent<CircleCollider2D>().enabled = true;
                    boxOpened = true;
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(!activateByEvent)
        _animator.SetBool("Open", true);
    }

    public void ActivateSelectedItemAnimation()
    {
        altarItem.GetComponent<Animator>().SetBool("elevate", true);
    }
}
