/*
 * Stores the assigned objects in static KingVariables._hudHeartsLink during Awake.
 */
using UnityEngine;

public class RegisterHeartsLink : MonoBehaviour
{
  [SerializeField]
  private GameObject[] _hudHeartsLink;

  void Awake()
  {
    KingVariables._hudHeartsLink = _hudHeartsLink;
  }
}
