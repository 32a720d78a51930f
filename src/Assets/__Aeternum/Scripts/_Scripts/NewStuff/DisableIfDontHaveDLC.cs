/*
 * Hides its game object on wake when the chosen external content, boss rush by default, is not
 * available.
 */
using _0___Telvitor.Scripts.Controller.ExternalContent;
using UnityEngine;

public class DisableIfDontHaveDLC : MonoBehaviour
{
    [SerializeField] private ExternalContentType contentType = ExternalContentType.BossRush;

    private void Awake()
    {
        if (!ExternalContentController.Controller.CheckContent(contentType))
        {
            gameObject.SetActive(false);
        }
    }
}
