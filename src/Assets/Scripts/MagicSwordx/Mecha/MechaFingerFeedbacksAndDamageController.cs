using MoreMountains.Feedbacks;
using UnityEngine;

/// <summary>
/// Class holding references to mecha attack fingers, their feedbacks and their damages.
/// </summary>
public class MechaFingerFeedbacksAndDamageController : MonoBehaviour
{
    /// <summary>
    /// All fields are assigned in the Inspector. This class holds references for other scripts and
    /// runs no logic itself.
    /// </summary>
    [Header("Feedbacks")]
    public MMFeedbacks warningFingerVerticalFeedbacks;
    public MMFeedbacks warningFingerVerticalPlatformImpactFeedbacks;
    public MMFeedbacks warningCuttingFeedbacks;
    public MMFeedbacks warningSlicerFeedbacks;

    [Header("Damage")]
    public GameObject fingerVerticalDamage;
    public GameObject fingerTipDamage;
    public GameObject fingerScrappingDamage;
}
