/*
 * Plays one clip from an indexed array on a single source, stopping the current clip first so only
 * one plays at a time.
 */
using UnityEngine;

public class Soundplay : MonoBehaviour {

    public AudioSource audio;
    public AudioClip[] sound;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void play(int id)
    {
        audio.Stop();
        audio.clip = sound[id];
        audio.Play();
    }
}
