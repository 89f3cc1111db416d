/*
 * Opens the url set in the inspector through Application.OpenURL when a button calls OpenLink.
 */
using UnityEngine;

public class OpenLinkButton : MonoBehaviour
{
    [SerializeField] private string url;

    public void OpenLink()
    {
        Application.OpenURL(url);
    }
}
