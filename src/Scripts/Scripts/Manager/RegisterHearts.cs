/*
 * Stores the assigned heart objects in static KingVariables._hudHearts during Awake.
 */
using UnityEngine;

public class RegisterHearts : MonoBehaviour
{
  [SerializeField]
  private GameObject[] _hudHearts;

  void Awake()
  {
    KingVariables._hudHearts = _hudHearts;
  }
}
