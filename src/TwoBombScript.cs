using UnityEngine;

/// <summary>
/// Power-up that clears every block of type 0 at once.
/// </summary>
public class TwoBombScript : PowerUp {

	// Use this for initialization
	void Start () {
		PowerUpText = ShopPanelScript.TWO_BOMB;
	}
	
	// Update is called once per frame
	void Update () {
		base.Update();
		amount = PowerUpManager.instance.TwoBombs;
	}

	protected override void OnClickPowerUp() {
		PowerUpManager.instance.TwoBombs--;
		// Type 0 is the block type removed; held group blocks survive.
		manager.RemoveBlocksOfType(0);
	}
}
