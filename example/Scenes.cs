/*
 * Builds in code the prefabs and scenes the game loads. Register makes the block, pop-up text and
 * falling-indicator prefabs. It registers the first two under resource paths and stores Build as
 * the engine's scene builder. Build gives every scene a camera and a background, each with light
 * and dark colours, then adds the objects that scene needs. For scene 1 it calls BuildGame, which
 * links the game manager, input manager, block holder, shop, power-ups and retry screen by
 * assigning their fields. Fields that are not public are filled by reflection through Set.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the scene files and prefabs would hold in Unity: the prefabs registered under their paths,
/// and scenes 0 (main menu), 1 (the game) and 2 (power-up screen) built in code, joined as a
/// scene file joins them. Sprites are blank placeholders with names.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Every dark-mode controller gets these two colours as its LightColor and DarkColor.
    /// </summary>
    static readonly Color Light = new Color(0.95f, 0.95f, 0.9f), Dark = new Color(0.12f, 0.12f, 0.15f);
    /// <summary>
    /// The indicator prefab is not registered under a path, so it is kept here between Register and
    /// BuildGame.
    /// </summary>
    static GameObject indicatorPrefab;

    public static void Register()
    {
        var block = Engine.Prefab("Block", typeof(SpriteRenderer), typeof(Explodable), typeof(BlockScript));
        // The block's collider is half a world unit square.
        block.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        var blockScript = block.GetComponent<BlockScript>();
        // Each set has eleven sprites for 2 to 2048: n runs from 1 to 11, so index i names value 1
        // << (i + 1), and index 0 is "block 2".
        blockScript.Blocks = Enumerable.Range(1, 11).Select(n => new Sprite { name = "block " + (1 << n) }).ToArray();
        blockScript.DarkBlocks = Enumerable.Range(1, 11).Select(n => new Sprite { name = "dark block " + (1 << n) }).ToArray();
        var boxCheck = Engine.Prefab("BoxCheck", typeof(Transform));
        boxCheck.transform.SetParent(block.transform);
        // The box check sits 0.3 units below the block's centre in the block's local space;
        // BlockScript reaches it through its BoxCheck field.
        boxCheck.transform.localPosition = new Vector3(0, -0.3f);
        blockScript.BoxCheck = boxCheck.transform;
        Engine.Register("Prefabs/Block", block);

        var popup = Engine.Prefab("PopUpTextParent", typeof(RectTransform), typeof(PopUpTextScript));
        var damage = Engine.Prefab("DamageText", typeof(RectTransform), typeof(Text), typeof(Animator));
        damage.transform.SetParent(popup.transform);
        // The stub Animator hands this one-second clip back from GetCurrentAnimatorClipInfo.
        damage.GetComponent<Animator>().clip = new AnimationClip { name = "PopUp", length = 1f };
        popup.GetComponent<PopUpTextScript>().damageText = damage.GetComponent<Text>();
        Engine.Register("Prefabs/PopUpTextParent", popup);

        indicatorPrefab = Engine.Prefab("FallingIndicator", typeof(SpriteRenderer));
        Engine.SceneBuilder = Build;
    }

    static void Build(int scene)
    {
        // With the stub camera's size of 6 and 160 pixels per unit, this view spans world y from
        // -4.5 to 7.5 and x from -3.375 to 3.375.
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(DarkCameraController));
        camera.transform.position = new Vector3(0, 1.5f, -10);
        Colours(camera.GetComponent<DarkCameraController>(), Light, Dark);
        Colours(new GameObject("Background", typeof(RectTransform), typeof(Image), typeof(DarkBackgroundController)).GetComponent<DarkBackgroundController>(), Light, Dark);
        // Only the main menu has the initializer and the app-events manager.
        if (scene == 0)
        {
            new GameObject("Initializer", typeof(InitializerScript));
            new GameObject("FBManager", typeof(FBManager));
        }
        // Scenes 0 and 1 get dark mode and music; scene 2 does not.
        if (scene != 2)
        {
            new GameObject("DarkMode", typeof(DarkModeController));
            new GameObject("Music", typeof(AudioSource), typeof(AudioManager));
        }
        if (scene == 1)
            BuildGame();
        if (scene == 2)
            new GameObject("RestoreButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(RestoreScript));
    }

    static void BuildGame()
    {
        // The floor spans x from -3 to 3 and y from -4.5 to -3.5. Each wall is one unit wide and
        // runs y from -8.5 to 11.5. All three are on layer 8, the "Solid" layer in the stub
        // LayerMask.
        Solid("Floor", 0, -4, 6, 1);
        Solid("LeftWall", -3, 1.5f, 1, 20);
        Solid("RightWall", 3, 1.5f, 1, 20);

        var game = new GameObject("GameManager", typeof(GameManager)).GetComponent<GameManager>();
        game.UIAnimator = new GameObject("UI", typeof(RectTransform), typeof(Animator)).GetComponent<Animator>();
        game.HighScoreText = UI<Text>("HighScoreText", null);
        foreach (var side in new[] { -1, 1 })
            UI<UIParticleSystem>(side < 0 ? "ParticlesLeft" : "ParticlesRight", game.HighScoreText.transform).transform.localPosition = new Vector3(side * 100, 0);

        var input = new GameObject("InputManager", typeof(InputManager)).GetComponent<InputManager>();
        var holder = new GameObject("BoxHolder", typeof(BoxHolderScript)).GetComponent<BoxHolderScript>();
        holder.Indicator = new GameObject("Indicator", typeof(FallingBlockIndicator)).GetComponent<FallingBlockIndicator>();
        holder.Indicator.FallingIndicator = indicatorPrefab;
        // A single block holder is shared by the game manager and the input manager.
        game.blockHolder = input.BoxHolder = holder;
        input.GameManager = game;

        new GameObject("Score", typeof(RectTransform), typeof(Text), typeof(ScoreManager));
        new GameObject("ScoreIndicatorCanvas", typeof(RectTransform));

        var shop = UI<ShopPanelScript>("ShopPanel", null);
        // The shop starts at zero scale, so Program.Show reports it and its children as hidden.
        shop.transform.localScale = Vector3.zero;
        shop.gameObject.AddComponent<Rewarder>();
        shop.gameObject.AddComponent<Purchaser>();
        UI<RewardButtonScript>("RewardButton", shop.transform);
        var rowSprite = new Sprite { name = "row bomb" };
        Set(shop, "bombImages", new[] { UI<Image>("ShopBombImage", shop.transform) });
        // The row bomb sprite comes first, then the two bomb.
        Set(shop, "bombSprites", new[] { rowSprite, new Sprite { name = "two bomb" } });

        var rowBomb = PowerUp<RowBombScript>("RowBomb", game, input, shop);
        rowBomb.CancelButton = UI<Image>("CancelButton", null).GetComponent<RectTransform>();
        // This relies on the camera made in Build. World (2, 6) maps to screen (860, 1680): 2 ×
        // 160 + 540 = 860 and 4.5 × 160 + 960 = 1680.
        rowBomb.CancelButton.position = Camera.main.WorldToScreenPoint(new Vector3(2f, 6f));
        rowBomb.CancelButton.sizeDelta = new Vector2(160, 160);
        PowerUp<TwoBombScript>("TwoBomb", game, input, shop);

        var retry = new GameObject("RetryGame", typeof(Animator), typeof(RetryGameScript)).GetComponent<RetryGameScript>();
        retry.Rewarder = shop.GetComponent<Rewarder>();
        retry.UndoPanel = UI<Image>("UndoPanel", null).gameObject;
        retry.UndoPanel.transform.localScale = Vector3.zero;
        retry.GameOverText = UI<Text>("GameOverText", null).gameObject;

        new GameObject("InterstitialAd", typeof(InterstitialAdScript));
        new GameObject("Leaderboard", typeof(LeaderboardScript));
        var logo = new GameObject("Logo", typeof(RectTransform), typeof(Image), typeof(DarkImageController)).GetComponent<DarkImageController>();
        logo.Light = new Sprite { name = "logo" };
        logo.Dark = new Sprite { name = "dark logo" };
        var frame = new GameObject("BoardFrame", typeof(SpriteRenderer), typeof(DarkSpriteController)).GetComponent<DarkSpriteController>();
        Colours(frame, Light, Dark);
    }

    /// <summary>
    /// Each power-up is a button with an amount-text child, a red OutColor and links to the
    /// manager, input and shop.
    /// </summary>
    static T PowerUp<T>(string name, GameManager game, InputManager input, ShopPanelScript shop) where T : PowerUp
    {
        var powerUp = new GameObject(name, typeof(RectTransform), typeof(Button), typeof(T)).GetComponent<T>();
        powerUp.AmountText = UI<Text>(name + "Amount", powerUp.transform);
        powerUp.OutColor = new Color(0.8f, 0.2f, 0.2f);
        powerUp.manager = game;
        powerUp.input = input;
        powerUp.ShopPanel = shop;
        return powerUp;
    }

    static T UI<T>(string name, Transform parent) where T : Component
    {
        var ui = new GameObject(name, typeof(RectTransform), typeof(T));
        // Passing false keeps the local values, and a null parent leaves the object at the root.
        ui.transform.SetParent(parent, false);
        return ui.GetComponent<T>();
    }

    static void Solid(string name, float x, float y, float width, float height)
    {
        var solid = new GameObject(name, typeof(BoxCollider2D)) { layer = 8 };
        solid.transform.position = new Vector3(x, y);
        solid.GetComponent<BoxCollider2D>().size = new Vector2(width, height);
    }

    static void Colours(MonoBehaviour controller, Color light, Color dark)
    {
        Set(controller, "LightColor", light);
        Set(controller, "DarkColor", dark);
    }

    /// <summary>Sets a serialized field, private ones too, as the scene file would.</summary>
    static void Set(object target, string field, object value)
    {
        // A field name that is missing on the target's type makes GetField return null, so
        // SetValue throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
