using UnityEngine;
using UnityEngine.UI;

public class ScrCanvasFloatAnimation : MonoBehaviour
{
    [SerializeField] private Image img;
    [SerializeField] private string param;
    [SerializeField] private float value;
    private Material _mat;
    
    // Start is called before the first frame update
    void Start()
    {
        // The Image's material can be shared with other Images, so setting the float here affects
        // them too.
        _mat = img.material;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Re-applied every frame so that animating value drives the shader.
        _mat.SetFloat(param, value);
    }
}
