/*
 * Reveals a story screen step by step: enabling hides every part, then each click shows the next
 * hidden label, the second together with its sprite.
 */
using UnityEngine;

public class StoryClick : MonoBehaviour {

	public GameObject nextScreen;
	public UILabel first;
	public UILabel second;
	public UI2DSprite sprite;
	public UILabel third;
	public GameObject root;

	void OnEnable(){
		first.gameObject.SetActive(false);
		second.gameObject.SetActive(false);
		sprite.gameObject.SetActive (false);
		third.gameObject.SetActive (false);
	}

	public void OnClick(){
		if(!first.gameObject.activeSelf){
			first.gameObject.SetActive(true);
		}else if(!second.gameObject.activeSelf){
			second.gameObject.SetActive(true);
			sprite.gameObject.SetActive (true);
		}else if(!third.gameObject.activeSelf){
			third.gameObject.SetActive(true);
		}else{
			// All three labels shown: the fourth click leaves this screen for nextScreen.
			transform.parent.gameObject.SetActive (false);
			nextScreen.gameObject.SetActive(true);
			if(root != null){
				root.SetActive(false);
			}
		}
	}
}
