/*
 * Maps year onto the slider range: 1900 gives 0, 1950 gives 0.5.
 */
using UnityEngine;

public class SetSlider : MonoBehaviour {
	public UISlider slider;
	public int year;
	
	public void OnClick(){
		slider.value = (year - 1900f) / 100f;
	}
}
