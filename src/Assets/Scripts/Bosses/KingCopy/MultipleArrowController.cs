/*
 * After one frame, spawns arrowsAmount bouncing missiles fanned evenly across angleRange relative
 * to this object's rotation. Each missile gets the shared target and its own heading.
 */
using System.Collections;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

public class MultipleArrowController : MonoBehaviour
{
    public Transform Target
    {
        get => _target;
        set => _target = value;
    }

    private IEnumerator Start()
    {
        // Waiting a frame gives the spawner time to receive its Target before the missiles copy
        // it.
        yield return null;
        // The step is the range divided by (count + 1), so the arrows sit inside the range rather
        // than on its ends: -60 to 60 with 3 arrows gives a step of 30 and headings of -30, 0 and
        // 30.
        var rotation = Quaternion.AngleAxis((angleRange.y - angleRange.x) / (arrowsAmount + 1), Vector3.forward);
        var angleDeviation = transform.rotation * Quaternion.AngleAxis(angleRange.x, Vector3.forward);
        for (var i = 0; i < arrowsAmount; i++)
        {
            angleDeviation *= rotation;
            var arrowObject = Instantiate(arrowPrefab, transform.position, angleDeviation);
            arrowObject.Target = _target;
            arrowObject.MoveDirection = angleDeviation * Vector2.right;
        }
    }

    [SerializeField]
    private int arrowsAmount;
    
    [SerializeField, MinMaxSlider(-360, 360)]
    private Vector2 angleRange;

    [SerializeField]
    private BouncingMissileController arrowPrefab;

    private Transform _target;
}
