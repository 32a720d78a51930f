/*
 * Forwards each of its parameterless public calls to the assigned BossSlimeController; the spit
 * call is started as a coroutine on this component, so the shots stop if this object is disabled
 * or destroyed.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;

public class BossSlimeAnimatorController : MonoBehaviour
{
    public BossSlimeController _BossSlimeController;
    public void acidRain()
    {
        _BossSlimeController.awakeAcidRain();
    }
    public void spite()
    {
        StartCoroutine(_BossSlimeController.repeatSpit());
    }
    public void jumpDecision()
    {
        _BossSlimeController.jumpDecision();
    }
    public void jump()
    {
        _BossSlimeController.jumpAttack();
    }
    public void stopAllInvoke()
    {
        _BossSlimeController.stopInvoke();
    }
   

}
