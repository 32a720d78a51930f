/*
 * Publishes this object's Animator and the lost soul Animator to KingVariables in Awake, so other
 * code can use them from its Start.
 */
using UnityEngine;

public class ScrLastHeartAnim : MonoBehaviour
{
    [SerializeField] private Animator lostsoul;
    private void Awake()
    {

        KingVariables._lastHeartAnim = GetComponent<Animator>();
        KingVariables._lostSoulAnim = lostsoul;
    }
}
