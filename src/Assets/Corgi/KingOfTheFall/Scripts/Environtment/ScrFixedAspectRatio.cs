/*
 * Fits the attached camera's viewport to a 16:9 area once at startup, shrinking its height with
 * centred bars on narrower screens or its width on wider ones.
 */
using UnityEngine;

public class ScrFixedAspectRatio : MonoBehaviour
{
    void Start()
    {
        var targetaspect = 16.0f / 9.0f;
        var windowaspect = (float)Screen.width / (float)Screen.height;
        var scaleheight = windowaspect / targetaspect;

        var cam = GetComponent<Camera>();
        Rect rect;

        // On a 4:3 screen the ratio is 1.333 / 1.778 = 0.75, so the viewport becomes 75% tall with
        // y = 0.125.
        if (scaleheight < 1.0f)
        {
            rect = cam.rect;

            rect.width = 1.0f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1.0f - scaleheight) / 2.0f;

            cam.rect = rect;
        }
        else
        {
            var scalewidth = 1.0f / scaleheight;
            rect = cam.rect;

            rect.width = scalewidth;
            rect.height = 1.0f;

            rect.x = (1.0f - scalewidth) / 2.0f;
            rect.y = 0;

            cam.rect = rect;
        }
    }
}
