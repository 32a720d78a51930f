/*
 * Removes a crystal arrow that touches this object, by trigger or by collision, but only once the
 * arrow is nailed.
 */
using UnityEngine;

public class DestroyArrowOnTouch : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        Collide(other.gameObject);
    }

    private void OnCollisionEnter2D(Collision2D collision2D)
    {
        Collide(collision2D.gameObject);
    }

    private void Collide(GameObject other)
    {
        if (other.GetComponentInParent<NewCrystalArrowController>() != null)
        {
            NewCrystalArrowController crystalArrowController = other.GetComponentInParent<NewCrystalArrowController>();
            
            if (crystalArrowController.IsNailed)
            {
                // Cancels any pending Invoke of DestroyObject before calling it directly, so the
                // delayed call does not also run.
                crystalArrowController.CancelInvoke("DestroyObject");
                crystalArrowController.DestroyObject();
            }
        }
    }
}
