/*
 * Stores the assigned objects in static KingVariables._hudOrbsLink during Awake.
 */
using UnityEngine;

public class RegisterHudOrbsLink : MonoBehaviour
{
  [SerializeField]
  private GameObject[] _hudOrbsLink;

  void Awake()
  {
    KingVariables._hudOrbsLink = _hudOrbsLink;
  }
}
