/*
 * Shows a shop panel for one bomb type, ROW_BOMB or TWO_BOMB, and pauses the game while it is
 * open. ShowShopPanel records the type, sets the bomb images and hands the type to the reward
 * button. Purchase and Reward then route to the matching purchase or rewarded video. The panel is
 * shown and hidden by scaling it between one and zero, and CloseShopPanel resumes the fall.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopPanelScript : MonoBehaviour {

    public static string ROW_BOMB = "row", TWO_BOMB = "two";

	//Instance variables
	[SerializeField] private Image[] bombImages;
	[SerializeField] private Sprite[] bombSprites;

	private Rewarder rewarder;
	private RewardButtonScript rewardButton;
    private Purchaser purchaser;
    /// <summary>
    /// Set only by ShowShopPanel, which must run before Purchase or Reward.
    /// </summary>
    private string bombType;

	void Start () {
		rewarder = GetComponent<Rewarder>();
		rewardButton = GetComponentInChildren<RewardButtonScript>();
        purchaser = GetComponent<Purchaser>();
    }

	/**
	 * Either rowbomb or two-bomb
	 */
	public void ShowShopPanel (string bombType) {
		GameManager.Instance.blockHolder.PauseFall();
		GameManager.IsPaused = true;
		rewardButton.BombType = bombType;
        this.bombType = bombType;
		transform.localScale = new Vector3(1f, 1f);
		foreach (Image image in bombImages) { 
			// Any type other than ROW_BOMB shows the second sprite.
			image.sprite = bombType.Equals(ROW_BOMB)? bombSprites[0] : bombSprites[1];
		}
	}
	
	public void CloseShopPanel () {
		GameManager.Instance.blockHolder.ResumeFall();
		GameManager.IsPaused = false;
		transform.localScale = default(Vector3);
	}
	
	public void Purchase () {
        if (bombType.Equals(ROW_BOMB)) {
            purchaser.Buy10RowBomb();
        } else {
            purchaser.Buy10TwoBomb();
        }
    }

	public void Reward () {
		if (bombType.Equals(ROW_BOMB)) {
			rewarder.WatchRowBombVideo();
		} else {
			rewarder.WatchTwoBombVideo();
		}
	}
}
