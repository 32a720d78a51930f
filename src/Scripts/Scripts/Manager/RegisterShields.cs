/*
 * Stores the assigned shield objects in static KingVariables._hudShields during Awake.
 */
using UnityEngine;

public class RegisterShields : MonoBehaviour
{

  [SerializeField]
  private GameObject[] _hudShields;

  void Awake()
  {
    KingVariables._hudShields = _hudShields;
  }
}
