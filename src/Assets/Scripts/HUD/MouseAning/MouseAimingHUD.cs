/*
 * Moves an on-screen pointer with mouse motion inside a circular HUD area and turns its offset
 * into an aim direction. Update does nothing until TurnOn, which sets the shared
 * KingVariables.mouseAiming flag, reads both radii from the zone rectangles, recenters the pointer
 * and shows it. TurnOff clears the flag and direction and hides the pointer.
 */
using System;
using Rewired;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// Handles how the mouse should work when trying to control the camera aiming mode
/// </summary>
public class MouseAimingHUD : MonoBehaviour
{
    private static readonly int Visible = Animator.StringToHash("Visible");

    [SerializeField, Range(.1f, 1080f), InfoBox("Radio de la zona muerta en pixels como base FullHD(1920x1080)")]
    private float deadZoneRadius;

    [SerializeField, Range(.1f, 1080f), InfoBox("Radio maximo del raton en pixels como base FullHD(1920x1080)")]
    private float aimZoneRadius;
    
    [SerializeField] private RectTransform deadZone;
    [SerializeField] private RectTransform aimingZone;
    [SerializeField] private RectTransform pointer;
    [SerializeField] private Animator      animPointer;

    public Vector2 AimDirection { get; private set; }

    private Player _player;

    private bool _enabled = false;

    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    private void Update()
    {
        if (!_enabled)
            return;

        Cursor.lockState = CursorLockMode.Confined;

        var pos = pointer.anchoredPosition;

        if (_player.controllers.hasMouse)
            pos += _player.controllers.Mouse.screenPositionDelta;

        // Keeps the pointer inside a circle of aimZoneRadius around its anchor, so mouse motion
        // past the edge is dropped.
        pos = Vector2.ClampMagnitude(pos, aimZoneRadius);

        pointer.anchoredPosition = pos;

        // Example: deadZoneRadius 50 and pointer at (30, 40) give magnitude 50, which is not below
        // 50, so AimDirection is (0.6, 0.8).
        AimDirection = pos.magnitude < deadZoneRadius ? Vector2.zero : pos.normalized;
    }

    public void TurnOn()
    {
        if (animPointer == null || _enabled)
            return;
        _enabled = true;
        KingVariables.mouseAiming = true;

        // Half the rectangle heights replace the inspector radii each time aiming turns on.
        deadZoneRadius = deadZone.sizeDelta.y / 2;
        aimZoneRadius  = aimingZone.sizeDelta.y / 2;

        AimDirection = Vector2.zero;
        pointer.anchoredPosition = Vector2.zero;
        animPointer.SetBool(Visible, true);
    }

    public void TurnOff()
    {
        if (animPointer == null || !_enabled)
            return;

        _enabled = false;
        KingVariables.mouseAiming = false;

        // The cursor is locked again only when mouse camera movement isn't also using it.
        if (!KingVariables.mouseCameraMoving)
            Cursor.lockState = CursorLockMode.Locked;
        
        AimDirection     = Vector2.zero;
        animPointer.SetBool(Visible, false);
    }
}
