using UnityEngine;

/// <summary>
/// Holds the row bomb and two bomb counts; each count is kept in PlayerPrefs when it is set.
/// </summary>
public class PowerUpManager {

	public static PowerUpManager instance;

	private int rowBombs, twoBombs;

	public static void Load() {
		instance = new PowerUpManager();
		// Three of each when none are kept yet, as PowerUp.amount starts.
		instance.rowBombs = PlayerPrefs.HasKey("powerups.rowbombs") ? PlayerPrefs.GetInt("powerups.rowbombs") : 3;
		instance.twoBombs = PlayerPrefs.HasKey("powerups.twobombs") ? PlayerPrefs.GetInt("powerups.twobombs") : 3;
	}

	public int RowBombs {
		get { return rowBombs; }
		set {
			rowBombs = value;
			PlayerPrefs.SetInt("powerups.rowbombs", value);
			PlayerPrefs.Save();
		}
	}

	public int TwoBombs {
		get { return twoBombs; }
		set {
			twoBombs = value;
			PlayerPrefs.SetInt("powerups.twobombs", value);
			PlayerPrefs.Save();
		}
	}
}
