/*
 * Only in edit mode and only while the game manager's LevelDebug flag is set, this pins the
 * object's z position to zero on every editor update.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

[ExecuteInEditMode]
public class FixZOnEditor : MonoBehaviour
{
    public void Update() {
        if (Application.isPlaying || !PersistentSingleton<GameManager>.Instance.LevelDebug) return;
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);
    }
}
