/*
 * Each time this component is enabled, the main camera's audio source switches to mainSound and
 * plays it.
 */
using UnityEngine;

public class MusicCue : MonoBehaviour {
    public AudioClip mainSound;
    
    void OnEnable() {
        Camera.main.GetComponent<AudioSource>().clip = mainSound;
        Camera.main.GetComponent<AudioSource>().Play();
    }
}
