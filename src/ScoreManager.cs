/*
 * Keeps the session score in a static field, shows floating "+points" popups, and maintains the
 * stored best score under the PlayerPrefs key "high_score". Initialize must run in each scene
 * before AddToScore, because it finds the popup canvas and loads the popup prefab. The component
 * resets the score in Awake and redraws its label every frame. Every 30 seconds it stores the
 * score as the high score if it beats the best score read at Awake.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour {

    private static PopUpTextScript popupText;
    private static GameObject canvas;

    private static int _Score;
	public static int Score { get { return _Score; } }

	//Instance variables
	private Text text;
	private float timer;
    private int prevHighScore;

    public static void Initialize()
    {
        canvas = GameObject.Find("ScoreIndicatorCanvas");
        // The prefab is cached in a static field, so it is loaded only once across scene loads.
        if (!popupText) {
            popupText = Resources.Load<PopUpTextScript>("Prefabs/PopUpTextParent");
        }
    }

	public static void AddToScore(int score, Transform position) {
		if (!GameManager.IsGameOver) {
			_Score += score;
			if (LeaderboardScript.Instance != null) {
				LeaderboardScript.Instance.ScoreUpdate(score);
			}
			PopUpTextScript instance = Instantiate(popupText);
			// The popup is shifted at random by up to 0.2 world units on each axis, then converted
			// to screen space for the canvas.
			Vector2 screenPos = Camera.main.WorldToScreenPoint(new Vector2(position.position.x + UnityEngine.Random.Range(-0.2f, 0.2f), position.position.y + UnityEngine.Random.Range(-0.2f, 0.2f)));
			instance.transform.SetParent(canvas.transform, false);
			instance.transform.position = screenPos;
			instance.SetText("+" + score);
		}
	}
    
    public static void SetScore(int score)
    {
        _Score = score;
    }

    public static int UpdateHighScore()
    {
		// Writes only when no high score exists or the current score is higher, then returns the
		// stored best. For example, a stored 400 and a score of 512 save and return 512.
		if (!PlayerPrefs.HasKey("high_score") || PlayerPrefs.GetInt("high_score") < Score) { 
			PlayerPrefs.SetInt("high_score", Score);
			PlayerPrefs.Save();
		}
        return PlayerPrefs.GetInt("high_score");
    }

    private void Awake ()
    {
		text = GetComponent<Text>();
		_Score = 0;
		if (PlayerPrefs.HasKey("high_score")) { 
            prevHighScore = PlayerPrefs.GetInt("high_score");
        }
    }

    private void Update() {
		text.text = "Score: " + (Score);
		timer += Time.deltaTime;
        // The 30-second save stops once the game is over, because GameOver handles the final
        // update itself.
        if (timer > 30.0f && !GameManager.IsGameOver) {
            if (prevHighScore < Score)
            {
                PlayerPrefs.SetInt("high_score", Score);
                PlayerPrefs.Save();
                if (LeaderboardScript.Instance != null) {
                    LeaderboardScript.Instance.ReportScore(Score);
                }
            }
            timer = 0;
        }
	}
}
