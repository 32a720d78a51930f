/*
 * Stores the assigned slider in static KingVariables._darkMatterSlider during Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegisterDarkMatterSlider : MonoBehaviour
{
  [SerializeField]
  private Slider slider;

  private void Awake()
  {
    KingVariables._darkMatterSlider = slider;
  }
}
