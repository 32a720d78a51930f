/*
 * Holds two public MMFeedbacks warning sets, scrapping and slicer.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class MechaHandFeedbacksController : MonoBehaviour
{
    public MMFeedbacks warningScrappingFeedbacks, warningSlicerFeedbacks;
}
