/*
 * Base class with empty hooks for activating and resetting a trap.
 */
using UnityEngine;

public class Trap : MonoBehaviour
{
  public virtual void OnActiveTrap()
  {
  }

  public virtual void OnResetTrap()
  {
  }
}
