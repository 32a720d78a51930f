/*
 * Pushes a mask transform and vanish-effect settings into global shader properties every frame.
 * Every material that reads those names sees the same values.
 */
using UnityEngine;

public class LastGaribaldiMaterialManager : MonoBehaviour
{
    /// <summary>
    /// Property IDs are looked up once and shared, so the per-frame calls avoid string lookups.
    /// </summary>
    private static readonly int LastGaribaldiMaskPosition = Shader.PropertyToID("LastGaribaldiMaskPosition");
    private static readonly int LastGaribaldiMaskRotation = Shader.PropertyToID("LastGaribaldiMaskRotation");
    private static readonly int LastGaribaldiEctoColor = Shader.PropertyToID("GaribaldiEctoColor");
    private static readonly int LastGaribaldiVanishColor = Shader.PropertyToID("GaribaldiVanishColor");
    private static readonly int LastGaribaldiMaskInvert = Shader.PropertyToID("LastGaribaldiMaskInvert");
    private static readonly int LastGaribaldiMaskStatus = Shader.PropertyToID("LastGaribaldiMaskStatus");
    private static readonly int LastGaribaldiEctoDefMod = Shader.PropertyToID("LastGaribaldiEctoDefMod");

    /// <summary>
    /// Cast to int for the shader, so Off sends 0 and On sends 1.
    /// </summary>
    private enum materialSwitch
    {
        Off,
        On
    }

    [SerializeField] private Transform _maskPositionTarget;
    
    [SerializeField] private bool updateEctoColor;
    [SerializeField] private Color _ectoColor;
    [SerializeField] private float ectoDefMod;
    [SerializeField] private Color _vanishColor;
    [SerializeField] private materialSwitch invertVanishMask;
    [SerializeField] private materialSwitch maskStatus;

    /// <summary>
    /// When set, the sent rotation is shifted by 180 degrees: a z of 30 sends -150.
    /// </summary>
    [HideInInspector] public bool negativeY;

    /// <summary>
    /// LateUpdate reads the target after Update has moved it this frame.
    /// </summary>
    private void LateUpdate()
    {
        SetMask();
        // When the flag is off, the colors are not sent, and the shader keeps whatever global
        // colors were last set.
        if (updateEctoColor)
        {
            SetEctoColor();
        }
    }

    private void SetMask()
    {
        // A Vector3 position is sent as a Vector4 with w set to zero.
        Shader.SetGlobalVector(LastGaribaldiMaskPosition, _maskPositionTarget.position);
        Shader.SetGlobalFloat(LastGaribaldiMaskRotation, negativeY ? _maskPositionTarget.eulerAngles.z - 180 : _maskPositionTarget.eulerAngles.z);
        Shader.SetGlobalInt(LastGaribaldiMaskInvert, (int)invertVanishMask);
        Shader.SetGlobalInt(LastGaribaldiMaskStatus, (int)maskStatus);
        Shader.SetGlobalFloat(LastGaribaldiEctoDefMod, ectoDefMod);
    }

    private void SetEctoColor()
    {
        Shader.SetGlobalColor(LastGaribaldiVanishColor, _vanishColor);
        Shader.SetGlobalColor(LastGaribaldiEctoColor, _ectoColor);
    }
}
