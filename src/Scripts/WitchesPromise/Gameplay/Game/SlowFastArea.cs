/*
 * Changes the Speed of BouncingMissileController objects on the enemy weapon layer as they cross
 * this trigger: fastSpeed while inside, slowSpeed once they leave.
 */
using UnityEngine;

public class SlowFastArea : MonoBehaviour
{
    /// <summary>
    /// Only colliders on this layer are affected; all others pass through unchanged.
    /// </summary>
    private const int EnemyWeaponLayer = 12;

    [SerializeField] float slowSpeed;
    [SerializeField] float fastSpeed;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.gameObject.layer == EnemyWeaponLayer)
        {
            other.gameObject.GetComponent<BouncingMissileController>().Speed = fastSpeed;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer == EnemyWeaponLayer)
        {
            other.gameObject.GetComponent<BouncingMissileController>().Speed = slowSpeed;
        }
    }
}
