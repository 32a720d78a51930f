using UnityEngine;

/// <summary>
/// A platform of the Sword King's floor that falls a while after the King stands on it.
/// ManualInit puts it back where it started, ready to fall again.
/// </summary>
public class CustomFallingPlatform : MonoBehaviour
{
    [SerializeField] private float timeBeforeFall = 1f;
    [SerializeField] private float fallSpeed = 10f;

    private Vector3 _initialPosition;
    private float _timer;
    private bool _falling;
    private bool _initialized;

    public void ManualInit()
    {
        if (!_initialized)
        {
            _initialPosition = transform.position;
            _initialized = true;
        }

        transform.position = _initialPosition;
        _timer = timeBeforeFall;
        _falling = false;
    }

    private void Update()
    {
        if (!_initialized) return;

        if (_falling)
        {
            transform.position += Vector3.down * (fallSpeed * Time.deltaTime);
            return;
        }

        if (KingVariables._corgiController != null && KingVariables._corgiController.StandingOn == gameObject)
        {
            _timer -= Time.deltaTime;
            if (_timer <= 0f) _falling = true;
        }
    }
}
