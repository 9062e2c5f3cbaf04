/*
 * Builds one game's leaderboard entry from its points, highest combined block and power-up uses,
 * then submits it with the final score; NewGame zeroes the entry, or totals carry over between
 * games.
 */
using UnityEngine;

/// <summary>
/// Collects the current game's entry and reports it to the leaderboard service.
/// </summary>
public class LeaderboardScript : MonoBehaviour {

	public static LeaderboardScript Instance;

	private LeaderboardService.Entry entry;

	void Awake() {
		Instance = this;
	}

	void OnDestroy() {
		// A newer component may already hold Instance, so clear it only when it still refers to
		// this one.
		if (Instance == this) {
			Instance = null;
		}
	}

	public void NewGame() {
		entry = new LeaderboardService.Entry();
	}

	public void ScoreUpdate(int points) {
		entry.Points += points;
	}

	public void CombineBlock(int value) {
		if (value > entry.HighestBlock) {
			entry.HighestBlock = value;
		}
	}

	public void UsePowerUp() {
		entry.PowerUpsUsed++;
	}

	public void ReportScore(int score) {
		entry.Score = score;
		LeaderboardService.Submit(entry);
	}
}
