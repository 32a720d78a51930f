/*
 * At Awake, destroys this object's ParticleSystem when the global particlesEnabled setting is
 * saved as false. It does not when neverDisableParticles is set or when no setting exists.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour
{
    public bool neverDisableParticles;
    
    private ParticleSystem _particleSystem;
    
    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        
        if (!ESAsync.KeyExistsGlobal("particlesEnabled")) return;
        if (neverDisableParticles) return;
        if (!ESAsync.LoadGlobal<bool>("particlesEnabled")) Destroy(_particleSystem);
    }
}
