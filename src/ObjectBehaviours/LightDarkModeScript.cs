/*
 * Switches the left and right halves of a scene between light and dark versions, along with a
 * shared pair of cameras, based on the LeftCorrupted and RightCorrupted save keys. Only the
 * presence of each key matters, not its value. CheckCorruptions runs at Start and is public so it
 * can run again after the keys change. Left runs before right, and both write the same two
 * cameras, so the right side's result decides which camera stays on.
 */
using NaughtyAttributes;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class LightDarkModeScript : MonoBehaviour
{
    [SerializeField] private GameObject _lightModeLeft;
    [SerializeField] private GameObject _darkModeLeft;
    
    [SerializeField] private GameObject _lightModeRight;
    [SerializeField] private GameObject _darkModeRight;

    [SerializeField] private GameObject _bothCorrupted;

    [SerializeField] private GameObject _activateIfAtleastOneCorrupted;

    [SerializeField] private GameObject _lightCamera;
    [SerializeField] private GameObject _darkCamera;

    private void Start()
    {
        CheckCorruptions();
    }

    public void CheckCorruptions()
    {
        CheckLeftCorrupted();
        CheckRightCorrupted();
        CheckBothCorrupted();
        CheckIfAtleastOneCorrupted();
    }

    private void CheckLeftCorrupted()
    {
        if (ESAsync.KeyExists("LeftCorrupted"))
        {
            if(_lightModeLeft != null)
            {
                _lightModeLeft.SetActive(false);
                // A camera is toggled only inside the null check of its mode object; the camera
                // fields themselves are used without a null check.
                _lightCamera.SetActive(false);

            }
            if (_darkModeLeft != null)
            {
                _darkModeLeft.SetActive(true);
                _darkCamera.SetActive(true);
            }

        }
        else
        {
            if (_lightModeLeft != null)
            {
                _lightModeLeft.SetActive(true);
                _lightCamera.SetActive(true);
            }
            if (_darkModeLeft != null)
            {
                _darkModeLeft.SetActive(false);
                _darkCamera.SetActive(false);
            }

        }
    }

    private void CheckRightCorrupted()
    {
        // Example with only LeftCorrupted saved and every field assigned: the left check turns the
        // dark camera on, then this else branch turns the light camera back on and the dark camera
        // off.
        if (ESAsync.KeyExists("RightCorrupted"))
        {
            if (_lightModeRight != null)
            {
                _lightModeRight.SetActive(false);
                _lightCamera.SetActive(false);
            }
            if (_darkModeRight != null)
            {
                _darkModeRight.SetActive(true);
                _darkCamera.SetActive(true);
            }

        }
        else
        {
            if (_lightModeRight != null)
            {
                _lightModeRight.SetActive(true);
                _lightCamera.SetActive(true);
            }
            if (_darkModeRight != null)
            {
                _darkModeRight.SetActive(false);
                _darkCamera.SetActive(false);
            }

        }
    }

    private void CheckBothCorrupted()
    {
        // _bothCorrupted is deactivated only when both keys exist and is active in every other
        // case.
        if (ESAsync.KeyExists("LeftCorrupted") && ESAsync.KeyExists("RightCorrupted"))
        {
            if (_bothCorrupted != null)
            {
                _bothCorrupted.SetActive(false);
            }
        }
        else
        {
            if (_bothCorrupted != null)
            {
                _bothCorrupted.SetActive(true);
            }
        }
    }
    
    private void CheckIfAtleastOneCorrupted()
    {
        // If either key exists, this object is activated; if neither exists, it is deactivated.
        if (ESAsync.KeyExists("LeftCorrupted") || ESAsync.KeyExists("RightCorrupted"))
        {
            if (_activateIfAtleastOneCorrupted != null)
            {
                _activateIfAtleastOneCorrupted.SetActive(true);
            }
        }
        else
        {
            if (_activateIfAtleastOneCorrupted != null)
            {
                _activateIfAtleastOneCorrupted.SetActive(false);
            }
        }
    }
}
