/*
 * Each public method shows the "rewardedVideo" placement with a callback that adds one bomb of its
 * kind only when the result is Finished. PowerUpManager.instance must already be loaded.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Gives one bomb for a rewarded video watched to its end.
/// </summary>
public class Rewarder : MonoBehaviour {

	public void WatchRowBombVideo() {
		ShowRewardedVideo(result => {
			if (result == ShowResult.Finished) {
				PowerUpManager.instance.RowBombs++;
			}
		});
	}

	public void WatchTwoBombVideo() {
		ShowRewardedVideo(result => {
			if (result == ShowResult.Finished) {
				PowerUpManager.instance.TwoBombs++;
			}
		});
	}

	private void ShowRewardedVideo(Action<ShowResult> handleShowResult) {
		ShowOptions options = new ShowOptions();
		options.resultCallback = handleShowResult;
		Advertisement.Show("rewardedVideo", options);
	}
}
