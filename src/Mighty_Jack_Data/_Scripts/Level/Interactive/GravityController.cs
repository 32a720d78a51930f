/*
 * Rotates the character's gravity when it touches a side whose flag is set. Contact above takes
 * priority over left, and left over right. A left contact sets -90 degrees and a right contact
 * sets 90.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class GravityController : MonoBehaviour
{
	private CorgiController _corgiController;
	private CharacterGravity _characterGravity;

	public bool activateBellow = true;
	private float angulo = 0;
	public bool activateLeft = false;
	public bool activateRight = false;
	public bool activateAbove = false;
    void Start()
    {
	    _corgiController = GetComponent<CorgiController>();
	    _characterGravity = GetComponent<CharacterGravity>();
    }

    // Update is called once per frame
    void Update()
    {
	    if (_corgiController.State.IsCollidingAbove && activateAbove)
	    {
		    // angulo grows by 180 on every Update while touching above. The angles passed are 180,
		    // 360, 540 and so on.
		    _characterGravity.SetGravityAngle(angulo += 180);
	    }
	    else if (_corgiController.State.IsCollidingLeft && activateLeft)
	    {
		    _characterGravity.SetGravityAngle(-90);
	    }
	    else if (_corgiController.State.IsCollidingRight && activateRight)
	    {
		    _characterGravity.SetGravityAngle(90);
	    }
    }
}
