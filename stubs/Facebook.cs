// Stand-in for the social network's app-events SDK (Facebook.Unity.FB): no network here; Init
// succeeds at once and activations are logged.
using System;

namespace Facebook.Unity
{
    using UnityEngine;

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            Debug.Log("App events SDK initialised");
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { Debug.Log("App activation reported"); }
    }
}
