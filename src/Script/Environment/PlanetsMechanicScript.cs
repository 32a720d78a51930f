/*
 * Restores the planet animator at Start from save keys. Each used shard turns its element bool on,
 * and AllCosmosCrystalsUsed sets Activated; a missing key leaves its bool unchanged.
 */
using UnityEngine;

public class PlanetsMechanicScript : MonoBehaviour
{
    private Animator _animator;

    private void Start()
    {
        _animator = GetComponent<Animator>();
        
        if (ESAsync.KeyExists("FireShardUsed")) _animator.SetBool("FireOn", true);
        if (ESAsync.KeyExists("IceShardUsed")) _animator.SetBool("IceOn", true);
        if (ESAsync.KeyExists("LightShardUsed")) _animator.SetBool("LightOn", true);
        if (ESAsync.KeyExists("DarkShardUsed")) _animator.SetBool("DarkOn", true);

        if (ESAsync.KeyExists("AllCosmosCrystalsUsed")) _animator.SetBool("Activated", true);
    }
}
