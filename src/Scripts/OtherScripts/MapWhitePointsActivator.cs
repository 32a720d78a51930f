/*
 * Shows or hides each direct child on Start, based on whether a save key with that child's exact
 * name exists. The child's SpriteShapeRenderer, if it has one, is enabled or disabled to match.
 */
using UnityEngine;
using UnityEngine.U2D;

public class MapWhitePointsActivator : MonoBehaviour
{
	void Start()
	{
        var childCount = transform.childCount;

        for (int i = 0; i < childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;

            SpriteShapeRenderer sps = child.GetComponent<SpriteShapeRenderer>();

            // The child's name is the save key, so renaming a child breaks its link to saved
            // progress.
            if (ESAsync.KeyExists(transform.GetChild(i).name))
            {
                child.SetActive(true);
                if (sps != null)
                {
                    sps.enabled = true;
                }
                
            }
            else
            {
                child.SetActive(false);
                if (sps != null)
                {
                    sps.enabled = false;
                }
            }
        }
    }
}
