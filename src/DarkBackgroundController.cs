/*
 * Tints the attached UI Image LightColor or DarkColor to match the static dark mode flag, at Start
 * and whenever Update sees the flag change.
 */
using UnityEngine;
using UnityEngine.UI;

public class DarkBackgroundController : MonoBehaviour {
	public Color LightColor, DarkColor;
	Image image;
	bool prevMode;

	void Start() {
		image = GetComponent<Image> ();
		SetDarkMode (DarkModeController.DarkMode);
	}

	void Update () {
		if (DarkModeController.DarkMode != prevMode)
			SetDarkMode (DarkModeController.DarkMode);
	}

	void SetDarkMode(bool dark) {
		image.color = dark ? DarkColor : LightColor;
		prevMode = dark;
	}
}
