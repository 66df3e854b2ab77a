/*
 * Shows or hides the toggle object on each click.
 */
using UnityEngine;

public class Credits : MonoBehaviour
{
    public GameObject toggle;

    void Start()
    {
    }

    void OnClick()
    {
        toggle.SetActive(!toggle.activeSelf);
    }
}
