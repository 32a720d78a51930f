/*
 * Feeds a laser sprite's shader its z rotation and a mask offset each frame through a property
 * block; the Button lets Start be rerun from the inspector.
 */
using NaughtyAttributes;
using UnityEngine;

public class ScrLaserMaterialManager : MonoBehaviour
{
   MaterialPropertyBlock properties;
   SpriteRenderer rend;
   private static readonly int Rot = Shader.PropertyToID("_Rot");
   private float length;
   private static readonly int MaskPos = Shader.PropertyToID("_MaskPos");

   [Button("Apply", EButtonEnableMode.Always)]
    void Start()
    {
        rend = GetComponent<SpriteRenderer>();
        properties = new MaterialPropertyBlock();
        // Example: size.x 5 and lossyScale.x 2 give 8, sent as -8; it is computed only here.
        length = (rend.size.x -1) * transform.lossyScale.x;
    }

    // Update is called once per frame
    void Update()
    {
        rend.GetPropertyBlock(properties);
        properties.SetFloat(Rot, transform.rotation.eulerAngles.z);
        properties.SetFloat(MaskPos, -length);
        rend.SetPropertyBlock(properties);


    }
}
