/*
 * Shakes the ProCamera2D camera when played, using either custom parameters or a preset, as
 * shakeType selects. The HideIf and ShowIf attributes read IsCustom, so the inspector shows only
 * the fields for the chosen mode. In preset mode, constantShake chooses between a constant shake
 * named by a string and a one-off preset picked from a dropdown that GetShakePresets fills.
 * Stopping ends the constant shake over 0.3 or stops normal shaking.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

[FeedbackPath("Vibration/Camera Vibration")]
public class CameraShakeFeedback : MMFeedback
{
    private enum ShakeType
    {
        Custom,
        Preset
    }

    [SerializeField] [Header("Shake Settings")]
    private ShakeType shakeType;

    [SerializeField] [DropdownAttribute("GetShakePresets")] [HideIf("IsCustom")]
    private ShakePreset shakePreset;

    [SerializeField] [HideIf("IsCustom")] private string constantShakePreset;

    [SerializeField] [HideIf("IsCustom")] private bool constantShake;
    [SerializeField] [ShowIf("IsCustom")] private float duration;
    [SerializeField] [ShowIf("IsCustom")] private int vibration;
    [SerializeField] [ShowIf("IsCustom")] private float randomness;
    [SerializeField] [ShowIf("IsCustom")] private float initialAngle;
    [SerializeField] [ShowIf("IsCustom")] private float smoothness;
    [SerializeField] [ShowIf("IsCustom")] private bool ignoreTimeScale;
    [SerializeField] [ShowIf("IsCustom")] private Vector2 maxMovement;
    [SerializeField] [ShowIf("IsCustom")] private Vector3 maxRotation;

    private bool IsCustom
    {
        get { return shakeType == ShakeType.Custom; }
    }

    private List<ShakePreset> GetShakePresets()
    {
        // Gives the dropdown an empty list when no shake instance exists, for example in a scene
        // without one, so the Instance property is never dereferenced.
        if (!ProCamera2DShake.Instance) return new List<ShakePreset>();

        return ProCamera2DShake.Instance.ShakePresets;
    }

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        // Playing does nothing while the feedback is inactive or when the scene has no shake
        // component.
        if (!Active || !ProCamera2DShake.Instance) return;

        if (IsCustom)
            ProCamera2DShake.Instance.Shake(duration, maxMovement,
                vibration, randomness, initialAngle, maxRotation,
                smoothness, ignoreTimeScale);
        else if (constantShake)
            ProCamera2DShake.Instance.ConstantShake(constantShakePreset);
        else
            ProCamera2DShake.Instance.Shake(shakePreset);
    }

    protected override void CustomStopFeedback(Vector3 position,
        float attenuation = 1)
    {
        // Chooses the stop call by constantShake alone and does not check shakeType.
        if (constantShake)
            ProCamera2DShake.Instance.StopConstantShaking(0.3f);
        else
            ProCamera2DShake.Instance.StopShaking();
    }
}
