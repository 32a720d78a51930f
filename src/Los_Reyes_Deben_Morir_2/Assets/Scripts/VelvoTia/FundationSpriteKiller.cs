/*
 * Hides each active child SpriteRenderer and SpriteShapeRenderer at Start; the objects and their
 * other components stay, and inactive children are skipped.
 */
using UnityEngine;
using UnityEngine.U2D;

public class FundationSpriteKiller : MonoBehaviour
{
    private void Start()
    {
        foreach (var child in GetComponentsInChildren<SpriteRenderer>())
        {
            child.enabled = false;
        }

        foreach (var child in GetComponentsInChildren<SpriteShapeRenderer>())
        {
            child.enabled = false;
        }
    }
}
