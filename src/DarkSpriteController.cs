/*
 * Tints the attached SpriteRenderer LightColor or DarkColor to match the static dark mode flag, at
 * Start and whenever Update sees the flag change.
 */
using UnityEngine;

public class DarkSpriteController : MonoBehaviour {
	public Color LightColor, DarkColor;
	SpriteRenderer image;
	bool prevMode;

	void Start() {
		image = GetComponent<SpriteRenderer> ();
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
