/*
 * Exposes the portal's animator, sword, collider and particle objects as read-only properties.
 * Each frame it stretches its box collider along x to reach the sword.
 */
using UnityEngine;

public class QueenBossSwordPortal : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private Transform sword;
    [SerializeField] private BoxCollider2D boxCollider2D;
    [SerializeField] private ParticleSystem particlesRight;
    [SerializeField] private ParticleSystem particlesLeft;
    [SerializeField] private GameObject warningParticles;

    public Animator Animator => animator;
    public Transform Sword => sword;
    public BoxCollider2D BoxCollider2D => boxCollider2D;
    public ParticleSystem ParticlesRight => particlesRight;
    public ParticleSystem ParticlesLeft => particlesLeft;
    public GameObject WarningParticles => warningParticles;

    private void Update()
    {
        var newSize = boxCollider2D.size;
        var newOffset = boxCollider2D.offset;
        
        // If the sword's local x is 6, the width becomes 6 and the offset 3. The box then spans
        // from 0 to 6 along x, and its height and y offset are left unchanged.
        newSize.x = sword.localPosition.x;
        newOffset.x = newSize.x / 2f;

        boxCollider2D.size = newSize;
        boxCollider2D.offset = newOffset;
    }
}
