/*
 * Drop rolls a percent chance and, on success, launches a random number of coin prefabs from this
 * position, one per frame. Each coin is pushed by a random impulse, alternating left and right of
 * straight up.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

    public class DropCoinsMethod : MonoBehaviour
    {
        [SerializeField]
        private CoinItem coinItemPrefab;
        [SerializeField]
        [Range(0, 100)]
        private float dropChancePercent;
        [SerializeField, MinMaxSlider(0, 500)]
        private Vector2 dropAmountRange;
        [SerializeField]
        private bool isChest;

        public void Drop()
        {
            // A chance of 100 always drops, because Random.value*100 never exceeds 100.
            if (Random.value * 100 > dropChancePercent)
            {
                return;
            }
            // The float range is cut down to a whole number, so a 10 to 20 range gives 10 to 19
            // unless the roll is exactly 20.
            int amount = (int)Random.Range(dropAmountRange.x, dropAmountRange.y);
            StartCoroutine(DropCoroutine(amount));
        }

        private IEnumerator DropCoroutine(int dropAmount)
        {
            for (var i = 0; i < dropAmount; i++)
            {
                if (Instantiate(coinItemPrefab, transform.position, Quaternion.identity).TryGetComponent<Rigidbody2D>(out Rigidbody2D rg))
                {
                    // The parent's rotation is read for every coin, so the object needs a parent
                    // even when isChest is off.
                    var eulerAngles = transform.parent.transform.rotation.eulerAngles;
                    // Even coins fly 0 to 60 degrees from up and odd coins -60 to 0, so they
                    // alternate sides; for chests both spreads turn with the parent's z angle.
                    var direction = (i % 2 == 0
                        ? ExtensionMethods.Rotate(Vector2.up, Random.Range((isChest ? eulerAngles.z : 0) + 0f, (isChest ? eulerAngles.z : 0) + 60f))
                        : ExtensionMethods.Rotate(Vector2.up, Random.Range((isChest ? eulerAngles.z : 0) + -60f, (isChest ? eulerAngles.z : 0) + 0f)));
                    rg.AddForce(direction.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);

                    // The frame wait sits inside the success branch, so prefabs without a
                    // Rigidbody2D all spawn in the same frame.
                    yield return null;
                }
            }
        }
    }
