/*
 * Keeps an object that survives scene loads and starts the Facebook SDK in Awake. It logs an app
 * activation right away if the SDK is ready, or else after a successful init.
 */
using UnityEngine;

using Facebook.Unity;

public class FBManager : MonoBehaviour {

    void Start() {
        DontDestroyOnLoad(gameObject);
    }

    void Awake () {
        if (!FB.IsInitialized) {
            FB.Init(InitCallback);
        } else {
            FB.ActivateApp();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // When the app resumes from pause, activation is logged again, and the SDK is initialized
        // first if needed.
        if (!pauseStatus)
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(() => {
                    FB.ActivateApp();
                });
            }
        }
    }

    private void InitCallback ()
    {
        if (FB.IsInitialized) {
            FB.ActivateApp();
        } else {
            Debug.Log("Failed to initialize the facebook SDK");
        }
    }
}
