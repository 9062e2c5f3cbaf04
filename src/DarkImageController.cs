/*
 * Swaps the attached Image's sprite between Light and Dark to match the static dark mode flag.
 * After each swap, further changes wait at least one second, tracked by cooldown.
 */
using UnityEngine;
using UnityEngine.UI;

public class DarkImageController : MonoBehaviour {
	public Sprite Light, Dark;
	Image image;
	bool prevMode;
	float cooldown;

	void Start() {
		image = GetComponent<Image> ();
		cooldown = Time.time;
		SetDarkMode (DarkModeController.DarkMode);
	}

	void Update () {
		if (DarkModeController.DarkMode != prevMode && cooldown < Time.time)
			SetDarkMode (DarkModeController.DarkMode);
	}

	void SetDarkMode(bool dark) {
		Debug.Log ("Setting dark mode: " + dark);
		image.sprite = dark ? Dark : Light;
		prevMode = dark;
		cooldown = Time.time + 1f;
	}
}
