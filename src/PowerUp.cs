/*
 * Base behaviour for power-up buttons: each frame shows the remaining count (or "+" when empty),
 * and a click either runs the subclass's OnClickPowerUp or opens the shop panel when none remain.
 * The static flag blocks clicks on every power-up while set, and subclasses map world positions to
 * board cells with the helpers.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class PowerUp : MonoBehaviour {
    public static bool PowerUpActive = false;
    public Text AmountText;
    public Color OutColor;
    public GameManager manager;
    public InputManager input;
    public ShopPanelScript ShopPanel;
    protected string PowerUpText;

    protected int amount = 3;

    private void Awake()
    {
        if (PowerUpManager.instance == null)
        {
            PowerUpManager.Load();
        }
    }

    public void Update () {
        // At zero the label reads "+", while a negative amount still shows its number but gets the
        // out-of-stock colour and size.
        AmountText.text = amount == 0 ? "+" : amount.ToString();
        if (amount <= 0)
        {
            AmountText.color = OutColor;
            AmountText.fontSize = 45;
        }
        else
        {
            AmountText.color = Color.white;
            AmountText.fontSize = 40;
        }
    }

    public void ClickPowerUp()
    {
        //The powerup has been clicked and it is already in progress
        if (PowerUpActive)
            return;
        if (amount > 0)
        {
            if(LeaderboardScript.Instance != null)
            {
                LeaderboardScript.Instance.UsePowerUp();
            }
            OnClickPowerUp();
        }
        else if(!GameManager.IsGameOver && !GameManager.IsPaused)
        {
            ShopPanel.ShowShopPanel(PowerUpText);
        }
    }

    protected abstract void OnClickPowerUp();

    protected bool IsInGameScreen(Vector2 worldPos)
    {
        // These bounds match GetBoardPosition's offsets, so accepted x values map to cells 0 to 9
        // and y cells are never negative.
        return worldPos.y > -3.5f && worldPos.x > -2.5f && worldPos.x < 2.5f;
    }

    protected Vector2 GetBoardPosition(Vector2 worldPos)
    {
        // Cells are half a unit wide, e.g. world (0, 0) becomes ((0+2.5)*2, (0+3.5)*2) = cell (5,
        // 7).
        return new Vector2(Mathf.FloorToInt((worldPos.x + 2.5f) * 2), Mathf.FloorToInt((worldPos.y + 3.5f) * 2)); //because the board is shifted
    }
}
