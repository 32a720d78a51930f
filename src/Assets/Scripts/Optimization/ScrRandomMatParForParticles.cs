using UnityEngine;

public class ScrRandomMatParForParticles : MonoBehaviour
{
    MaterialPropertyBlock properties;

    ParticleSystem parSys;
    ParticleSystem.Particle[] particles;

    // Start is called before the first frame update
    void Start()
    {
    }
}
