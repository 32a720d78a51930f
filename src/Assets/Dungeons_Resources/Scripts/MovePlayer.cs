/*
 * After delay seconds, via a DOTween delayed call, optionally turns the king character around,
 * then shifts the king's x position by units to the left or right.
 */
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class MovePlayer : MonoBehaviour
{
	public bool flip;
	public bool moveLeft;
	public float units;
	public float delay;

	public void MoveKing()
	{
		DOVirtual.DelayedCall(delay, () =>
		{
			if (flip)
			{
				if (KingVariables._Character.IsFacingRight)
				{
					KingVariables._Character.Face(Character.FacingDirections.Left);
				}
				else
				{
					KingVariables._Character.Face(Character.FacingDirections.Right);
				}
			}
			if (moveLeft)
			{
				// Transform.position returns a copy, so the changed vector must be assigned back.
				var pos = KingVariables._theKing.transform.position;
				pos.x -= units;
				KingVariables._theKing.transform.position = pos;
			}
			else
			{
				var pos = KingVariables._theKing.transform.position;
				pos.x += units;
				KingVariables._theKing.transform.position = pos;
			}
		});
	}
}
