/*
 * Holds scene-wide fog and wind settings and pushes them into shader globals and into each
 * material parameter component. In play mode, a scene instance copies its serialized values onto
 * the MaterialManager on the GameManager object when one exists, so those values override the ones
 * held there. SetNewSettings writes the fog colors and fade lengths as shader globals. ApplyButton
 * finds every UltimateUniversalMaterialParameters and RogueMaterialParameters in the scene and
 * reapplies settings. The ApplySettings overloads copy the depth values and, by each material's
 * ObjectSize, either the small or the big wind set.
 */
using System;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class MaterialManager : MonoBehaviour
{
	/// <summary>
	/// Only Small and Big select a wind set; None and any other value make ApplySettings switch
	/// wind off.
	/// </summary>
	public enum ObjectSize
	{
		None,
		Small,
		Big
	}
	
	private static readonly int ShaderArrowPos1 = Shader.PropertyToID("arrowPos1");
	private static readonly int ShaderArrowPos2 = Shader.PropertyToID("arrowPos2");
	private static readonly int ShaderArrowPos3 = Shader.PropertyToID("arrowPos3");
	private static readonly int FogColorBack = Shader.PropertyToID("FogColorBack");
	private static readonly int FogColorFront = Shader.PropertyToID("FogColorFront");
	private static readonly int FogColorMaxZ = Shader.PropertyToID("FogColorMaxZ");
	private static readonly int FogColorMinZ = Shader.PropertyToID("FogColorMinZ");

	/// <summary>
	/// Set in Awake or by ApplyButton in edit mode; it is left unchanged when this component copies
	/// its values onto the GameManager's manager.
	/// </summary>
	public static MaterialManager Instance { get; set; }
	
	[SerializeField, BoxGroup("DoF")] private UltimateUniversalMaterialParameters.Status zColor;
	/// <summary>
	/// Drives the ShowIf attributes below, so the depth fields are visible in the Inspector only
	/// while zColor is On.
	/// </summary>
	public bool ZColorEnabled => zColor == UltimateUniversalMaterialParameters.Status.On;
	
	private float camZ;
	public float CamZ
	{
		get => camZ;
		set => camZ = value;
	}
	
	[SerializeField, BoxGroup("DoF"), ShowIf("ZColorEnabled")]
	private float fadeLengthFront;

	public float FadeLengthFront
	{
		get => fadeLengthFront;
		set => fadeLengthFront = value;
	}

	[SerializeField, BoxGroup("DoF"), ShowIf("ZColorEnabled")]
	private float fadeLengthBack;

	public float FadeLengthBack
	{
		get => fadeLengthBack;
		set => fadeLengthBack = value;
	}

	[SerializeField, BoxGroup("DoF"), ShowIf("ZColorEnabled")]
	private Color colorDistanceDecayFront;

	public Color ColorDistanceDecayFront
	{
		get => colorDistanceDecayFront;
		set => colorDistanceDecayFront = value;
	}

	[SerializeField, BoxGroup("DoF"), ShowIf("ZColorEnabled")]
	private Color colorDistanceDecayBack;

	public Color ColorDistanceDecayBack
	{
		get => colorDistanceDecayBack;
		set => colorDistanceDecayBack = value;
	}

	[SerializeField, BoxGroup("DoF"), ShowIf("ZColorEnabled")]
	private AnimationCurve colorDistanceDecayCurve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));

	public AnimationCurve ColorDistanceDecayCurve
	{
		get => colorDistanceDecayCurve;
		set => colorDistanceDecayCurve = value;
	}

	/// <summary>
	/// When false, every ApplySettings overload sets the material's wind to None, and the wind
	/// fields are hidden in the Inspector.
	/// </summary>
	[SerializeField, BoxGroup("Wind")] private bool enableWind = true;

	[Header("Small Objects"), SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private UltimateUniversalMaterialParameters.WindDirection smallWindDirection;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float smallWindSpeedX;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float smallWindSpeedY;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float smallWindMaxDeformation;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float smallWindScale;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	public UltimateUniversalMaterialParameters.WindMask smallMask;
	
	[SerializeField, Range(0f, 10f), ShowIf("enableWind"), BoxGroup("Wind")]
	public float smallMaskPower;
	
	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	public UltimateUniversalMaterialParameters.Status smallMaskInvertX;
	
	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	public UltimateUniversalMaterialParameters.Status smallMaskInvertY;


	[Header("Big Objects"), SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private UltimateUniversalMaterialParameters.WindDirection bigWindDirection;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float bigWindSpeedX;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float bigWindSpeedY;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float bigWindMaxDeformation;

	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	private float bigWindScale;
	
	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	public UltimateUniversalMaterialParameters.WindMask bigMask;
	
	[SerializeField, Range(0f, 10f), ShowIf("enableWind"), BoxGroup("Wind")]
	public float bigMaskPower;
	
	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	public UltimateUniversalMaterialParameters.Status bigMaskInvertX;
	
	[SerializeField, ShowIf("enableWind"), BoxGroup("Wind")]
	public UltimateUniversalMaterialParameters.Status bigMaskInvertY;

	private void Awake()
	{
		// Outside play mode, or with no GameManager, this component simply becomes Instance.
		if (Application.isPlaying && GameManager.Instance != null)
		{
			// If the GameManager object has its own MaterialManager, this scene's values are
			// copied onto it so that one keeps this scene's settings.
			if (GameManager.Instance.TryGetComponent<MaterialManager>(out var manager) && manager != this)
			{
				manager.zColor = zColor;
				manager.camZ = camZ;
				manager.fadeLengthFront = fadeLengthFront;
				manager.fadeLengthBack = fadeLengthBack;
				manager.colorDistanceDecayFront = colorDistanceDecayFront;
				manager.colorDistanceDecayBack = colorDistanceDecayBack;
				manager.colorDistanceDecayCurve = colorDistanceDecayCurve;

				manager.enableWind = enableWind;
				manager.smallWindDirection = smallWindDirection;
				manager.smallWindSpeedX = smallWindSpeedX;
				manager.smallWindSpeedY = smallWindSpeedY;
				manager.smallWindMaxDeformation = smallWindMaxDeformation;
				manager.smallWindScale = smallWindScale;
				manager.smallMask = smallMask;
				manager.smallMaskPower = smallMaskPower;
				manager.smallMaskInvertX = smallMaskInvertX;
				manager.smallMaskInvertY = smallMaskInvertY;
				manager.bigWindDirection = bigWindDirection;
				manager.bigWindSpeedX = bigWindSpeedX;
				manager.bigWindSpeedY = bigWindSpeedY;
				manager.bigWindMaxDeformation = bigWindMaxDeformation;
				manager.bigWindScale = bigWindScale;
				manager.bigMask = bigMask;
				manager.bigMaskPower = bigMaskPower;
				manager.bigMaskInvertX = bigMaskInvertX;
				manager.bigMaskInvertY = bigMaskInvertY;
			}
			else
			{
				Instance = this;
			}
		}
		else
		{
			Instance = this;
		}
		
		// Runs in both branches; after the copy, both managers hold the same fog values, so the
		// globals match.
		SetNewSettings();
		
		
		// Limpiar pos de arrows que hayan quedado 
		Shader.SetGlobalVector(ShaderArrowPos1, new Vector2(-10000f, -10000f)); 
		Shader.SetGlobalVector(ShaderArrowPos2, new Vector2(-10000f, -10000f));
		Shader.SetGlobalVector(ShaderArrowPos3, new Vector2(-10000f, -10000f));
	}

	[Button("Aplicar Cambios A Todos")]
	public void ApplyButton()
	{
		// A MaterialManager's Awake does not run in edit mode, so Instance is set here before the
		// components are updated.
		if (!Application.isPlaying)
		{
			Instance = this;
		}
		
		// Passing true includes components on inactive objects.
		var scriptables = FindObjectsOfType<UltimateUniversalMaterialParameters>(true);
		foreach (var s in scriptables)
		{
			// Each material is prepared, receives this manager's values, and then applies them, in
			// that order.
			s.SetMaterials();
			ApplySettings(s);
			s.ApplyProperties();
		}

		var rogueScriptables = FindObjectsOfType<RogueMaterialParameters>(true);
		foreach (var rogueScriptable in rogueScriptables)
		{
			// Rogue parameter components only update themselves; no settings are passed to them
			// here.
			rogueScriptable.UpdateParameters();
		}
	}

	[Button]
	public void SetNewSettings()
	{
		// The back fade length feeds FogColorMaxZ and the front one FogColorMinZ.
		Shader.SetGlobalColor(FogColorBack, colorDistanceDecayBack);
		Shader.SetGlobalColor(FogColorFront, colorDistanceDecayFront);
		Shader.SetGlobalFloat(FogColorMaxZ, fadeLengthBack);
		Shader.SetGlobalFloat(FogColorMinZ, fadeLengthFront);
	}

	/// <summary>
	/// Copies the depth values every time; the wind values come from the small or big set by
	/// ObjectSize.
	/// </summary>
	public void ApplySettings(AmplifyMaterialParameters material)
	{
		//Manage DoF settings
		material.ZColor = (AmplifyMaterialParameters.Status) zColor;
		material.CamZ = camZ;
		material.FadeLengthFront = fadeLengthFront;
		material.FadeLengthBack = fadeLengthBack;
		material.ColorDistanceDecayFront = colorDistanceDecayFront;
		material.ColorDistanceDecayBack = colorDistanceDecayBack;
				
		//Manage Wind Settings
		if (enableWind)
		{
			switch(material.ObjectSize)
			{
				case ObjectSize.Small:
					// Enum casts go by underlying value, so the members of the two WindDirection
					// enums must line up in the same order.
					material.Wind = (AmplifyMaterialParameters.WindDirection) smallWindDirection;
					material.WindSpeedX = smallWindSpeedX;
					material.WindSpeedY = smallWindSpeedY;
					material.WindMaxDeformation = smallWindMaxDeformation;
					material.WindScale = smallWindScale;
					break;
				case ObjectSize.Big:
					material.Wind = (AmplifyMaterialParameters.WindDirection) bigWindDirection;
					material.WindSpeedX = bigWindSpeedX;
					material.WindSpeedY = bigWindSpeedY;
					material.WindMaxDeformation = bigWindMaxDeformation;
					material.WindScale = bigWindScale;
					break;
				default:
					material.Wind = AmplifyMaterialParameters.WindDirection.None;
					break;
			}
		}
		else
		{
			material.Wind = AmplifyMaterialParameters.WindDirection.None;
		}
	}

	/// <summary>
	/// Same mapping as the AmplifyMaterialParameters overload, for the additive material type; the
	/// enum casts carry the same ordering rule.
	/// </summary>
	public void ApplySettings(AmplifyAddMaterialParameters material)
	{
		//Manage DoF settings
		material.ZColor = (AmplifyAddMaterialParameters.Status) zColor;
		material.CamZ = camZ;
		material.FadeLengthFront = fadeLengthFront;
		material.FadeLengthBack = fadeLengthBack;
		material.ColorDistanceDecayFront = colorDistanceDecayFront;
		material.ColorDistanceDecayBack = colorDistanceDecayBack;

		//Manage Wind Settings
		if (enableWind)
		{
			switch(material.ObjectSize)
			{
				case ObjectSize.Small:
					material.Wind = (AmplifyAddMaterialParameters.WindDirection) smallWindDirection;
					material.WindSpeedX = smallWindSpeedX;
					material.WindSpeedY = smallWindSpeedY;
					material.WindMaxDeformation = smallWindMaxDeformation;
					material.WindScale = smallWindScale;
					break;
				case ObjectSize.Big:
					material.Wind = (AmplifyAddMaterialParameters.WindDirection) bigWindDirection;
					material.WindSpeedX = bigWindSpeedX;
					material.WindSpeedY = bigWindSpeedY;
					material.WindMaxDeformation = bigWindMaxDeformation;
					material.WindScale = bigWindScale;
					break;
				default:
					material.Wind = AmplifyAddMaterialParameters.WindDirection.None;
					break;
			}
		}
		else
		{
			material.Wind = AmplifyAddMaterialParameters.WindDirection.None;
		}
	}

	/// <summary>
	/// Unlike the Amplify overloads, materials can opt out of depth or wind, and wind also carries
	/// a mask and a random seed.
	/// </summary>
	public void ApplySettings(UltimateUniversalMaterialParameters material)
	{
		//Manage DoF settings
		if (!material.IsAdditive && !material.IsMultiply && !material.IgnoreDepthOfFieldManager)
		{
			// Reached only for materials that are neither additive nor multiply and do not opt out
			// of the depth-of-field manager.
			material.ZColor = zColor;
			material.CamZ = camZ;
			material.FadeLengthFront = fadeLengthFront;
			material.FadeLengthBack = fadeLengthBack;
			material.ColorDistanceDecayFront = colorDistanceDecayFront;
			material.ColorDistanceDecayBack = colorDistanceDecayBack;
		}

		//Manage Wind Settings
		if (!material.IgnoreWindManager)
		{
			if (enableWind)
			{
				switch(material.ObjectSize)
				{
					case ObjectSize.Small:
						material.Wind = smallWindDirection;
						material.WindSpeedX = smallWindSpeedX;
						material.WindSpeedY = smallWindSpeedY;
						material.WindMaxDeformation = smallWindMaxDeformation;
						material.WindScale = smallWindScale;
						// Each material draws its own seed from 0 to 999, so materials sharing a
						// size do not sway in step; repeated applies give new seeds.
						material.WindRandomSeed = UnityEngine.Random.Range(0, 1000);
						material.Mask = smallMask;
						material.MaskPower = smallMaskPower;
						material.MaskInvertX = smallMaskInvertX;
						material.MaskInvertY = smallMaskInvertY;
						break;
					case ObjectSize.Big:
						material.Wind = bigWindDirection;
						material.WindSpeedX = bigWindSpeedX;
						material.WindSpeedY = bigWindSpeedY;
						material.WindMaxDeformation = bigWindMaxDeformation;
						material.WindScale = bigWindScale;
						material.WindRandomSeed = UnityEngine.Random.Range(0, 1000);
						material.Mask = bigMask;
						material.MaskPower = bigMaskPower;
						material.MaskInvertX = bigMaskInvertX;
						material.MaskInvertY = bigMaskInvertY;
						break;
					default:
						// The default case changes only the direction, so earlier speed, scale and
						// mask values stay on the material.
						material.Wind = UltimateUniversalMaterialParameters.WindDirection.None;
						break;
				}
			}
			else
			{
				material.Wind = UltimateUniversalMaterialParameters.WindDirection.None;
			}
		}
	}
}
