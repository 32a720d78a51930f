/*
 * destroyVegetation swaps the live sprite for the dead one, turns on the death particles, spawns a
 * copy of the sounds object and turns the particles off after two seconds.
 */
using UnityEngine;

public class VegetationController : MonoBehaviour
{
    public GameObject deadSprite;

    public GameObject deadParticles;

    public GameObject liveSprite;

    public GameObject sounds;

    public void destroyVegetation()
    {
        deadParticles.SetActive(true);
        deadSprite.SetActive(true);
        liveSprite.SetActive(false);
        // Invoke finds the method by its name string, so renaming deactivateParticles breaks this
        // call without any compile error.
        Invoke("deactivateParticles", 2);
        
        Instantiate(sounds, transform.position, Quaternion.identity);
    }

    public void deactivateParticles()
    {
        deadParticles.SetActive(false);
    }
}
