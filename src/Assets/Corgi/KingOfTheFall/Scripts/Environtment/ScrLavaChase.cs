/*
 * Each frame writes how far the target has turned since Start into the sprite shape renderer's
 * _Angle shader property, normalised and passed through a material property block.
 */
using UnityEngine;
using UnityEngine.U2D;

public class ScrLavaChase : MonoBehaviour {
   [SerializeField] private Transform target;
   [SerializeField] private float disp;

   private static readonly int Angle = Shader.PropertyToID("_Angle");
   
   private MaterialPropertyBlock properties;
   private SpriteShapeRenderer rend;
   private Vector2 _initUp;

   // Start is called before the first frame update
   void Start() {
      properties = new MaterialPropertyBlock();
      rend = GetComponent<SpriteShapeRenderer>();
      _initUp = target.up;
   }

   // Update is called once per frame
   void Update() {
      rend.GetPropertyBlock(properties);
      var angle = Vector2Extensions.Angle360(_initUp, target.up);
      // An angle of about 0 is read as 360 so it maps to 0; InverseLerp clamps, giving 0 at 360
      // and 1 at disp or below.
      properties.SetFloat(Angle, Mathf.InverseLerp(360f, 0f + disp, Mathf.Approximately(angle, 0f) ? 360f : angle));
      rend.SetPropertyBlock(properties);
   }
}
