/*
 * Button handlers that open the privacy policy and credits pages in the browser.
 */
using UnityEngine;

public class OpenUrl : MonoBehaviour
{
    public void OpenPP()
    {
        Application.OpenURL("https://www.studio.example/privacy-policy-castle-smashers");
    }
    public void OpenCrd()
    {
        Application.OpenURL("https://www.studio.example");
    }
}
