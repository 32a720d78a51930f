/*
 * Reveals fog on a map's mask texture around the tracked `mono` transform. Initialize loads the
 * fog sprite for the current save slot, shows it, and records its rect. Select shapes and scales
 * the polygon collider to match that sprite. UpdateMe starts at most one coroutine at a time,
 * which eases the draw point toward the tracked position and lowers the alpha of mask pixels
 * within a radius that also lie inside the collider, spreading its steps over several frames.
 * SaveFog stores the texture as PNG, and OnDestroy releases the sprite asset for the same slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

public class FogOfWar2 : MonoBehaviour
{
	/// <summary>
	/// Reveal radius in mask pixels; only pixels closer than this to the draw point can change.
	/// </summary>
	private int revealingRadius = 7;

	/// <summary>
	/// Width of the outer band that fades into fog. With 7 and 5, pixels nearer than 2 are fully
	/// cleared and pixels from 2 to 7 are partly cleared.
	/// </summary>
	private int blurRadius = 5;

	[SerializeField]
	private Color fogColor = Color.black;

	[SerializeField]
	private AssetReferenceT<Sprite> save1FogSprite;

	[SerializeField]
	private AssetReferenceT<Sprite> save2FogSprite;

	[SerializeField]
	private AssetReferenceT<Sprite> save3FogSprite;

	[SerializeField]
	private AssetReferenceT<Sprite> save4FogSprite;

	[SerializeField]
	private AssetReferenceT<Sprite> save5FogSprite;

	[SerializeField]
	private RectTransform mono;

	[SerializeField]
	private PolygonCollider2D maskCollider;

	private SpriteRenderer _mapRenderer;

	private SpriteRenderer _maskRenderer;

	private Transform _myTransform;

	private Transform _maskColliderTransform;

	private Transform _maskColliderParentTransform;

	private Texture2D _maskTexture;

	private string _maskTextureName;

	private Sprite _maskSprite;

	private Vector2 _maskSpriteRectMin;

	private Vector2 _maskSpriteRectMax;

	private Vector2 _maskSpriteRectSize;

	/// <summary>
	/// Centre of the reveal in texture pixel coordinates, moved gradually toward the tracked
	/// position by the coroutine.
	/// </summary>
	private Vector2 _drawPoint;

	/// <summary>
	/// Set while a coroutine is running so UpdateMe starts no second one; cleared on completion, on
	/// the early exit, and by Select.
	/// </summary>
	private bool _updating;

	public Texture2D MaskTexture => _maskTexture;

	public string MaskTextureName => _maskTextureName;

	public void Initialize()
	{
		_mapRenderer = base.transform.parent.GetComponent<SpriteRenderer>();
		// Without a parent sprite renderer or its sprite, every other field stays unset.
		if (!(_mapRenderer == null) && !(_mapRenderer.sprite == null))
		{
			_maskRenderer = GetComponent<SpriteRenderer>();
			_myTransform = base.transform;
			_maskColliderTransform = maskCollider.transform;
			_maskColliderParentTransform = _maskColliderTransform.parent;
			// Slot 99 shares the first slot's fog sprite.
			switch (ESAsync.CurrentSlot)
			{
			case 1:
			case 99:
				// WaitForCompletion blocks until the asset is loaded, so the sprite can be used on
				// the next line.
				_maskSprite = save1FogSprite.LoadAssetAsync().WaitForCompletion();
				break;
			case 2:
				_maskSprite = save2FogSprite.LoadAssetAsync().WaitForCompletion();
				break;
			case 3:
				_maskSprite = save3FogSprite.LoadAssetAsync().WaitForCompletion();
				break;
			case 4:
				_maskSprite = save4FogSprite.LoadAssetAsync().WaitForCompletion();
				break;
			case 5:
				_maskSprite = save5FogSprite.LoadAssetAsync().WaitForCompletion();
				break;
			}
			_maskTexture = _maskSprite.texture;
			_maskTextureName = _maskTexture.name;
			_maskRenderer.sprite = _maskSprite;
			// Sprite.rect is in texture pixels, so mask coordinates stay inside the sprite's
			// region even when the texture holds more than this sprite.
			_maskSpriteRectMin = _maskSprite.rect.min;
			_maskSpriteRectMax = _maskSprite.rect.max;
			_maskSpriteRectSize = _maskSprite.rect.size;
			// Starting at the tracked position keeps the first update from sweeping in from
			// elsewhere.
			_drawPoint = WorldToMaskPosition(mono.transform.position);
		}
	}

	public void Select()
	{
		if (!(_mapRenderer.sprite == null) && !(_maskSprite == null))
		{
			// Clearing the flag lets the next UpdateMe start a coroutine even if an earlier one
			// never finished.
			_updating = false;
			maskCollider.points = _maskSprite.vertices;
			maskCollider.transform.position = base.transform.position;
			// Dividing by the parent's world scale gives the collider's local scale whose world
			// result matches this object; e.g. world scale 2 under a parent at 0.5 gives local 4.
			Vector3 lossyScale = _myTransform.lossyScale;
			Vector3 lossyScale2 = _maskColliderParentTransform.lossyScale;
			lossyScale.x /= lossyScale2.x;
			lossyScale.y /= lossyScale2.y;
			lossyScale.z /= lossyScale2.z;
			_maskColliderTransform.localScale = lossyScale;
		}
	}

	public void ReloadTexture()
	{
		// For each LoadMapItems under the map, deletes its save key (item name followed by the
		// map's name) and reinitializes it.
		LoadMapItems[] componentsInChildren = base.transform.parent.GetComponentsInChildren<LoadMapItems>();
		foreach (LoadMapItems loadMapItems in componentsInChildren)
		{
			ESAsync.DeleteKey(loadMapItems.name + base.transform.parent.name);
			loadMapItems.Initialize();
		}
	}

	public void UpdateMe()
	{
		if (!_updating)
		{
			_updating = true;
			// The coroutine is run by the level manager, so it is tied to that component's
			// lifetime, not this one's.
			MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.StartCoroutine(UpdateCoroutine());
		}
	}

	private IEnumerator UpdateCoroutine()
	{
		// Re-syncs the collider each update so overlap tests use the map's current position and
		// scale.
		maskCollider.transform.position = base.transform.position;
		Vector3 lossyScale = _myTransform.lossyScale;
		Vector3 lossyScale2 = _maskColliderParentTransform.lossyScale;
		lossyScale.x /= lossyScale2.x;
		lossyScale.y /= lossyScale2.y;
		lossyScale.z /= lossyScale2.z;
		_maskColliderTransform.localScale = lossyScale;
		yield return null;
		Vector2 newPoint = WorldToMaskPosition(mono.transform.position);
		yield return null;
		// During respawn or a fade the point jumps straight to the target so the move is not drawn
		// as a sweep; otherwise it moves at most 400 pixels per second, e.g. 8 pixels at a 0.02 s
		// frame.
		if (KingVariables._health.IsRespawning || MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.IsFading)
		{
			_drawPoint = newPoint;
		}
		else
		{
			_drawPoint = Vector2.MoveTowards(_drawPoint, newPoint, 400f * Time.deltaTime);
		}
		yield return null;
		// Box around the draw point, clamped to the sprite rect. Draw point (3,10) with rect min
		// (0,0) gives initialX 0 and right edge 10, so width 10.
		int initialX = (int)Mathf.Max(_drawPoint.x - (float)revealingRadius, _maskSpriteRectMin.x);
		int num = (int)Mathf.Min(_drawPoint.x + (float)revealingRadius, _maskSpriteRectMax.x);
		int maskWidth = num - initialX;
		int initialY = (int)Mathf.Max(_drawPoint.y - (float)revealingRadius, _maskSpriteRectMin.y);
		int num2 = (int)Mathf.Min(_drawPoint.y + (float)revealingRadius, _maskSpriteRectMax.y);
		int maskHeight = num2 - initialY;
		// An empty box means the draw point lies outside the sprite rect.
		if (maskWidth < 1 || maskHeight < 1)
		{
			_updating = false;
			yield break;
		}
		yield return null;
		Color[] pixels = _maskTexture.GetPixels(initialX, initialY, maskWidth, maskHeight);
		yield return null;
		for (int x = 0; x < maskWidth; x++)
		{
			for (int y = 0; y < maskHeight; y++)
			{
				// Each texture pixel is mapped back to world space and tested against the
				// collider, so only pixels inside the sprite's outline are changed.
				Vector2 vector = new Vector2(x + initialX, y + initialY);
				Vector2 point = MaskToWorldPosition(vector);
				if (!maskCollider.OverlapPoint(point))
				{
					continue;
				}
				float num3 = Vector2.Distance(vector, new Vector2((int)_drawPoint.x, (int)_drawPoint.y));
				if (num3 < (float)revealingRadius)
				{
					Color color;
					if (num3 > (float)(revealingRadius - blurRadius))
					{
						// t runs 0 to 1 across the fade band; at distance 4.5, t = (4.5 - 2) / 5 =
						// 0.5, giving half of fogColor.
						float t = (num3 - (float)(revealingRadius - blurRadius)) / (float)blurRadius;
						color = Color.Lerp(Color.clear, fogColor, t);
					}
					else
					{
						color = Color.clear;
					}
					// GetPixels returns the block row by row from the bottom, so the pixel at (x,
					// y) is at x + y * width.
					int num4 = x + y * maskWidth;
					// Only lower alpha is written, so revealed areas never fill back in.
					if (color.a < pixels[num4].a)
					{
						pixels[num4] = color;
					}
				}
			}
		}
		yield return null;
		_maskTexture.SetPixels(initialX, initialY, maskWidth, maskHeight, pixels);
		yield return null;
		// Apply uploads the changed pixels so the renderer shows them.
		_maskTexture.Apply();
		_updating = false;
	}

	/// <summary>
	/// Takes the position as a fraction of the map renderer's bounds and scales it into the sprite
	/// rect, truncating. Bounds min (0,0) size (10,5), rect min (0,0) size (200,100): world (5,2.5)
	/// gives (100,50).
	/// </summary>
	private Vector2 WorldToMaskPosition(Vector2 worldPosition)
	{
		Vector2 vector = worldPosition - (Vector2)_mapRenderer.bounds.min;
		float num = vector.x / _mapRenderer.bounds.size.x;
		float num2 = vector.y / _mapRenderer.bounds.size.y;
		int x = (int)(_maskSpriteRectMin.x + num * _maskSpriteRectSize.x);
		int y = (int)(_maskSpriteRectMin.y + num2 * _maskSpriteRectSize.y);
		return new Vector2(x, y);
	}

	/// <summary>
	/// Inverse of WorldToMaskPosition, without truncation, returning a world point inside the map
	/// bounds.
	/// </summary>
	private Vector2 MaskToWorldPosition(Vector2 maskPosition)
	{
		float num = (maskPosition.x - _maskSpriteRectMin.x) / _maskSpriteRectSize.x;
		float num2 = (maskPosition.y - _maskSpriteRectMin.y) / _maskSpriteRectSize.y;
		float num3 = num * _mapRenderer.bounds.size.x;
		float num4 = num2 * _mapRenderer.bounds.size.y;
		return new Vector2(num3, num4) + (Vector2)_mapRenderer.bounds.min;
	}

	public void SaveFog()
	{
		if (!MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.IsBossRushScene)
		{
			// Saved under "FogOfWar." plus the texture name; skipped in boss rush scenes.
			ESAsync.Save("FogOfWar." + _maskTextureName, _maskTexture.EncodeToPNG());
		}
	}

	public void OnDestroy()
	{
		// Releases the reference for the same slot that Initialize loaded from.
		switch (ESAsync.CurrentSlot)
		{
		case 1:
		case 99:
			save1FogSprite.ReleaseAsset();
			break;
		case 2:
			save2FogSprite.ReleaseAsset();
			break;
		case 3:
			save3FogSprite.ReleaseAsset();
			break;
		case 4:
			save4FogSprite.ReleaseAsset();
			break;
		case 5:
			save5FogSprite.ReleaseAsset();
			break;
		}
	}
}
