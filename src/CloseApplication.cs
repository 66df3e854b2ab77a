/*
 * Quits the application when the attached UI object is clicked.
 */
using UnityEngine;

public class CloseApplication : MonoBehaviour
{
    void OnClick()
    {
        Application.Quit();
    }
}
