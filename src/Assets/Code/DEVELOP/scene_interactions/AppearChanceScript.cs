/*
 * Awake hides this object unless a random roll falls within appearChance percent; a value of 100
 * never hides it.
 */
using NaughtyAttributes;
using UnityEngine;

public class AppearChanceScript : MonoBehaviour
{
    [SerializeField] [MinValue(0)] [MaxValue(100)]
    private float appearChance = 50;

    private void Awake()
    {
        if (Random.value * 100 > appearChance)
        {
            gameObject.SetActive(false);
        }
    }
}
