using UnityEngine;
using UnityEngine.UI;

public class ScrCanvasRandomSeed : MonoBehaviour
{    
    Material mat;
    Material newMat;
    Image img;

    // Start is called before the first frame update
    void Start()
    {
        //Initialize Material
        mat = GetComponent<Image>().material;
        newMat = mat;
        newMat.SetFloat("_RandomSeed", UnityEngine.Random.Range(0f, 20f));
        img = GetComponent<Image>();
        img.material = new Material(newMat);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
