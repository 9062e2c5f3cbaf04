/*
 * Mutes the attached AudioSource each frame unless a static music flag is on; toggling saves the
 * flag to PlayerPrefs, and Start restores it only while it is still off.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
	private AudioSource source;

	static bool MusicEnabled = false;

	public static void ToggleMusic() {
		MusicEnabled = !MusicEnabled;
		PlayerPrefs.SetInt ("music.enabled", MusicEnabled ? 1 : 0);
	}

	void Start() {
		source = GetComponent<AudioSource> ();
		if (PlayerPrefs.HasKey ("music.enabled")) {
			if (!MusicEnabled) {
				MusicEnabled = PlayerPrefs.GetInt ("music.enabled") == 1;
			}
		}
	}

	void Update() {
		source.mute = !MusicEnabled;
	}
}
