/*
 * Exposes inspector-set object references and a static instance field, with no behavior.
 */
using UnityEngine;

public class MainMenuErrorController : MonoBehaviour
{
    public GameObject menuError, mainMenuGroup, startGameShards;
    public static MainMenuErrorController mainMenuErrorController;
    public GameObject mainMenuLoader;
}
