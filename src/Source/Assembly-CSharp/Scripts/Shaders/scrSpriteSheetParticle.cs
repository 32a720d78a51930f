/*
 * Each frame, reads the live particles into a buffer sized to the system's maximum count, then
 * writes the same count back to the system.
 */
using UnityEngine;

public class scrSpriteSheetParticle : MonoBehaviour
{

    Sprite[] sprites;
    private ParticleSystem sys;
    private ParticleSystem.Particle[] particles;

    private void Start()
    {
        sys = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    private void Update()
    {
        particles = new ParticleSystem.Particle[sys.main.maxParticles];

        int count = sys.GetParticles(particles);
        for (int id = 0; id < count; id++)
        {
        }

        sys.SetParticles(particles, count);
    }

}
