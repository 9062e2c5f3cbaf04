/*
 * Disables this object's button on every platform except the iOS and macOS players.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestoreScript : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXPlayer)
        {
            GetComponent<Button>().enabled = false;
        }
    }
}
