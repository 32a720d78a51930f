/*
 * Destroys a falling slime on the frame its CorgiController reports landing. Before that it spawns
 * the optional explosion prefab at the ExplosionPos marker.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class SlimeDropCeilingController : MonoBehaviour
{

    private CorgiController _corgicontroller;
    public GameObject explosion;
    public GameObject ExplosionPos;

    private void Awake()
    {
        this._corgicontroller = this.GetComponent<CorgiController>();
    }

    private void Update()
    {
        if (_corgicontroller.State.JustGotGrounded)
        {
            if (explosion != null)
            {
                Instantiate(explosion, ExplosionPos.transform.position, Quaternion.identity);
            }
            // The object is destroyed even when no explosion prefab is set.
            Destroy(gameObject);
        }
    }
}
