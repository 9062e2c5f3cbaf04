using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Offers one rewarded-video undo after game over.
/// </summary>
public class RetryGameScript : MonoBehaviour
{

    public Rewarder Rewarder;
	public GameObject UndoPanel;
	public GameObject GameOverText;

	private bool completed;

	/**
	 * Shows the popup to watch a video to retry
	 */
    public void CheckRetry()
    {
		completed = false;
        // The panel appears only if no undo was used this game and a video is ready.
        if (GameManager.Instance.CanUndo() && Advertisement.IsReady("rewardedVideo")) {
			UndoPanel.transform.localScale = new Vector3(1f, 1f);
		}
	}

	/**
	 * When the user clicks yes, watch the video
	 */
    public void AttemptRetry()
    {
        // Scaling to zero hides the panel while keeping it active.
        UndoPanel.transform.localScale = default(Vector3);
        ShowRewardBasedVideo();
	}

	/**
	 * Shows rewarded video
	 */
    private void ShowRewardBasedVideo()
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowResult;
        Advertisement.Show("rewardedVideo", options);
	}

	/**
	 * Delegate method that handles what happens when the ad is finished/fails
	 */
    private void HandleShowResult(ShowResult result)
    {
        // Skipped or failed videos grant nothing.
        if (result == ShowResult.Finished)
        {
			Retry();
		}
	}

	/**
	 * Undoes the game over
	 */
	public void Retry()
    {
		GameManager.Instance.Undo();
		GetComponent<Animator>().Play("RemoveGameOver");
    }

}
