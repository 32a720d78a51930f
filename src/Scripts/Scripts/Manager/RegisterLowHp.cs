/*
 * Stores the assigned object in static KingVariables._lowHp during Awake.
 */
using UnityEngine;

public class RegisterLowHp : MonoBehaviour
{
  [SerializeField]
  private GameObject lowHp;

  void Awake()
  {
    KingVariables._lowHp = lowHp;
  }
}
