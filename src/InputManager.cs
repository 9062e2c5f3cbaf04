/*
 * Turns touch swipes and UI button calls into game actions. Buttons pause, resume, rotate, share
 * and switch scenes, and several of them refuse to act while IsLearning is set. Update follows the
 * first touch from the moment it begins and classifies a drag longer than 80 pixels into a
 * direction. It forwards left, right and down swipes to BoxHolder while a piece is falling. The
 * tap and swipe flags are reset every frame and exposed as read-only properties, which power-ups
 * such as RowBombScript read.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputManager : MonoBehaviour {

	//Instance variables
	public GameManager GameManager;
	public BoxHolderScript BoxHolder;
	private bool tap, swipeLeft, swipeRight, swipeUp, swipeDown;
	private bool isDragging = false;
	private Vector2 startTouch, swipeDelta;

	public void PauseGame() {
		if (GameManager.IsLearning) {
			return;
		}
		GameManager.UIAnimator.SetTrigger("Pause");
		GameManager.IsPaused = true;
		BoxHolder.PauseFall();
	}

	public void ResumeGame() {
		GameManager.UIAnimator.SetTrigger("Resume");
		// IsPaused stays true for this second, so spawning and rotation remain blocked until
		// ResumeFall runs.
		Invoke("ResumeFall", 1f);
	}

	private void ResumeFall () {
		GameManager.IsPaused = false;
		BoxHolder.ResumeFall();
	}

	public void ShareGameResults() { 
		if (GameManager.IsLearning) {
			return;
		}
		string link = "https://play.google.com/store/apps/details?id=com.garverel.tetris";
        NativeShare.Share("Just scored "+ScoreManager.Score+" points at Falling 512! See if you can beat me! " + link, Application.persistentDataPath + "/GameResult.png");
	}

	/**
	 * Rotates the boxes in the BoxHolder
	 */
	public void RotateLeft() {
		// Rotation is refused while the fall is paused, while the game is paused, or while
		// IsLearning is set.
		if (BoxHolder.IsFallPaused || GameManager.IsPaused || GameManager.IsLearning) {
			return;
		}
		BoxHolder.HandleRotation(true);
	}

	public void RotateRight() {
		if (BoxHolder.IsFallPaused || GameManager.IsPaused || GameManager.IsLearning) {
			return;
		}
		BoxHolder.HandleRotation(false);
	}

	public void PlayAgain () { 
		// Restarting from a pause discards the saved game, so the reloaded scene starts empty
		// instead of restoring it.
		if (GameManager.IsPaused) {
			GameDataManager.DeleteGameData();
		}
		SceneManager.LoadScene(1);
	}

	public void MainMenu () { 
		// An unfinished game is saved before leaving. After a game over, GameOver has already
		// deleted the save.
		if (!GameManager.IsGameOver) {
			GameDataManager.Save();
		}
		SceneManager.LoadScene(0);
	}

	public void PowerUpScreen () { 
		if (!GameManager.IsGameOver) {
			GameDataManager.Save();
		}
		SceneManager.LoadScene(2);
	}

	private void Update () {
		if (GameManager.IsLearning) {
			return;
		}
		// Each flag is cleared at the start of every frame, so it stays true for one frame only.
		tap = swipeLeft = swipeRight = swipeUp = swipeDown = false;

		if (Input.touches.Length > 0)
		{
			if (Input.touches[0].phase == TouchPhase.Began)
			{
				tap = true;
				isDragging = true;
				startTouch = Input.touches[0].position;
			}
			else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
			{
				Reset();
			}
		}

		swipeDelta = Vector2.zero;
		if (isDragging)
		{
			if (Input.touches.Length > 0)
			{
				swipeDelta = Input.touches[0].position - startTouch;
			}
			else if (Input.GetMouseButton(0))
			{
				swipeDelta = (Vector2)Input.mousePosition - startTouch;
			}
		}

		// The delta is in screen pixels and the larger axis decides the direction. For example,
		// (-90, 40) is a left swipe and (30, -100) is a down swipe. Reset then ends the drag, so
		// one gesture fires once.
		if (swipeDelta.magnitude > 80)
		{
			float x = swipeDelta.x;
			float y = swipeDelta.y;
			if (Mathf.Abs(x) > Mathf.Abs(y))
			{
				if (x < 0)
				{
					swipeLeft = true;
				}
				else
				{
					swipeRight = true;
				}
			}
			else
			{
				if (y < 0)
				{
					swipeDown = true;
				}
				else
				{
					swipeUp = true;
				}
			}
			Reset();
		}

		// Up swipes and taps are not acted on here.
		if (BoxHolder.IsFalling)
		{
			if (swipeLeft)
			{
				BoxHolder.HandleSwipe(-1);
			}
			else if (swipeRight)
			{
				BoxHolder.HandleSwipe(1);
			}
			else if (swipeDown)
			{
				BoxHolder.DropBlocks();
			}
		}
	}

	private void Reset()
	{
		startTouch = swipeDelta = Vector2.zero;
		isDragging = false;
	}

	public Vector2 SwipeDelta{ get { return swipeDelta; } }
	public bool SwipeLeft{ get { return swipeLeft; } }
	public bool SwipeRight{ get { return swipeRight; } }
	public bool SwipeUp{ get { return swipeUp; } }
	public bool SwipeDown{ get { return swipeDown; } }
	public bool Tap{ get { return tap; } }
	public Vector2 TapPosition{ get { return startTouch; } }
}
