/*
 * A pickup that grants wall jumping and wall clinging with a power-up sequence. Start caches the
 * freeze script, the King's animator and his MMFeedbacks named FBPowerUp. Pick runs a coroutine
 * that freezes the King with gravity off and hides the sprite. It saves two flags, permits both
 * abilities and plays the power-up animation for 6.25 seconds. It then releases the King and runs
 * the flowchart's Init block.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Fungus;
using UnityEngine;

public class GotWallJump : PickableItem
{
    private Collider2D _collider2D;
    private FreezeKingScript _freezeKingScript;
    private Animator _kingAnimator;
    [SerializeField] private Flowchart _flowchart;
    [SerializeField] private GameObject _sprite;
    private MMFeedbacks _kingFeedbacks;

    protected override void Start()
    {
        base.Start();
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _kingAnimator = KingVariables._kingAnimator;
        _kingFeedbacks = KingVariables._theKing.GetComponentsInChildren<MMFeedbacks>()
            .FirstOrDefault(f => f.name == "FBPowerUp");
        // The feedback is looked up by name and may not exist, so every use is null-conditional.
        _kingFeedbacks?.Initialization();
    }

    protected override void Pick()
    {
        StartCoroutine(PickWallJump());
    }

    private System.Collections.IEnumerator PickWallJump()
    {
        _freezeKingScript.FreezeKing();
        _freezeKingScript.GravityOff();
        _sprite.SetActive(false);
        ESAsync.Save("GotWallJump", true);
        ESAsync.Save("HaveWallJump", true);
        // Both abilities are permitted right away, while the King is still frozen.
        KingVariables._characterWalljump.AbilityPermitted = true;
        KingVariables._characterWallClinging.AbilityPermitted = true;
        _kingAnimator.SetBool("PowerUp", true);
        _kingFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(6.25f);
        _kingAnimator.SetBool("PowerUp", false);
        _freezeKingScript.UnFreezeKing();
        _freezeKingScript.GravityOn();
        // Unlike GotWeaponItem, this call has no null check, so a flowchart must be assigned.
        _flowchart.ExecuteBlock("Init");
    }
}
