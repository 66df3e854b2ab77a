/*
 * Applies a clicked menu choice: extends the running choiceLabel text, hides this menu, and copies
 * non-empty settings onto the shared ChangeHistory; a nonzero amount completes the choice,
 * otherwise the next menu opens.
 */
using UnityEngine;

public class PickChoice : MonoBehaviour {

	public UILabel choiceLabel;
	public GameObject nextMenu;
	public ChangeHistory changeHistory;
	public string change = string.Empty;
	public string targetSelectName = string.Empty;
	public float amount;

	public void OnClick(){
		// Cuts four characters off choiceLabel and the child label's first five and last five,
		// then appends "... ".
		choiceLabel.text = choiceLabel.text.Substring (0, choiceLabel.text.Length - 4) 
			+ " " + GetComponentInChildren<UILabel>().text.Substring(5, GetComponentInChildren<UILabel>().text.Length - 10) + "... ";
		transform.parent.gameObject.SetActive (false);
		if(change != string.Empty){
			changeHistory.change = change;
		}
		if(targetSelectName != string.Empty){
			changeHistory.targetSelectName = targetSelectName;
		}
		if(amount != 0){
			changeHistory.amount = amount;
			changeHistory.collider.enabled = true;
			changeHistory.GetComponent<UIButton>().SetState (UIButtonColor.State.Normal, false);
			choiceLabel.text = choiceLabel.text.Substring(0, choiceLabel.text.Length - 4);
		}else{
			nextMenu.SetActive (true);
		}
	}
}
