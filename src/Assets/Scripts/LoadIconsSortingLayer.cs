/*
 * Swaps map icons between their own sprite and a question-mark placeholder by distance from the
 * object named Mono, rechecked each time the component is enabled. Sprites and scales are cached
 * on the first non-area-map check so they can be restored. In area-map mode it instead stays
 * active only when an ESAsync AreaMap or SecretsMap key for its name exists, and hides the blur
 * once the AreaMap key exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadIconsSortingLayer : MonoBehaviour
{
    private List<Sprite> _spritesOldIcon = new List<Sprite>();
    private List<Vector3> _scaleOldIcon = new List<Vector3>();
    private bool _firstTime = true;
    private SpriteRenderer[] _sprites;
    private GameObject _mono;
    [SerializeField] private bool areaMap;
    [SerializeField] private GameObject blur;
    public Sprite questionIcon;

    private void OnEnable()
    {
        CheckIcons();
    }

    public void CheckIcons()
    {
        if (_firstTime && !areaMap)
        {
            _sprites = GetComponentsInChildren<SpriteRenderer>();
            
            // Cache indexes match _sprites, which is read only once, so children added later are
            // not tracked.
            for (int i = 0; i < _sprites.Length; i++)
            {
                _spritesOldIcon.Add(_sprites[i].sprite);
                _scaleOldIcon.Add(_sprites[i].transform.localScale);
            }

            _mono = GameObject.Find("Mono");
            _firstTime = false;
        }

        if (areaMap)
        {
            if (blur != null)
            {
                blur.SetActive(!ESAsync.KeyExists(name + "AreaMap"));
            }
            gameObject.SetActive(ESAsync.KeyExists(name + "AreaMap") || ESAsync.KeyExists(name + "SecretsMap"));
        }
        else
        {
            for (int i = 0; i < _sprites.Length; i++)
            {
                if (_mono != null && questionIcon != null)
                {
                    // The radius shrinks as Mono grows: at x scale 2, icons farther than 1.5 units
                    // become the placeholder.
                    if (Vector2.Distance(_mono.transform.position, _sprites[i].transform.position) >
                        (3 / _mono.transform.localScale.x))
                    {
                        _sprites[i].sprite = questionIcon;
                        _sprites[i].transform.localScale = new Vector3(0.3f, 0.3f, 1);
                    }
                    else
                    {
                        _sprites[i].sprite = _spritesOldIcon[i];
                        _sprites[i].transform.localScale = _scaleOldIcon[i];
                    }
                }
            }

            if (ESAsync.KeyExists(transform.parent.name + "SecretsMap"))
            {
                foreach (var t in _sprites)
                {
                    // Secrets-map entries under this parent get a high sorting order, so they draw
                    // above lower-ordered sprites in the same layer.
                    t.sortingOrder = 19600;
                }
            }
        }
    }
}
