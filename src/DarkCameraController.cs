/*
 * Sets the camera background to LightColor or DarkColor to match the static dark mode flag, at
 * Start and whenever Update sees it change.
 */
using UnityEngine;

public class DarkCameraController : MonoBehaviour {
	public Color LightColor, DarkColor;
	Camera mainCam;
	bool prevMode;

	void Start() {
		mainCam = GetComponent<Camera> ();
		SetDarkMode (DarkModeController.DarkMode);
	}

	void Update () {
		if (DarkModeController.DarkMode != prevMode)
			SetDarkMode (DarkModeController.DarkMode);
	}

	void SetDarkMode(bool dark) {
		mainCam.backgroundColor = dark ? DarkColor : LightColor;
		prevMode = dark;
	}
}
