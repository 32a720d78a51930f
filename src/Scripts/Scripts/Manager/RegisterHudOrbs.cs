/*
 * Stores the assigned orb objects in static KingVariables._hudOrbs during Awake.
 */
using UnityEngine;

public class RegisterHudOrbs : MonoBehaviour
{
  [SerializeField]
  private GameObject[] hudOrbs;

  void Awake()
  {
    KingVariables._hudOrbs = hudOrbs;
  }
}
