/*
 * Moves a camera target child away from the character, within a radius, so the camera can look
 * around. HandleInput builds an input vector with length at most 1 from mouse drag while a button
 * is held on keyboard/mouse, or from two axes on other controllers. LateProcessAbility scales it
 * by the radius and clamps it so the view stays inside the active ProCamera2D numeric boundaries
 * trigger. It then counter-rotates the offset by the character's gravity angle and eases the
 * target's local position toward it. Gizmos can optionally show the radius and the target.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Com.LuisPedroFonseca.ProCamera2D;
using Rewired;

// This ability allows the player to move the camera around the character
public class CharacterMoveCameraAround : CharacterAbility
{
    /// <summary>
    /// Largest offset of the target from the character, since the input is capped at length 1.
    /// </summary>
    [Space(10)]
    [SerializeField]
    [Min(0)]
    private float radius = 1f;
    /// <summary>
    /// Scales how much of the remaining gap the target closes each frame.
    /// </summary>
    [SerializeField]
    [Min(0)]
    private float speedMultiplier = 1f;
    /// <summary>
    /// Falls back to a child named CameraTarget when left unassigned.
    /// </summary>
    [SerializeField]
    private Transform cameraTarget;

    [Header("Debug")]
    [SerializeField]
    private bool drawGizmos;

    /// <summary>
    /// Read in every LateProcessAbility call, so the ProCamera2D instance must carry this
    /// component.
    /// </summary>
    private ProCamera2DNumericBoundaries _numericBoundaries;

    // Called after the core components and components are initialized.
    protected override void Initialization()
    {
        base.Initialization();

        if (!cameraTarget)
        {
            cameraTarget = transform.Find("CameraTarget");
        }

        // Fetched once; later changes to the camera's components are not picked up.
        _numericBoundaries = ProCamera2D.Instance.GetComponent<ProCamera2DNumericBoundaries>();
    }

    private float _moveCameraHorizontalInput;
    private float _moveCameraVerticalInput;

    /// This method describes the Handle Input actions of the ability.
    protected override void HandleInput()
    {
        // Zeroing the input makes LateProcessAbility ease the target back to the character.
        if (!AbilityPermitted)
        {
            _moveCameraHorizontalInput = 0f;
            _moveCameraVerticalInput = 0f;
            return;
        }

        var lastController = ReInput.controllers.GetLastActiveControllerType();
        if (lastController.Equals(ControllerType.Keyboard) || lastController.Equals(ControllerType.Mouse))
        {
            // While the button is held, mouse movement accumulates, so the offset persists until
            // release. A 150-pixel drag right adds 1.5, which the cap reduces to 1.
            if (player.GetButton(108))
            {
                KingVariables.mouseCameraMoving = true;
                Cursor.lockState = CursorLockMode.Confined;
                var mouseMovement = player.controllers.Mouse.screenPositionDelta;
                _moveCameraHorizontalInput += mouseMovement.x / 100f;
                _moveCameraVerticalInput += mouseMovement.y / 100f;
            }
            else if (player.GetButtonUp(108) && !KingVariables.mouseAiming)
            {
                // On release the cursor is locked again, unless mouse aiming is active; in that
                // case the else branch zeroes the input and leaves the cursor as it is.
                KingVariables.mouseCameraMoving = false;
                Cursor.lockState = CursorLockMode.Locked;
                _moveCameraHorizontalInput = 0f;
                _moveCameraVerticalInput = 0f;
            }
            else
            {
                // Reached when the button is not held; sets the shared flag false and zeroes the
                // input.
                KingVariables.mouseCameraMoving = false;
                _moveCameraHorizontalInput = 0f;
                _moveCameraVerticalInput = 0f;
            }
        }
        else
        {
            // Stick axes are read fresh each frame rather than accumulated.
            _moveCameraHorizontalInput = player.GetAxis(38);
            _moveCameraVerticalInput = player.GetAxis(39);
        }

        var input = new Vector2(_moveCameraHorizontalInput, _moveCameraVerticalInput);
        // Normalize correctly if the input is diagonal
        if (input.magnitude > 1f)
        {
            // Example: (1, 1) has length 1.414 and becomes (0.707, 0.707).
            input.Normalize();
            _moveCameraHorizontalInput = input.x;
            _moveCameraVerticalInput = input.y;
        }
    }

    // This method describes the actions of the ability on LateProcessAbility: after all the Process methods have executed, handles the camera's speed and movement,
    // while keeping it within the bounds of our camera + account for gravity. Also just moving it.
    public override void LateProcessAbility()
    {
        // Each axis has a ±0.1 dead zone; inside it, that axis targets 0.
        var newTargetAnchorPos = Vector2.zero;
        if (_moveCameraHorizontalInput > 0.1f || _moveCameraHorizontalInput < -0.1f)
        {
            newTargetAnchorPos.x = _moveCameraHorizontalInput * radius;
        }

        if (_moveCameraVerticalInput > 0.1f || _moveCameraVerticalInput < -0.1f)
        {
            newTargetAnchorPos.y = _moveCameraVerticalInput * radius;
        }

        float translationAmount;

        // Bounds clamping applies only while a boundaries trigger is active.
        if (_numericBoundaries.CurrentBoundariesTrigger)
        {
            var boundaries = _numericBoundaries.CurrentBoundariesTrigger;

            var cameraDepth = boundaries.ProCamera2D.GameCamera.transform.position.z;
            var topLeftScreenPoint =
                boundaries.ProCamera2D.GameCamera.ViewportToWorldPoint(new Vector3(0, 0, cameraDepth));
            var bottomRightScreenPoint =
                boundaries.ProCamera2D.GameCamera.ViewportToWorldPoint(new Vector3(1, 1, cameraDepth));
            // Half the visible width and height in world units, taken from the world points of
            // viewport corners (0,0) and (1,1).
            var halfCameraWidth = (bottomRightScreenPoint.x - topLeftScreenPoint.x) / 2f;
            var halfCameraHeight = (bottomRightScreenPoint.y - topLeftScreenPoint.y) / 2f;

            // Limits start at ±radius, and each enabled boundary can only tighten them.
            var topBoundaryValue = radius;
            var bottomBoundaryValue = -radius;
            var leftBoundaryValue = -radius;
            var rightBoundaryValue = radius;

            if (boundaries.UseTopBoundary)
            {
                if (boundaries.AreBoundariesRelative)
                {
                    // Example: an absolute top of 10, half height 3 and character y 5 give 10 − 3
                    // − 5 = 2, so the target may rise only 2 even with a radius of 4. Relative
                    // boundaries add the trigger's own position first.
                    topBoundaryValue = Mathf.Min(
                        boundaries.transform.position.y + boundaries.TopBoundary - halfCameraHeight -
                        transform.position.y, topBoundaryValue);
                }
                else
                {
                    topBoundaryValue = Mathf.Min(boundaries.TopBoundary - halfCameraHeight - transform.position.y,
                        topBoundaryValue);
                }
            }

            if (boundaries.UseBottomBoundary)
            {
                if (boundaries.AreBoundariesRelative)
                {
                    bottomBoundaryValue = Mathf.Max(
                        boundaries.transform.position.y + boundaries.BottomBoundary + halfCameraHeight -
                        transform.position.y, bottomBoundaryValue);
                }
                else
                {
                    bottomBoundaryValue = Mathf.Max(boundaries.BottomBoundary + halfCameraHeight - transform.position.y,
                        bottomBoundaryValue);
                }
            }

            if (boundaries.UseLeftBoundary)
            {
                if (boundaries.AreBoundariesRelative)
                {
                    leftBoundaryValue = Mathf.Max(
                        boundaries.transform.position.x + boundaries.LeftBoundary + halfCameraWidth -
                        transform.position.x, leftBoundaryValue);
                }
                else
                {
                    leftBoundaryValue = Mathf.Max(boundaries.LeftBoundary + halfCameraWidth - transform.position.x,
                        leftBoundaryValue);
                }
            }

            if (boundaries.UseRightBoundary)
            {
                if (boundaries.AreBoundariesRelative)
                {
                    rightBoundaryValue = Mathf.Min(
                        boundaries.transform.position.x + boundaries.RightBoundary - halfCameraWidth -
                        transform.position.x,
                        rightBoundaryValue);
                }
                else
                {
                    rightBoundaryValue = Mathf.Min(boundaries.RightBoundary - halfCameraWidth - transform.position.x,
                        rightBoundaryValue);
                }
            }

            // Clamps only when the range is non-empty; if the view cannot fit, that axis keeps its
            // unclamped value.
            if (leftBoundaryValue < rightBoundaryValue)
            {
                newTargetAnchorPos.x = Mathf.Clamp(newTargetAnchorPos.x, leftBoundaryValue, rightBoundaryValue);
            }

            if (bottomBoundaryValue < topBoundaryValue)
            {
                newTargetAnchorPos.y = Mathf.Clamp(newTargetAnchorPos.y, bottomBoundaryValue, topBoundaryValue);
            }
        }

        if (_characterGravity != null)
        {
            // Counter-rotates the offset by the gravity angle before it is applied as a local
            // position.
            newTargetAnchorPos = Quaternion.Inverse(Quaternion.AngleAxis(_characterGravity.GravityAngle, Vector3.forward)) * newTargetAnchorPos;
        }

        // The step equals the remaining distance times speed times deltaTime. A gap of 2 with
        // speed 3 and deltaTime 0.02 moves 0.12. Once speed × deltaTime reaches 1, the target
        // arrives in one frame.
        translationAmount = (newTargetAnchorPos - (Vector2)cameraTarget.localPosition).magnitude;

        // Push the local anchor in
        cameraTarget.localPosition = (Vector3)Vector2.MoveTowards(
            (Vector2)cameraTarget.localPosition,
            newTargetAnchorPos,
            translationAmount * speedMultiplier * Time.deltaTime
        );
    }

    // debug
    private void OnDrawGizmos()
    {
        // Draws the radius around the character and a small sphere at the target, only when
        // enabled.
        if (!drawGizmos) return;

        Gizmos.color = Color.green;

        Gizmos.DrawWireSphere(transform.position, radius);

        if (cameraTarget)
        {
            Gizmos.DrawSphere(cameraTarget.position, 0.2f);
        }
    }
}
