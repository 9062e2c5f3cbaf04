/*
 * At startup, loads power-up data if PowerUpManager has no instance yet, then initializes Unity
 * Ads and Google Mobile Ads.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using GoogleMobileAds.Api;

public class InitializerScript : MonoBehaviour {


	// Use this for initialization
	void Start () {
        // The null check keeps an existing PowerUpManager instance from being loaded again when
        // this scene restarts.
        if (PowerUpManager.instance == null)
        {
            PowerUpManager.Load();
        }
        
        string appId = "YOUR_ADMOB_APP_ID";

		Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");

        MobileAds.Initialize(appId);
    }

    private void RequestRewardBasedVideo()
    {
        string adUnitId = "YOUR_REWARDED_AD_UNIT_ID";

        AdRequest request = new AdRequest.Builder().Build();
        RewardBasedVideoAd.Instance.LoadAd(request, adUnitId);
    }

}
