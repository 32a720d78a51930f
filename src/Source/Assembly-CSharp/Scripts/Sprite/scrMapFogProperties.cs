/*
 * Every frame publishes global shader values read by any material using these names: the positions
 * of tpos and tmaskpos, and this object's x scale as the map scale.
 */
using UnityEngine;
using static UnityEngine.Shader;

public class scrMapFogProperties : MonoBehaviour
{
    private Transform _t;
    [SerializeField] private Transform tpos;
    [SerializeField] private Transform tmaskpos;

    private static readonly int MapPos = PropertyToID("_mapPos");
    private static readonly int MapScale = PropertyToID("_mapScale");
    private static readonly int KingPos = PropertyToID("_kingPos");

    void Start()
    {
        _t = transform;
    }

    // Update is called once per frame
    void Update()
    {
        SetGlobalVector(MapPos, tpos.position);
        SetGlobalFloat(MapScale, _t.localScale.x);
        SetGlobalVector(KingPos, tmaskpos.position);
    }
}
