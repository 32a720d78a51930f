/*
 * Stores the assigned object in static KingVariables._zeroOrbs during Awake.
 */
using UnityEngine;

public class RegisterZeroOrbs : MonoBehaviour
{
  [SerializeField]
  private GameObject zeroOrbs;

  void Awake()
  {
    KingVariables._zeroOrbs = zeroOrbs;
  }
}
