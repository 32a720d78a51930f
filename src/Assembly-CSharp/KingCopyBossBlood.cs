/*
 * Tracks a healing resource that fills up and turns into stored heal charges, called loads.
 * Setting CurrentHealingResource turns each full multiple of maxHealingResource into a load, up to
 * maxHealingLoads. Heal spends a full resource bar before it spends a load.
 */
using UnityEngine;

public class KingCopyBossBlood : MonoBehaviour
{
  [SerializeField]
  [Space(15f)]
  private float maxHealingResource;
  [SerializeField]
  private int maxHealingLoads;
  private float _currentHealingResource;
  private int _currentHealingLoads;

  public float MaxHealingResource {
    get {
      return this.maxHealingResource;
    }
    set {
      this.maxHealingResource = Mathf.Max(value, 0.0f);
    }
  }

  public int MaxHealingLoads {
    get {
      return this.maxHealingLoads;
    }
    set {
      this.maxHealingLoads = Mathf.Max(value, 0);
    }
  }

  public float CurrentHealingResource {
    get {
      return this._currentHealingResource;
    }
    set {
      this._currentHealingResource = value;
      if (this._currentHealingLoads < this.maxHealingLoads && (double) this._currentHealingResource >= (double) this.maxHealingResource) {
        // For example, with a max resource of 10, a max of 3 loads, 2 loads held and the resource
        // set to 25, num is min(2, 1) = 1. Loads become 3, and the resource becomes min(15, 10) =
        // 10.
        int num = Mathf.Min((int) ((double) this._currentHealingResource / (double) this.maxHealingResource), this.MaxHealingLoads - this.CurrentHealingLoads);
        this.CurrentHealingLoads += num;
        this._currentHealingResource = Mathf.Min(this._currentHealingResource - (float) num * this.maxHealingResource, this.MaxHealingResource);
      }
      else
        this._currentHealingResource = Mathf.Min(this._currentHealingResource, this.maxHealingResource);
    }
  }

  public int CurrentHealingLoads {
    get {
      return this._currentHealingLoads;
    }
    set {
      this._currentHealingLoads = Mathf.Clamp(value, 0, this.maxHealingLoads);
    }
  }

  public void Heal() {
    // A full bar is spent first and the loads stay the same. If the bar is not full, one load is
    // spent instead.
    if ((double) this._currentHealingResource >= (double) this.maxHealingResource)
      this._currentHealingResource -= this.maxHealingResource;
    else
      --this._currentHealingLoads;
  }
}
