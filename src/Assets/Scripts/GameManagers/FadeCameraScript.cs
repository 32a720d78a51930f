/*
 * When any collider enters this trigger, moves the player character to the position of this
 * object's first child, covering the move with a screen fade. TransitionCoroutine freezes the
 * character and turns gravity off, fades in, moves it, turns gravity back on, waits, fades out and
 * then unfreezes it. The freeze coroutine handle is static, so all instances share it and any one
 * of them can stop another's freeze.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

[ExecuteAlways]
public class FadeCameraScript : MonoBehaviour
{
    public float transitionDuration = 1f;
    private Character _character;
    private Vector3 positionToTp;

    private GameObject _kingObject;
    public bool DrawGizmos = false;

    private static Coroutine _freezeCoroutine;

    void Start()
    {
        _kingObject = KingVariables._theKing;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The destination is read from child 0 on each entry, so that child must exist; the
        // entering collider is not filtered by tag.
        positionToTp = gameObject.transform.GetChild(0).transform.position;
        _character = KingVariables._Character;
        StartCoroutine(TransitionCoroutine());
    }

    IEnumerator TransitionCoroutine()
    {
        FreezeKing();
        GravityOff();
        
        // With transitionDuration 1 the steps are: fade 1 s, move, wait 4 s, fade out over 1 s,
        // then 0.5 s before unfreezing. With 0, both fades and the long wait are skipped.
        if( transitionDuration != 0){
            MMFadeInEvent.Trigger(transitionDuration, MMTween.MMTweenCurve.LinearTween);
            yield return new WaitForSeconds(transitionDuration);
        }

        _kingObject.transform.position = positionToTp;
        GravityOn();
        
        if (transitionDuration != 0)
        {
            yield return new WaitForSeconds(transitionDuration * 4);
            MMFadeOutEvent.Trigger(transitionDuration, MMTween.MMTweenCurve.LinearTween);
        }

        yield return new WaitForSeconds(transitionDuration / 2);
        UnFreezeKing();
    }
    
    public void FreezeKing()
    {
        if (_freezeCoroutine != null)
        {
            StopCoroutine(_freezeCoroutine);
        }

        _freezeCoroutine = StartCoroutine(FreezeKingCoroutine());
    }

    /// <summary>
    /// Reapplies the freeze on each of 30 frames. Only the first frame clears the full force; later
    /// frames clear only horizontal force. After the loop the character stays frozen until
    /// UnFreezeKing.
    /// </summary>
    IEnumerator FreezeKingCoroutine(int frames = 30)
    {
         for (int i = 0; i < frames; i++)
         {
            if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing")) //Stop dashing if is during freezing
            {
                KingVariables._characterDash.StopDash();
            }
            
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            if(i == 0)
                KingVariables._Character._controller.SetForce(Vector2.zero);
            
            KingVariables._Character._controller.SetHorizontalForce(0);
            KingVariables._characterHorizontalMovement.FullyDisableHorizontalMovementController();
            KingVariables._health.Invulnerable = true;
            yield return null;
         }
    }

    public void UnFreezeKing()
    {
        // Stops any freeze loop that is still running so it cannot freeze the character again
        // after control is restored.
        if (_freezeCoroutine != null)
        {
            StopCoroutine(_freezeCoroutine);
        }
        
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        KingVariables._characterHorizontalMovement.EnableHorizontalMovementController();
        KingVariables._health.Invulnerable = false;
    }
    
    protected virtual void OnDrawGizmos()
    {
        if (!DrawGizmos)
        { 
            return; 
        }

        Gizmos.color = Color.green;
        
        Gizmos.DrawWireSphere(transform.position, 1);
        Gizmos.DrawLine(transform.position, gameObject.transform.GetChild(0).transform.position);
        Gizmos.color = Color.blue;
        
        Gizmos.DrawWireSphere((gameObject.transform.GetChild(0).transform.position), (0.5f));
    }
    
    public void GravityOn()
    {
        KingVariables._corgiController.GravityActive(true);
    }

    public void GravityOff()
    {
        KingVariables._corgiController.GravityActive(false);
    }
}
