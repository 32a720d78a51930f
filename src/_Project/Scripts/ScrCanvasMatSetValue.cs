/*
 * Gives a UI Image its own copy of its material and sets shader parameters on that copy. Start
 * applies each configured parameter once according to its type: a float or int, optionally random;
 * a sprite's UV rect; a vector; a texture; or a color. LateUpdate then writes the updatePar float
 * list to the copy every frame.
 */
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.UI;

public class ScrCanvasMatSetValue : MonoBehaviour
{
    [System.Serializable]
    class StartParameter
    {
        /// <summary>
        /// The chosen type decides which field the inspector shows and which setter Start calls.
        /// </summary>
        public enum VariableType { Float, Int, SpriteUVs, Vector, Texture, Color }
        public VariableType type;

        public string paramName;
        
        //Float
        [ShowIf("IsFloat")]
        [AllowNesting]
        [MinMaxSlider(-200, 200)]
        public Vector2 randomSeed;
        /// <summary>
        /// If rand Range or not
        /// </summary>
        public bool randomRange;

        //Int
        [ShowIf("IsInt")]
        [AllowNesting]
        public Vector2Int intVar;

        //UVs
        [ShowIf("IsUVs")]
        [AllowNesting]
        public Sprite spriteVar;

        //Vector
        [ShowIf("IsVector")]
        [AllowNesting]
        public Vector4 vectorVar;

        //Texture
        [ShowIf("IsTexture")]
        [AllowNesting]
        public Texture textureVar;

        //Color
        [ShowIf("IsColor")]
        [AllowNesting]
        public Color colorVar;

        //Operator Variables & functions
        bool IsFloat { get { return type == VariableType.Float; } }
        /// <summary>
        /// These properties are read by ShowIf to hide the fields that do not apply to the chosen
        /// type.
        /// </summary>
        bool IsInt { get { return type == VariableType.Int; } }
        bool IsUVs { get { return type == VariableType.SpriteUVs; } }
        bool IsVector { get { return type == VariableType.Vector; } }
        bool IsTexture { get { return type == VariableType.Texture; } }
        bool IsColor { get { return type == VariableType.Color; } }
    }

    //Struct To variables that's can update during the game
    [System.Serializable]
    private struct updateFloat
    {
        /// <summary>
        /// The name must match a float property of the shader for the value to have an effect.
        /// </summary>
        public string paramName;
        public float value;
    }

    Material newMat;
    Image img; //Ref To Image

    //Modifiable List Variables
    [SerializeField] StartParameter[] parameters;
    [SerializeField] updateFloat[] updatePar;

   
    void Start()
    {
        img = GetComponent<Image>();
        // Copying the material means parameter changes affect only this Image, not every user of
        // the shared material.
        newMat = new Material(img.material); //Material from Image
        img.material = newMat;      
        // The suffix marks the copy apart from the source material.
        img.material.name += "(instance)";
        //Initialize Parameters
        foreach (var parameter in parameters)
        {
            switch (parameter.type)
            {
                //Float
                case StartParameter.VariableType.Float:
                    //Check if random
                    float randomValue;
                    // The float range is inclusive. A seed of (-5, 5) gives a value anywhere from
                    // -5 to 5, while the non-random path uses x alone.
                    if (parameter.randomRange)
                        randomValue = Random.Range(parameter.randomSeed.x, parameter.randomSeed.y);
                    else
                        randomValue = parameter.randomSeed.x;
                    //Set Value to Material
                    newMat.SetFloat(parameter.paramName, randomValue);
                    break;

                //Int
                case StartParameter.VariableType.Int:
                    //Check if random
                    int randomInt;
                    // Int Random.Range excludes the maximum, so intVar (2, 5) yields 2, 3 or 4.
                    if (parameter.randomRange)
                        randomInt = Random.Range(parameter.intVar.x, parameter.intVar.y);
                    else
                        randomInt = parameter.intVar.x;
                    //Set Value to Material
                    newMat.SetInt(parameter.paramName, randomInt);
                    break;

                //Sprite's UVs
                case StartParameter.VariableType.SpriteUVs:
                    //Return Method Sprite or Sprite inside Parameters
                    Sprite sprite;
                    // The Image's own sprite takes precedence. The parameter sprite is used only
                    // when the Image has none.
                    if (img.sprite != null) sprite = img.sprite;
                    else sprite = parameter.spriteVar;
                    //Get UVs parameters
                    Rect uvRect = sprite.GetUVs();
                    //Assign Sprite's UVs parameters to Vector4 param
                    newMat.SetVector(parameter.paramName, new Vector4(uvRect.x, uvRect.y, uvRect.width, uvRect.height));                    
                    break;

                //Vector4
                case StartParameter.VariableType.Vector:
                    // Vector, texture and color values are passed through unchanged.
                    newMat.SetVector(parameter.paramName, parameter.vectorVar);                
                    break;

                //Texture
                case StartParameter.VariableType.Texture:
                    newMat.SetTexture(parameter.paramName, parameter.textureVar);               
                    break;
                
                //Color
                case StartParameter.VariableType.Color:
                    newMat.SetColor(parameter.paramName, parameter.colorVar);                                       
                    break;
            }
        }

    }

    void LateUpdate()
    {
        // Every frame the listed floats are written again, so the inspector values win over the
        // values Start set for the same name.
        if (updatePar.Length != 0)
        {
            foreach (var parameter in updatePar)
            {
                newMat.SetFloat(parameter.paramName, parameter.value);
            }
        }        
    }
}
