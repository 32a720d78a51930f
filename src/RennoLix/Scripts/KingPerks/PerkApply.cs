/*
 * On awake, passes its serialized perk ids and target behaviours to KingPerks.ApplyPerks.
 */
using UnityEngine;

public class PerkApply : MonoBehaviour
{
	[SerializeField]
	private KingPerks.PerkId[] perks;

	[SerializeField]
	private MonoBehaviour[] applyTo;

	public KingPerks.PerkId[] Perks => perks;

	public MonoBehaviour[] ApplyTo => applyTo;
	public void Awake()
	{
		KingPerks.ApplyPerks(this);
	}
}
