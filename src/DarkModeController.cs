/*
 * Holds the static dark mode flag. Setting it, as ToggleDarkMode does, saves it to PlayerPrefs,
 * and Start turns it on when the saved value is 1.
 */
using UnityEngine;

public class DarkModeController : MonoBehaviour {
	static bool _DarkMode = false;
	public static bool DarkMode { 
		get {
			return _DarkMode;
		} 
		set {
			_DarkMode = value;
			PlayerPrefs.SetInt ("darkmode.enabled", value ? 1 : 0);
		}
	}

	void Start() {
		if (PlayerPrefs.HasKey ("darkmode.enabled")) {
			int darkmode = PlayerPrefs.GetInt ("darkmode.enabled");
			if (darkmode == 1)
				_DarkMode = true;
		}
	}

	public void ToggleDarkMode() {
		DarkMode = !DarkMode;
	}
}
