using UnityEngine;

/// <summary>
/// Makes the tablet visible on click.
/// </summary>
public class LookAtTablet : MonoBehaviour
{
    public GameObject choicesUI;
    public GameObject tablet;

    void OnClick()
    {
        // The choices UI is hidden while the tablet is open; ExitTablet restores one of the two
        // screens.
        tablet.SetActive(true);
        choicesUI.SetActive(false);
    }
}
