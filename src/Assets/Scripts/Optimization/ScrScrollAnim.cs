/*
 * Moves this object toward targetPos at scrollSpeed units per second, then jumps back to startPos
 * on arrival so the scroll loops; positions pass through Vector2, so z becomes 0.
 */
using UnityEngine;

public class ScrScrollAnim : MonoBehaviour
{
    [SerializeField] private Transform startPos;
    [SerializeField] private Transform targetPos;
    [SerializeField] private float scrollSpeed;

    
    // Update is called once per frame
    void Update()
    {
        transform.position = Vector2.MoveTowards(transform.position, targetPos.position, scrollSpeed * Time.deltaTime);

        if (Mathf.Approximately(Vector2.Distance(targetPos.position, transform.position), 0f))
        {
            transform.position = startPos.position;
        }
    }
}
