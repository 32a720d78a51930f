/*
 * Draws a beam from this object along Rewired player 0's aim each time the object is enabled.
 * OnEnable reads the raw values of axes 0 and 1 and sets the line renderer's transform to three
 * times that aim as its local position. It then casts a 1000-unit ray with layer mask 256 and sets
 * the line's two points to this position and the hit point.
 */
using Rewired;
using Scripts.Controller;
using UnityEngine;

public class DragonslayerController : MonoBehaviour
{
    LineRenderer     lineRenderer;
    
    Vector3  _aim;
    Vector3 _angleShootpoint;
    
    float rotationShootPointZ;
    
    Vector2 _hitPoint;

    private bool _start;
    
    private bool _test;
    
    private Vector3 Beg;
    private Vector2 End;


    private SkillController _skillController;

    private Player _player;

    void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    void OnEnable()
    {
        lineRenderer = GetComponent<LineRenderer>();
        _test = false;
        _skillController = GetComponent<SkillController>();
        // OnEnable can run before Start, so the player is fetched here if it is still missing.
        if (_player == null)
            _player = ReInput.players.GetPlayer(0);

        StartRay();
    }


    private void StartRay()
    {
        _aim = new Vector3(_player.GetAxisRaw(0),
            _player.GetAxisRaw(1));
        _angleShootpoint =  lineRenderer.transform.position - transform.position;
        rotationShootPointZ  = Mathf.Atan2(_angleShootpoint.y, _angleShootpoint.x) * Mathf.Rad2Deg;
        lineRenderer.transform.rotation = Quaternion.Euler(0, 0, rotationShootPointZ + 0);
        _aim *= 3;
        lineRenderer.transform.localPosition = _aim;
        
        // _test is reset in every OnEnable, so the ray is cast once per enable.
        if (!_test)
        {
            var hit = Physics2D.Raycast(transform.position, _aim, 1000f,256);
            _hitPoint = hit.point;
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, _hitPoint);
            _test = true;
        }
    }
}
