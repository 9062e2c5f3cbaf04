using UnityEngine;

/// <summary>
/// Holds whether ads are shown; nothing in the game turns them off.
/// </summary>
public class BannerAdScript : MonoBehaviour {

	public static bool AdsEnabled = true;
}
