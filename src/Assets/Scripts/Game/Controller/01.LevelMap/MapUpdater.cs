/*
 * Drives the level map's fog. Awake registers this object, finds the map script and every fog
 * child, active or not, picks the fog under the current scene sprite, and stores true under that
 * sprite's name if the key is absent. Start initializes the map and each fog, selects the current
 * fog, then restores pixels from the static cache. Each frame, unless a select menu is open, the
 * scene has no map, or it is a boss rush, the marker moves and the current fog updates. On destroy
 * the current fog's pixels return to the cache.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MapUpdater : MonoBehaviour
{
	private TestMapScript _map;

	private FogOfWar2[] _fogs;

	public FogOfWar2 _actualSceneFogOfWar;

	[SerializeField]
	private GameObject pauseSplashObject;

	/// <summary>
	/// Static, so cached fog pixels persist across scene loads; keyed by mask texture name.
	/// </summary>
	public static Dictionary<string, Color[]> fogData = new Dictionary<string, Color[]>();

	private void Awake()
	{
		KingVariables._mapUpdater = this;
		_map = GetComponentInChildren<TestMapScript>(true);
		_fogs = GetComponentsInChildren<FogOfWar2>(true);
		_actualSceneFogOfWar = _map.actualSceneSprite.GetComponentInChildren<FogOfWar2>();
		if (!ESAsync.KeyExists(_map.actualSceneSprite.name))
		{
			ESAsync.Save(_map.actualSceneSprite.name, true);
		}
		pauseSplashObject.SetActive(false);
	}

	private void Start()
	{
		try
		{
			_map.Initialize();
			FogOfWar2[] fogs = _fogs;
			for (int i = 0; i < fogs.Length; i++)
			{
				// Each fog is initialized in its own try so one throwing fog does not stop the
				// rest.
				try
				{
					fogs[i].Initialize();
				}
				catch (Exception)
				{
				}
			}
			_actualSceneFogOfWar.Select();
			WriteFogDataToTexture();
		}
		catch (Exception)
		{
		}
	}

	private void Update()
	{
		if (!MoreMountains.Tools.PersistentSingleton<MoreMountains.CorgiEngine.GameManager>.Instance.SelectMenuOpen)
		{
			try
			{
				if (!_map.sceneWithoutMap && !MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.IsBossRushScene)
				{
					_map.UpdateMono();
					_actualSceneFogOfWar.UpdateMe();
				}
			}
			catch (Exception)
			{
			}
		}
	}

	private void OnDestroy()
	{
		// Pixels are cached only when this component is enabled.
		if (base.enabled)
		{
			SaveFogDataFromTexture();
		}
	}

	private void WriteFogDataToTexture()
	{
		foreach (KeyValuePair<string, Color[]> data in fogData)
		{
			// Finds the fog texture whose name matches the cached key and overwrites all of its
			// pixels.
			Texture2D texture2D = (from fow in _fogs.Where((FogOfWar2 fow) => fow != null && (UnityEngine.Object)fow.MaskTexture != (UnityEngine.Object)null).Select((FogOfWar2 fow) => fow.MaskTexture)
				where data.Key == fow.name
				select fow).FirstOrDefault();
			if (texture2D != null)
			{
				texture2D.SetPixels(data.Value);
				texture2D.Apply();
			}
		}
	}

	private void SaveFogDataFromTexture()
	{
		if (!(_actualSceneFogOfWar == null) && !(_actualSceneFogOfWar.MaskTexture == null) && !MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.IsBossRushScene)
		{
			fogData[_actualSceneFogOfWar.MaskTexture.name] = _actualSceneFogOfWar.MaskTexture.GetPixels();
		}
	}
}
