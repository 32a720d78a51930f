/*
 * Copies player 0's direction key bindings from the Default map category onto the matching
 * elements of the UI category for one controller type, so menu navigation uses the same keys as
 * movement. UpdateControlMapper runs at Start and can be called later. It first reads the Default
 * map into _controllerDirectionData and then rewrites the UI map from it, so the UI step depends
 * on that dictionary being filled first.
 */
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.CorgiEngine;
using Rewired;
using UnityEngine;

public class ControllerMapDefaulControllerToGUIController : MonoBehaviour
{
    [SerializeField] private ControllerType _controllerType;

    private enum ControllerDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    private const string KingUp = "Up";
    private const string KingDown = "Down";
    private const string KingLeft = "Left";
    private const string KingRight = "Right";

    /// <summary>
    /// These are the UI actions that take each direction's key. Each axis name appears in two
    /// arrays, so which branch claims it depends on the check order in AssignDefaultValuesToUI.
    /// </summary>
    private readonly string[] _uiUp = {"Up", "Move Vertical"};
    private readonly string[] _uiDown = {"Down", "Move Vertical"};
    private readonly string[] _uiRight = {"Right", "Move Horizontal"};
    private readonly string[] _uiLeft = {"Left", "Move Horizontal"};
    /// <summary>
    /// UI elements bound to any of these keys are left untouched.
    /// </summary>
    private readonly KeyCode[] _exceptionKeyValues = {KeyCode.None};

    private const string DefaultCategory = "Default";
    private const string UICategory = "UI";
    private const string DefaultLayout = "Default";
    
    /// <summary>
    /// Filled by CheckCurrentDefaultValues and read by AssignDefaultValuesToUI. Entries are
    /// overwritten on each call but never removed.
    /// </summary>
    private Dictionary<ControllerDirection, KeyCode> _controllerDirectionData = new Dictionary<ControllerDirection, KeyCode>();

    private void Start()
    {
        UpdateControlMapper();
    }

    private void Update()
    {
    }

    public void UpdateControlMapper()
    {
        CheckCurrentDefaultValues(_controllerType);
        AssignDefaultValuesToUI(_controllerType);
    }

    private void CheckCurrentDefaultValues(ControllerType controllerType = default(ControllerType))
    {
        Player player = ReInput.players.Players[0];
        // Gets the Default layout in the Default category for controller id 0 of the given type.
        ControllerMap controllerMap = player.controllers.maps.GetMap(controllerType, 0, DefaultCategory, DefaultLayout);

        // Only elements whose action descriptive name is exactly Up, Down, Left or Right are
        // recorded. When several elements share a name, the last one visited wins.
        controllerMap.AllMaps.ForEach(mapValue =>
        {
            var mapValueActionDescriptiveName = mapValue.actionDescriptiveName;
            switch (mapValueActionDescriptiveName)
            {
                case KingUp:
                    _controllerDirectionData[ControllerDirection.Up] = mapValue.keyCode;
                    break;
                case KingDown:
                    _controllerDirectionData[ControllerDirection.Down] = mapValue.keyCode;
                    break;
                case KingLeft:
                    _controllerDirectionData[ControllerDirection.Left] = mapValue.keyCode;
                    break;
                case KingRight:
                    _controllerDirectionData[ControllerDirection.Right] = mapValue.keyCode;
                    break;
            }
        });
    }

    private void AssignDefaultValuesToUI(ControllerType controllerType = default(ControllerType))
    {
        Player player = ReInput.players.Players[0];
        ControllerMap controllerMap = player.controllers.maps.GetMap(controllerType, 0, UICategory, DefaultLayout);

        // An element is rebound only when three things hold: its action name is in a direction's
        // array, its key differs from the recorded one, and its key is not an excepted one. The
        // first direction whose test passes, checked Up, Down, Left then Right, supplies the new
        // key, and the rebinding keeps no modifier keys. The dictionary must hold every direction
        // whose array contains an element's name, or the indexer throws KeyNotFoundException.
        controllerMap.AllMaps.ForEach(mapValue =>
        {
            var mapValueActionDescriptiveName = mapValue.actionDescriptiveName;

            if (_uiUp.Contains(mapValueActionDescriptiveName) &&
                mapValue.keyCode != _controllerDirectionData[ControllerDirection.Up] &&
                !_exceptionKeyValues.Contains(mapValue.keyCode))
                controllerMap.ReplaceElementMap(mapValue.id, mapValue.actionId, mapValue.axisContribution,
                    _controllerDirectionData[ControllerDirection.Up], default(ModifierKeyFlags));
            else if (_uiDown.Contains(mapValueActionDescriptiveName) &&
                     mapValue.keyCode != _controllerDirectionData[ControllerDirection.Down] &&
                     !_exceptionKeyValues.Contains(mapValue.keyCode))
                controllerMap.ReplaceElementMap(mapValue.id, mapValue.actionId, mapValue.axisContribution,
                    _controllerDirectionData[ControllerDirection.Down], default(ModifierKeyFlags));
            else if (_uiLeft.Contains(mapValueActionDescriptiveName) &&
                     mapValue.keyCode != _controllerDirectionData[ControllerDirection.Left] &&
                     !_exceptionKeyValues.Contains(mapValue.keyCode))
                controllerMap.ReplaceElementMap(mapValue.id, mapValue.actionId, mapValue.axisContribution,
                    _controllerDirectionData[ControllerDirection.Left], default(ModifierKeyFlags));
            else if (_uiRight.Contains(mapValueActionDescriptiveName) &&
                     mapValue.keyCode != _controllerDirectionData[ControllerDirection.Right] &&
                     !_exceptionKeyValues.Contains(mapValue.keyCode))
                controllerMap.ReplaceElementMap(mapValue.id, mapValue.actionId, mapValue.axisContribution,
                    _controllerDirectionData[ControllerDirection.Right], default(ModifierKeyFlags));
        });
    }

    /// <summary>
    /// Logs each element as its action name and key, one line per element.
    /// </summary>
    private void PrintAllMaps(ControllerMap controllerMap)
    {
        controllerMap.AllMaps.ForEach(mapValue =>
        {
            Debug.Log($"{mapValue.actionDescriptiveName} : {mapValue.keyCode}");
        });
    }
}
