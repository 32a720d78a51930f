// Stand-in for the Corgi Engine's GravityPoint: a point that pulls characters with a CharacterGravity within its distance.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class GravityPoint : MonoBehaviour
    {
        public float DistanceOfEffect = 10f;
    }
}
