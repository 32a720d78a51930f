// Stand-in for the Corgi Engine's Pushable: a block that a character walking into it pushes along at a fraction of its
// speed.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class Pushable : MonoBehaviour
    {
        public float PushSpeed = 2f;

        protected virtual void OnTriggerStay2D(Collider2D collider)
        {
            if (!isActiveAndEnabled) return;
            var controller = collider.GetComponentInParent<CorgiController>();
            if (controller == null || !controller.State.IsGrounded || Mathf.Abs(controller.Speed.x) < 0.1f) return;
            float side = Mathf.Sign(transform.position.x - controller.transform.position.x);
            if (Mathf.Sign(controller.Speed.x) != side) return;
            transform.position += Vector3.right * side * PushSpeed * Time.deltaTime;
        }
    }
}
