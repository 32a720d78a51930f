using Fungus;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Map point localized as "zone#scene". fileKey is its localization id.
/// </summary>
public class MapPivotScript : MonoBehaviour, ILocalizable
{
    [SerializeField, ReadOnly] private string fileKey;

    public string zoneName;
    public string sceneName;
    public bool sceneWithoutMap;

    [HideInInspector] public Collider2D col;

    private void Start()
    {
        col = GetComponent<Collider2D>();
    }

    public string FileKey => fileKey;

    [NaughtyAttributes.Button]
    private void ResetFileKey()
    {
        // The instance id keeps pivots with the same zone and scene apart. Rerunning after a
        // rename changes the key, so text stored under the old key no longer matches.
        fileKey = $"ZONEMAP.{zoneName}.{sceneName}.{GetInstanceID()}";
    }

    //Encuentra el texto estandar para el archivo del language
    public string GetStandardText()
    {
        // Must match the format SetStandardText parses, so names containing '#' won't round-trip.
        return zoneName + "#" + sceneName;
    }

    //Encuentra el texto del archivo usando la llave
    public void SetStandardText(string standardText)
    {
        // Only the first two '#' parts are used. Without '#', only zoneName changes and sceneName
        // keeps its old value.
        if (standardText.Contains("#"))
        {
            //Obtiene el texto que esta almacenado en el archivo del idioma
            string[] split = standardText.Split('#');

            zoneName = split[0];
            sceneName = split[1];
        }
        else
        {
            zoneName = standardText;
        }
    }


    //Descripcion del componente localizable que aparece en la pestana de lenguaje en la ventana de edicion
    public string GetDescription()
    {
        return "Nombre de la zona seguido del nombre de la scena (subzona). Sale en el mapa";
    }

    //Obtiene la llave o id del componente dentro de la herramienta de localizacion para que una vez encontrada la ler como texto
    public string GetStringId()
    {
        return fileKey;
    }

}
