/*
 * Applies the player's chosen change to history on click and replays the world to the year 2000.
 * It then opens the next menu and clears the pending choice.
 */
using UnityEngine;

public class ChangeHistory : MonoBehaviour
{
    public GameObject nextMenu;
    public World world;
    public string change;
    public float amount;
    public string targetSelectName;
    public UILabel changeLabel;
    public GameObject firstChange;

    public UILabel titleLabel;

    void OnEnable()
    {
        // With two changes recorded, the title reads 1878 Attempt # 3.
        titleLabel.text = "The Butterfly Effect - " + (1876 + world.changes.Count) + " Attempt # " + (world.changes.Count + 1);
    }

    void OnClick()
    {
        // The change is recorded before the century is replayed from 1900 to 2000 so that it
        // affects the outcome.
        world.AddChange(change, amount, targetSelectName);
        world.Reset();
        world.SetYear(2000);
        nextMenu.SetActive(true);
        transform.parent.parent.gameObject.SetActive(false);
        changeLabel.text = "I should go to... ";
        // With its collider off, this object takes no further clicks, and the fields below are
        // emptied for the next choice.
        collider.enabled = false;
        firstChange.SetActive(true);
        change = string.Empty;
        amount = 0;
        targetSelectName = string.Empty;
    }
}
