using MoreMountains.CorgiEngine;
using UnityEngine;

public class ParaBorrar : MonoBehaviour
{
    private CharacterHorizontalMovement _characterHorizontalMovement;
    // Start is called before the first frame update
    void Start()
    {
        _characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
        // Starting after 3 seconds, calls andar once a second. Needs CharacterHorizontalMovement
        // on this object.
        InvokeRepeating("andar",3,1);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void andar()
    {
        _characterHorizontalMovement.SetHorizontalMove(-10);
    }
}
