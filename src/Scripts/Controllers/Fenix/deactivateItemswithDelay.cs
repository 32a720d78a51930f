/*
 * Shuts this object down in place: it disables every Behaviour and Renderer on it except this
 * script, then destroys each child not tagged noDestroy.
 */
using UnityEngine;

public class deactivateItemswithDelay : MonoBehaviour
{
    void deactivateItems()
    {
        Component[] allComponents = GetComponents<Component>();

        foreach (Component component in allComponents)
        {
            if (component is deactivateItemswithDelay) continue;

            // Renderer is not a Behaviour, so it needs its own branch; Transform and other plain
            // components are left untouched.
            if (component is Behaviour behaviour)
            {
                behaviour.enabled = false;
            }
            else if (component is Renderer renderer)
            {
                renderer.enabled = false;
            }
        }

        // Destroy takes effect at the end of the frame, so removing children while iterating the
        // transform does not disturb the loop.
        foreach (Transform child in this.transform) {
            if (!child.CompareTag("noDestroy"))
                Destroy(child.gameObject);
        }
    }
}
