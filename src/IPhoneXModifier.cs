/*
 * Holds layout offset flags and values; its Start method does nothing.
 */
using UnityEngine;

public class IPhoneXModifier : MonoBehaviour {

    public bool Top, ShouldScale;
	private static float TopDiff = 100f, BottomDiff = 25f;
	private static bool Testing = false;
    
    void Start () {
    }
}
