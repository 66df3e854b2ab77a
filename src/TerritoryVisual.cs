/*
 * Pairs a Territory with a sprite, replaced at Start by this object's UI2DSprite.
 */
using UnityEngine;

public class TerritoryVisual : MonoBehaviour {
	public Territory territory;
	public UI2DSprite sprite;

	public void Start(){
		sprite = GetComponent<UI2DSprite> ();
	}
}
