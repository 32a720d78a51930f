/*
 * A pickup that plays the same freeze and power-up sequence as GotWallJump but grants no ability
 * itself. It only saves an optional flag under _variableToSave and then runs the flowchart's Init
 * block if one is set. Pick starts the coroutine, and the King stays frozen with gravity off for
 * 6.25 seconds.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Fungus;
using UnityEngine;

public class GotWeaponItem : PickableItem
{
    private Collider2D _collider2D;
    private FreezeKingScript _freezeKingScript;
    private Animator _kingAnimator;
    [SerializeField] private Flowchart _flowchart;
    [SerializeField] private GameObject _sprite;
    [SerializeField] private string _variableToSave;
    private MMFeedbacks _kingFeedbacks;

    protected override void Start()
    {
        base.Start();
        _freezeKingScript = GetComponent<FreezeKingScript>();
        _kingAnimator = KingVariables._kingAnimator;
        _kingFeedbacks = KingVariables._theKing.GetComponentsInChildren<MMFeedbacks>()
            .FirstOrDefault(f => f.name == "FBPowerUp");
        _kingFeedbacks?.Initialization();
    }

    protected override void Pick()
    {
        StartCoroutine(PickWeaponItem());
    }

    private System.Collections.IEnumerator PickWeaponItem()
    {
        _freezeKingScript.FreezeKing();
        _freezeKingScript.GravityOff();
        _sprite.SetActive(false);
        // An empty _variableToSave means nothing is saved.
        if (_variableToSave.Length > 0) ESAsync.Save(_variableToSave, true);
        _kingAnimator.SetBool("PowerUp", true);
        _kingFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(6.25f);
        _kingAnimator.SetBool("PowerUp", false);
        _freezeKingScript.UnFreezeKing();
        _freezeKingScript.GravityOn();
        // A missing flowchart is skipped, so this item can be used without any follow-up dialogue.
        if (_flowchart) _flowchart.ExecuteBlock("Init");
    }
}
