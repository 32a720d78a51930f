using UnityEngine;

public class StartRotation : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The integer overload of Random.Range gives a whole-degree angle from 0 to 359 and never
        // 360.
        float randomAngle = Random.Range (0, 360);
        gameObject.transform.eulerAngles = new Vector3 (0, 0, randomAngle);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
