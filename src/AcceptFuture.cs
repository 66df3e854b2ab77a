/*
 * Presents the outcome of a finished run and the choice to go back in time. On enable it shows
 * only the text object that matches world.ending, marks the world as not in the past, and tells
 * the player how many jumps remain from the count of recorded changes. A click hides the parent
 * panel, shows the matching ending object and sets world.inPast back to true.
 */
using UnityEngine;

public class AcceptFuture : MonoBehaviour
{
    public World world;

    public GameObject ctulhuText;
    public GameObject ctulhuEnding;

    public GameObject shubnigText;
    public GameObject shubnigEnding;

    public GameObject cleanseNonText;
    public GameObject cleanseNonEnding;

    public GameObject cleanseText;
    public GameObject cleanseEnding;

    public GameObject ww3Text;
    public GameObject ww3Ending;

    public GameObject peaceText;
    public GameObject peaceEnding;

    public UILabel jumpLabel;
    public UIButton jumpButton;

    void OnEnable()
    {
        ctulhuText.gameObject.SetActive(world.ending == "ctulhu");
        shubnigText.gameObject.SetActive(world.ending == "shubnig");
        cleanseNonText.gameObject.SetActive(world.ending == "cleanse-non-awakened");
        cleanseText.gameObject.SetActive(world.ending == "cleanse-awakened");
        ww3Text.gameObject.SetActive(world.ending == "ww3");
        peaceText.gameObject.SetActive(world.ending == "peace");
        world.inPast = false;

        // Each recorded change uses up one jump. For example, two changes give the one-more-time
        // message, and three or more leave none.
        var j = world.changes.Count;

        if (j >= 3)
        {
            jumpLabel.text = "You feel no more space in space-time.";
            // Turning off the collider stops further clicks, while SetState only changes how the
            // button looks.
            jumpButton.collider.enabled = false;
            jumpButton.SetState(UIButtonColor.State.Disabled, false);
        }
        else if (j >= 2)
        {
            jumpLabel.text = "You can still jump back one more time.";
        }
        else if (j >= 1)
        {
            jumpLabel.text = "You can jump back two more times.";
        }
        else if (j >= 0)
        {
            jumpLabel.text = "You feel you could jump back three times.";
        }
    }

    void OnClick()
    {
        transform.parent.gameObject.SetActive(false);
        ctulhuEnding.gameObject.SetActive(world.ending == "ctulhu");
        shubnigEnding.gameObject.SetActive(world.ending == "shubnig");
        cleanseNonEnding.gameObject.SetActive(world.ending == "cleanse-non-awakened");
        cleanseEnding.gameObject.SetActive(world.ending == "cleanse-awakened");
        ww3Ending.gameObject.SetActive(world.ending == "ww3");
        peaceEnding.gameObject.SetActive(world.ending == "peace");
        world.inPast = true;
    }
}
