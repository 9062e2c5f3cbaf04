using UnityEngine;

/// <summary>
/// Buys packs of ten bombs from the app store; only a paid purchase adds them.
/// </summary>
public class Purchaser : MonoBehaviour {

	public static string ROW_BOMB_10 = "rowbomb10", TWO_BOMB_10 = "twobomb10";

	public void Buy10RowBomb() {
		if (AppStore.Buy(ROW_BOMB_10)) {
			PowerUpManager.instance.RowBombs += 10;
		}
	}

	public void Buy10TwoBomb() {
		if (AppStore.Buy(TWO_BOMB_10)) {
			PowerUpManager.instance.TwoBombs += 10;
		}
	}
}
