/*
 * Lets the player spend a row bomb. Clicking it takes one bomb from the stock, pauses any falling
 * piece, stops spawning and shows a cancel button. While the bomb is armed, Update waits for a tap
 * inside the game screen that misses the cancel button, maps it to a board row and removes that
 * row through GameManager. It then restores the fall and spawning. Cancel restores the same state
 * and gives the bomb back.
 */
using UnityEngine;
using UnityEngine.UI;

public class RowBombScript : PowerUp {

	public RectTransform CancelButton;

	private bool isClicked;

	void Start () {
		PowerUpText = ShopPanelScript.ROW_BOMB;
		CancelButton.gameObject.SetActive(false);
	}

	void Update () {
		base.Update();
		// The displayed count follows PowerUpManager every frame.
		amount = PowerUpManager.instance.RowBombs;

		if (isClicked) {
			int row = -1;
			if (input.Tap) { 
				// The screen tap is converted to world space, so the cancel-button test and the
				// board mapping share one position.
				Vector2 pos = Camera.main.ScreenToWorldPoint(input.TapPosition);
				if (!ClickedCancelButton(pos) && IsInGameScreen(pos)) { 
					row = (int)(GetBoardPosition(pos).y);
				}
			}
			// row stays -1 when there was no tap or the tap missed the board, which keeps the bomb
			// armed.
			if (row >= 0) {
                manager.blockHolder.ResumeFall();
				GameManager.ShouldDrop = true;
				PowerUpActive = false;
				isClicked = false;
				manager.RemoveRow(row);
				CancelButton.gameObject.SetActive(false);
				CancelButton.transform.localScale = default(Vector2);
                manager.blockHolder.ResumeFall();
                GameManager.ShouldDrop = true;
                PowerUpActive = false;
                isClicked = false;
            }
		}
	}

	private bool ClickedCancelButton(Vector2 worldPos) { 
		return RectTransformUtility.RectangleContainsScreenPoint(CancelButton, Camera.main.WorldToScreenPoint(worldPos));
	}

	public void Cancel() { 
        manager.blockHolder.ResumeFall();
        GameManager.ShouldDrop = true;
        PowerUp.PowerUpActive = false;
        isClicked = false;
        // Gives back the bomb that OnClickPowerUp took.
        PowerUpManager.instance.RowBombs++;
        CancelButton.gameObject.SetActive(false);
        CancelButton.transform.localScale = default(Vector2);
    }

    protected override void OnClickPowerUp() {
		PowerUpManager.instance.RowBombs--;
		isClicked = true;
		PowerUpActive = true;
		// Only a piece in flight is paused. Clearing ShouldDrop keeps a new piece from spawning
		// while the player aims.
		if (manager.dropping) {
			manager.blockHolder.PauseFall();
		}
		GameManager.ShouldDrop = false;
		CancelButton.gameObject.SetActive(true);
		CancelButton.transform.localScale = new Vector2(1f, 1f);
    }
}
