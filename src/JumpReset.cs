using UnityEngine;

/// <summary>
/// Resets the menu to choices screen.
/// </summary>
public class JumpReset : MonoBehaviour
{
    public GameObject choiceList;
    public GameObject theFuture;

    void OnClick()
    {
        // Shows the choice list again and hides the future view, ready for another jump.
        choiceList.SetActive(true);
        theFuture.SetActive(false);
    }
}
