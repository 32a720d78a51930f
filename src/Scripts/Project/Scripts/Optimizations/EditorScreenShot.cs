/*
 * Renders the main camera into a PNG of a chosen size from an inspector button. Capture disables
 * every enabled Canvas and Volume and renders once into a temporary render texture. It copies the
 * pixels into a texture and writes them under Assets/ScreenShots with a timestamped name. It then
 * restores the camera target, the active render texture and the components it disabled. Changing
 * the resolution preset in the inspector fills width and height through ChangeResolution.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using Pngcs.Unity;
using UnityEngine;
using UnityEngine.Rendering;

public class EditorScreenShot : MonoBehaviour
{
    public enum Resolution
    {
        UHD, QHD, FHD
    }
    
    [OnValueChanged("ChangeResolution")]
    public Resolution resolution;
    public int width = 3840;
    public int height = 2160;
    [ReadOnly]
    public string path = "Assets/ScreenShots";

    [Button("\nScreenShot\n")]
    private void Capture()
    {
        List<Canvas> canvas = new List<Canvas>();
        // The true argument includes inactive objects; only ones that were enabled are recorded,
        // so components already off stay off afterwards.
        var canvases = FindObjectsOfType<Canvas>(true);
        foreach (Canvas c in canvases)
        {
            if (c.enabled)
            {
                c.enabled = false;
                canvas.Add(c);
            }
        }

        List<Volume> volumes = new List<Volume>();
        var vs = FindObjectsOfType<Volume>(true);
        foreach (var v in vs)
        {
            if (v.enabled)
            {
                v.enabled = false;
                volumes.Add(v);
            }
        }

        var mainCamera = Camera.main;

        Texture2D texture = new Texture2D(width, height);
        var activeRenderTexture = RenderTexture.active;
        var targetTexture = mainCamera.targetTexture;
        // Uses a 24-bit depth buffer and the same size as the texture, so the read below covers
        // the whole image.
        var newRenderTexture = new RenderTexture(width, height, 24);
        // ReadPixels copies from RenderTexture.active, so the new target must be active before
        // reading.
        RenderTexture.active = newRenderTexture;
        mainCamera.targetTexture = newRenderTexture;
        mainCamera.Render();
        texture.ReadPixels(new Rect(0.0f, 0.0f, Mathf.Min(texture.width, newRenderTexture.width),
            Mathf.Min(texture.height, newRenderTexture.height)), 0, 0);
        texture.Apply();

        PNG.Write(texture, $"Assets/ScreenShots/{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.png");

        RenderTexture.active = activeRenderTexture;
        mainCamera.targetTexture = targetTexture;

        foreach (var c in canvas)
        {
            c.enabled = true;
        }

        foreach (var v in volumes)
        {
            v.enabled = true;
        }
    }

    /// <summary>
    /// Called through OnValueChanged; e.g. choosing QHD sets 2560×1440, and width and height stay
    /// editable afterwards.
    /// </summary>
    private void ChangeResolution()
    {
        switch (resolution)
        {
            case Resolution.UHD:
                width = 3840;
                height = 2160;
                break;
            case Resolution.QHD:
                width = 2560;
                height = 1440;
                break;
            case Resolution.FHD:
                width = 1920;
                height = 1080;
                break;
        }
    }

}
