using UnityEngine;

/// <summary>
/// Exit's the tablet on click, enabling the next griup of things.
/// </summary>
public class ExitTablet : MonoBehaviour
{
    public GameObject choicesUI;
    public GameObject endingUI;
    public GameObject tablet;
    public World world;

    void OnClick()
    { 
        tablet.SetActive(false);

        // inPast is set by AcceptFuture, so this decides whether the player returns to the choices
        // or moves on to the ending.
        if (world.inPast)
        {
            choicesUI.SetActive(true);
        }
        else
        {
            endingUI.SetActive(true);
        }
    }
}
