using UnityEngine;

/// <summary>
/// The shop's reward button; ShopPanelScript tells it which bomb the panel shows.
/// </summary>
public class RewardButtonScript : MonoBehaviour {

	public string BombType;
}
