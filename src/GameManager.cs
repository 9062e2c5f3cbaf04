/*
 * Runs one game session: Start restores a saved board through GameDataManager or builds an empty
 * GameBoard, and each Update spawns a new piece in blockHolder once the previous drop has been
 * signalled as finished and more than MinDropDelay seconds have passed. Placed blocks arrive
 * through InsertSolidBlock, which records them on the board, checks for combinations and ends the
 * game when a block rests at game row 8 or higher without combining. RemoveRow, RemoveBlocksOfType
 * and Undo clear cells and then make the blocks above them fall. The static flags IsPaused,
 * IsLearning, IsGameOver and ShouldDrop are shared with the input and power-up scripts, which use
 * them to control spawning and input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{

	/// <summary>
	/// Set to the most recently started GameManager in Start. Other scripts reach the board and the
	/// undo state through it.
	/// </summary>
	public static GameManager Instance;

	public Animator UIAnimator;

	public Text HighScoreText;

	/// <summary>
	/// True while a piece is in flight. Update spawns no new piece until SignalNextDrop clears it.
	/// </summary>
	[HideInInspector]
	public bool dropping;

	/// <summary>
	/// Power-ups clear this while they are being aimed, so Update stops spawning pieces.
	/// </summary>
	public static bool ShouldDrop = true;

	public static bool IsGameOver;

	public static bool IsPaused;

	public static bool IsLearning;

	public BoxHolderScript blockHolder;

	private GameBoard gameBoard;

	private float dropTimer;

	private bool isNewGame;

	/// <summary>
	/// Makes the leaderboard's NewGame call happen only once, on the first Update of a fresh game.
	/// </summary>
	private bool hasNotified;

	/// <summary>
	/// Allows one undo per game. CanUndo returns true until Undo, or SetCanUndo(false), sets this.
	/// </summary>
	private bool hasUndone;

	public float LeftBoardX = -5f;

	public float RightBoardX = 5f;

	public float CombinationCheckDelay = 0.05f;

	public float MinDropDelay = 2f;

	public GameBoard Board
	{
		get { return gameBoard; }
	}

	private void Start()
	{
		Instance = this;
		// Statics outlive scene reloads, so they are reset here or a paused, game-over or armed
		// power-up state would carry into the next game.
		IsPaused = IsLearning = IsGameOver = PowerUp.PowerUpActive = false;
		ShouldDrop = true;
		// Starting at MinDropDelay means the first piece spawns within a frame or two, not after a
		// full delay.
		dropTimer = MinDropDelay;
		try
		{
            GameDataManager.SavedGame savedGame = GameDataManager.Load();
            if (savedGame != null)
			{
				gameBoard = GameDataManager.CreateBoardFromSavedGame(savedGame);
				// A restored falling piece means a drop is already in flight, so Update must not
				// spawn another.
				if (blockHolder.fallingBlocks.Count > 0)
				{
					dropping = true;
				}
                // Combinations among the restored blocks are checked only now, once the board
                // exists. The x bound is inclusive of BoardWidth and the y bound is inclusive of
                // BoardHeight.
                for (int i = 0; i <= gameBoard.BoardWidth; i++)
                {
                    for (int j = 1; j <= gameBoard.BoardHeight; j++)
                    {
                        BlockScript blockScript = gameBoard.GetBlock(i, j);
                        if (blockScript == null)
                        {
                            continue;
                        }
                        blockScript.CheckCombination();
                    }
                }

            }
			else
			{
				Debug.Log("Setting empty gameboard");
				gameBoard = new GameBoard();
				isNewGame = true;
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Setting empty gameboard");
			Debug.Log(ex.StackTrace);
            GameDataManager.IsLoading = false;
			gameBoard = new GameBoard();
			isNewGame = true;
		}
		// Runs after either branch, so the score popup prefab and canvas are found for this scene.
		ScoreManager.Initialize();
    }

	private void Update()
	{
		if (isNewGame && !hasNotified)
		{
			if (LeaderboardScript.Instance != null)
			{
				LeaderboardScript.Instance.NewGame();
			}
			hasNotified = true;
		}
		// Spawning and the drop timer both freeze while paused, while IsLearning is set, or during
		// a save or load.
		if (!IsPaused && !IsLearning && !GameDataManager.IsSaving && !GameDataManager.IsLoading)
		{
			if (!dropping && !IsGameOver && ShouldDrop && dropTimer > MinDropDelay)
			{
				dropping = true;
				// Range(0, 4) excludes its upper bound, so each of the four shapes is equally
				// likely. The offsets are cells relative to the piece origin; for example, case 1
				// places cells at (0,0), (-1,0) and (0,1).
				switch (UnityEngine.Random.Range(0, 4))
				{
					case 0:
						blockHolder.BoxesLength = 1;
						blockHolder.AddBox(0, 0);
						blockHolder.SetIndicators();
						break;
					case 1:
						blockHolder.BoxesLength = 3;
						blockHolder.AddBox(0, 0);
						blockHolder.AddBox(-1, 0);
						blockHolder.AddBox(0, 1);
						blockHolder.SetIndicators();
						break;
					case 2:
						blockHolder.BoxesLength = 5;
						blockHolder.AddBox(0, 0);
						blockHolder.AddBox(-1, 0);
						blockHolder.AddBox(0, 1);
						blockHolder.AddBox(-2, 0);
						blockHolder.SetIndicators();
						break;
					default:
						blockHolder.BoxesLength = 3;
						blockHolder.AddBox(0, 0);
						blockHolder.AddBox(-1, 0);
						blockHolder.AddBox(1, 0);
						blockHolder.SetIndicators();
						break;
				}
				// The timer restarts at each spawn, so spawns are at least MinDropDelay apart and
				// also wait for SignalNextDrop.
				dropTimer = 0f;
			}
			dropTimer += Time.deltaTime;
		}
	}

    private void OnApplicationPause(bool pauseState)
    {
        // When the app goes to the background the game is saved. The fall is paused or resumed
        // only if the player has not paused it, so a pause the player chose survives a return to
        // the app.
        if (pauseState)
        {
            GameDataManager.Save();
            if (!IsPaused)
            {
				blockHolder.PauseFall();
            }
        }
		else if (!IsPaused)
		{
			blockHolder.ResumeFall();
        }
    }

    private void OnApplicationQuit()
    {
		// A game quit while IsPaused is set is not saved here.
		if (!IsPaused)
		{
			GameDataManager.Save();
		}
    }

	/// <summary>
	/// Filled by ShowHighScoreParticles and replayed by RepeatParticles.
	/// </summary>
	private UIParticleSystem[] particles;

	private void OnDestroy()
	{
		// Cancels the high-score particle invokes that GameOver may have scheduled.
		CancelParticleInvoke();
	}

	public bool CanUndo()
	{
		return !hasUndone;
	}

	public void SetCanUndo(bool canUndo)
	{
		hasUndone = !canUndo;
	}

	/// <summary>
	/// Reverses a game over. It clears the flags, stops the high-score effects, restarts the fall,
	/// then explodes rows 13, 12 and 11 so that anything above them drops.
	/// </summary>
	public void Undo()
	{
		hasUndone = true;
		IsGameOver = false;
		IsPaused = false;
		CancelParticleInvoke();
        blockHolder.RestartFall();
        blockHolder.SetIndicators();
        RemoveRow(13);
        RemoveRow(12);
        RemoveRow(11);
	}

	/**
	 * Insert an immobile block at the given game coordinates
	 **/
	public void InsertSolidBlock(BlockScript block, int x, int y)
	{
		// Game coordinates become board indices through x + 4 and y + 6, each clamped at 0. For
		// example, x = -4 and y = 2 give board cell (0, 8) and world position (-2.25, 0.75).
		int boardX = Mathf.Max(0, x + 4);
		int boardY = Mathf.Max(0, y + 6);
		block.transform.position = new Vector3(x / 2f - 0.25f, y / 2f - 0.25f);
		Debug.Log("inserting at x: " + boardX + " y: " + boardY);
		if (gameBoard != null)
		{
            gameBoard.SetBlock(block, boardX, boardY);
		}
		// While a saved game is restored there is no board yet; Start checks the restored blocks
		// once it is set.
		bool combo = gameBoard != null && block.CheckCombination();
		// A block resting at game row 8 or higher ends the game unless it just formed a
		// combination. The IsGameOver check makes GameOver run only once.
		if (y >= 8 && !IsGameOver && !combo)
		{
			GameOver();
		}
	}

	/// <summary>
	/// Explodes each occupied cell of board row rowY, empties it, and makes that column's blocks
	/// above it fall at normal speed.
	/// </summary>
	public void RemoveRow(int rowY)
	{
		for (int x = 0; x <= gameBoard.BoardWidth; x++)
		{
			BlockScript block = gameBoard.GetBlock(x, rowY);
			if (block != null)
			{
				block.ExplodeBlock();
				gameBoard.SetBlock(null, x, rowY);
				ReleaseBlocksAbovePosition(x, rowY, false);
			}
		}
	}

	/// <summary>
	/// Clears every placed block of the given type, then destroys loose falling blocks of that
	/// type.
	/// </summary>
	public void RemoveBlocksOfType(int blockType)
	{
		//Remove placed blocks
		for (int y = 0; y <= gameBoard.BoardHeight; y++)
		{
			for (int x = 0; x <= gameBoard.BoardWidth; x++)
			{
				BlockScript block = gameBoard.GetBlock(x, y);
				if (block != null && block.BlockType == blockType)
				{
					block.ExplodeBlock();
					gameBoard.SetBlock(null, x, y);
					ReleaseBlocksAbovePosition(x, y, false);
				}
			}
		}
		//Destroy blocks that are currently falling and did not get added to the board yet
		List<BlockScript> Blocks = gameBoard.FallingBlocks.FindAll(s => s.BlockType == blockType);
		foreach (BlockScript block in Blocks)
		{
			if (!blockHolder.fallingBlocks.Contains(block))
			{
				gameBoard.DestroyFallingBlock(block);
			}
		}
	}

	public void ReleaseBlocksAbovePosition(int boardX, int boardY, bool fallFast)
	{
		// Walks upward from the row just above boardY, so lower blocks are released first.
		for (int y = boardY + 1; y <= gameBoard.BoardHeight; y++)
		{
			gameBoard.MakeBlockFall(boardX, y, fallFast);
		}
	}

	/**
	 * GameOver display
	 */
	private void GameOver()
	{
		IsGameOver = true;
        // The high score is saved before the text shows it and before the comparison below.
        int highScore = ScoreManager.UpdateHighScore();
        HighScoreText.text = "Best Score: " + highScore;
		// This is the image that InputManager.ShareGameResults attaches from persistentDataPath.
		ScreenCapture.CaptureScreenshot("GameResult.png");
		UIAnimator.SetTrigger("GameOver");
        // The saved game is deleted, so the next launch does not restore a finished game.
        GameDataManager.DeleteGameData();
        if (LeaderboardScript.Instance != null)
		{
			LeaderboardScript.Instance.ReportScore(ScoreManager.Score);
		}
		// Equality means this game set or tied the best score, so the particles start one second
		// later.
		if (highScore == ScoreManager.Score)
		{
			Invoke("ShowHighScoreParticles", 1f);
		}
	}

    private void ShowHighScoreParticles()
    {
        particles = HighScoreText.GetComponentsInChildren<UIParticleSystem>();
        int highScore = PlayerPrefs.GetInt("high_score");
        // Shifts particles outward by about 8 units per digit: 512 gives floor(2.71)+1 = 3 digits,
        // offset 24.
        int digits = (int)Math.Floor(Math.Log10(highScore)) + 1;
        int offset = digits * 8;
        foreach (UIParticleSystem particle in particles)
        {
            RectTransform rectTransform = particle.GetComponent<RectTransform>();
            // Particles to the left of the text's centre move further left and the rest move
            // further right, widening the spread for longer numbers.
            if (rectTransform.localPosition.x < 0f)
            {
                rectTransform.anchoredPosition += new Vector2(-offset, 0f);
            }
            else
            {
                rectTransform.anchoredPosition += new Vector2(offset, 0f);
            }
            particle.Play();
        }
        // Replays all particles every 0.75 s until CancelParticleInvoke stops them.
        InvokeRepeating("RepeatParticles", 0.75f, 0.75f);
    }

    private void RepeatParticles() {
        foreach (UIParticleSystem particle in particles) {
            particle.Play();
        }
    }

    private void CancelParticleInvoke() {
        CancelInvoke("ShowHighScoreParticles");
        if (IsInvoking("RepeatParticles")) {
            CancelInvoke("RepeatParticles");
        }
    }

    /// <summary>
    /// Called when the current piece has finished, so that Update may spawn the next one after the
    /// delay.
    /// </summary>
    public void SignalNextDrop()
	{
		dropping = false;
    }
}
