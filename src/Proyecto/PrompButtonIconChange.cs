/*
 * Shows one of four groups of button prompt objects: keyboard, PlayStation, Xbox or Switch. Update
 * picks a group each frame, in this priority: the GameManager force flags, then Rewired's last
 * active controller. Each Set method changes its group only when the requested state differs from
 * its flag. Turning one group on also calls the other three with false. Awake marks every group as
 * loaded, so that its false calls really hide all of them.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using UnityEngine;

public class PrompButtonIconChange : MonoBehaviour {

	public GameObject[] xboxSpriteList;
	public GameObject[] playstationSpriteList;
	public GameObject[] keyboardSpriteList;
	public GameObject[] switchSpriteList;

	private bool _keyboardLoaded;
	private bool _playstationLoaded;
	private bool _xboxLoaded;
	private bool _switchLoaded;

	private void Awake()
	{
		// All flags start true; otherwise every SetX(false) below would match its flag and return
		// without hiding anything.
		_keyboardLoaded = true;
		_playstationLoaded = true;
		_xboxLoaded = true;
		_switchLoaded = true;
		
		SetKeyboard(false);
		SetPlaystation (false);
		SetXbox (false);
		SetSwitch(false);
	}

	private void Update()
	{
		if (PersistentSingleton<GameManager>.Instance.forceKeyboard)
		{
			SetKeyboard(true);
		}
		else
		{
			if (PersistentSingleton<GameManager>.Instance.forcePlaystation)
			{
				SetPlaystation(true);
			}
			else
			{
				if (PersistentSingleton<GameManager>.Instance.forceXbox)
				{
					SetXbox(true);
				}
				else
				{
					if (PersistentSingleton<GameManager>.Instance.forceSwitch)
					{
						SetSwitch(true);
					}
					else
					{
						// A joystick whose name has "Sony" picks PlayStation, one with "Nintendo"
						// picks Switch, and any other joystick picks Xbox; a null or non-joystick
						// controller picks keyboard.
						var controller = ReInput.controllers.GetLastActiveController();
						if (controller != null && controller.type == ControllerType.Joystick)
						{
							if (controller.name.Contains("Sony"))
							{
								SetPlaystation(true);
							}
							else if (controller.name.Contains("Nintendo"))
							{
								SetSwitch(true);
							}
							else
							{
								SetXbox(true);	
							}
						}
						else
						{
							SetKeyboard(true);
						}
					}
				}

			}

		}
	}
	
	
	private void SetKeyboard (bool active = true) {

		// Returns when already in the requested state, which keeps the per-frame calls cheap and
		// ends the chain of mutual false calls.
		if (active == _keyboardLoaded)
		{
			return;
		}

		foreach (var sp in keyboardSpriteList)
		{
			// Null or destroyed entries in the array are skipped.
			if (sp) sp.SetActive(active);
		}
		// The flag is updated before the other groups are turned off, so their calls back into
		// this method compare against the new value.
		_keyboardLoaded = active;
		SetPlaystation (false);
		SetXbox (false);
		SetSwitch(false);
	}

	private void SetPlaystation (bool active = true) {

		if (active == _playstationLoaded)
		{
			return;
		}
		
		foreach (var sp in playstationSpriteList)
		{
			if (sp) sp.SetActive(active);
		}
		_playstationLoaded = active;
		SetKeyboard (false);
		SetXbox (false);
		SetSwitch(false);
	}

	private void SetXbox (bool active = true) {
		
		if (active == _xboxLoaded)
		{
			return;
		}
		
		foreach (var sp in xboxSpriteList)
		{
			if (sp) sp.SetActive(active);
		}
		
		_xboxLoaded = active;
		SetKeyboard (false);
		SetPlaystation (false);
		SetSwitch(false);
	}
	
	private void SetSwitch (bool active = true) {
		
		if (active == _switchLoaded)
		{
			return;
		}
		
		foreach (var sp in switchSpriteList)
		{
			if (sp) sp.SetActive(active);
		}
		_switchLoaded = active;
		SetKeyboard (false);
		SetPlaystation (false);
		SetXbox (false);
	}
}
