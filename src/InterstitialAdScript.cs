/*
 * Keeps one interstitial ad loaded and shows it on request, doing both only while
 * BannerAdScript.AdsEnabled is true. After an ad is shown, a new one is loaded only when
 * LoadNextInterstitial runs again.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class InterstitialAdScript : MonoBehaviour {

    //----------------
    // Instance variables
    //----------------
    private InterstitialAd interstitial;

    //----------------
    // Mobile methods
    //----------------
    private void Start()
    {
        LoadNextInterstitial();
    }

    private void RequestInterstitial()
    {
        string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        // The previous ad object is destroyed before it is replaced.
        if (interstitial != null)
        {
            interstitial.Destroy();
        }
        // Initialize an InterstitialAd.
        interstitial = new InterstitialAd(adUnitId);

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        interstitial.LoadAd(request);
    }

    public void ShowInterstitial()
    {
        if (BannerAdScript.AdsEnabled && interstitial.IsLoaded())
        {
            interstitial.Show();
        }

    }
    public void LoadNextInterstitial()
    {
        Debug.Log("Loading interstitial");
        if (BannerAdScript.AdsEnabled)
        {
            RequestInterstitial();
        }
    }
}
