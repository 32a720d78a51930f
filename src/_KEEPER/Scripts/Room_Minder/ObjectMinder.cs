#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ObjectMinder : MonoBehaviour
{
    public string tagParaGrabar;

    bool InEditor;

    [Header("Controls")]
    public bool GrabarCambios = true;

    bool InGame = true;
    bool saveOnRuntime = false;
    private GameObject[] FoundObjectsInGame;
    private List<GameObject> InGameObjects;

    private string savePath;
}
