// Stand-in for the banner and interstitial ad network's SDK (GoogleMobileAds.Api): no network here;
// a loaded ad is logged when shown.
namespace GoogleMobileAds.Api
{
    using UnityEngine;

    public static class MobileAds
    {
        public static void Initialize(string appId) { Debug.Log("Mobile ads initialised for app " + appId); }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            // Here the ad loads at once, while the real SDK loads over the network and reports
            // later.
            loaded = true;
            Debug.Log("Interstitial loaded: " + adUnitId);
        }

        public bool IsLoaded() { return loaded; }
        public void Show() { Debug.Log("Interstitial shown: " + adUnitId); }
        public void Destroy() { loaded = false; }
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public void LoadAd(AdRequest request, string adUnitId) { Debug.Log("Rewarded video loaded: " + adUnitId); }
    }
}
