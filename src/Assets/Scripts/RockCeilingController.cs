using MoreMountains.CorgiEngine;
using UnityEngine;

public class RockCeilingController : MonoBehaviour
{
    private CorgiController _corgicontroller;
    
    void Awake()
    {
        _corgicontroller=GetComponent<CorgiController>();
    }
    
    void Update()
    {
        if (_corgicontroller.State.IsGrounded)
        {
            DestroyRock();
        }
    }

    void DestroyRock()
    {
        Destroy(this.gameObject);
    }
}
