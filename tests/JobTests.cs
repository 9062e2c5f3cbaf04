/*
 * Exercises the game end to end: each fact starts from scene 0, where the base class leaves it,
 * and drives the game with the same text commands the host takes (scene loads, waits, swipes,
 * taps, button clicks, app pause, resume and quit). It places blocks straight onto the board with
 * Settle and Drop, then checks board cells, on-screen texts, files under DataPath and lines in the
 * captured log. Cells hold block values, and the assertions bear out that a block of type n shows
 * as 2 to the power n + 1, so types 0 to 3 give 2, 4, 8 and 16. Board column x is centred at (x -
 * 4) / 2 - 0.25 and row y at (y - 6) / 2 - 0.25, so column 5 sits at x 0.25 and row 0 at y -3.25.
 * Persistence is checked by calling Restart, which starts the app again on the same data folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One short test a job of shared/JOBS.md, started as the player starts it.</summary>
public class JobTests : GameTest
{
    /// <summary>
    /// World y of the piece's centre block; tests read it before and after a wait to tell a falling
    /// piece from a held one.
    /// </summary>
    static float PieceY { get { return Holder.centerBox.transform.position.y; } }

    /// <summary>Column 0 stacked to row 13 with 4s and 8s, then a 2 dropped on it: game over.</summary>
    static void GameOver(int score)
    {
        // Rows 0 to 13 of column 0 get types 1 and 2 in turn, values 4 and 8, so no two neighbours
        // match, and the 2 dropped at x -2.25, column 0's centre, has nowhere to merge. The score
        // is set before the drop so the game-over screen shows it.
        for (int y = 0; y < 14; y++)
            Settle(0, y, 1 + y % 2);
        ScoreManager.SetScore(score);
        Drop(-2.25f, 4.5f, 0);
        Until(() => GameManager.IsGameOver, 3);
    }

    /// <summary>
    /// The piece appears with its centre in column 5 (x 0.25) and has fallen below y 3 after two
    /// seconds; once the next piece comes, the first sits in cell (5, 0) at (0.25, -3.25).
    /// </summary>
    [Fact]
    public void PiecesSpawnFallLandAndTheNextComes()
    {
        Do("scene 1", "wait 0.1");
        var first = Holder.centerBox;
        Assert.Equal(0.25f, first.transform.position.x);
        Do("wait 2");
        Assert.True(PieceY < 3f);
        Until(() => Holder.centerBox != null && Holder.centerBox != first, 15);
        Assert.Equal(first, Board.GetBlock(5, 0));
        Assert.Equal(new Vector2(0.25f, -3.25f), (Vector2)first.transform.position);
    }

    [Fact]
    public void SwipeMovesThePieceAndItsIndicator()
    {
        // Two swipes left and one right leave the piece one column left of where it spawned, 0.25
        // - 0.5 = -0.25, and the falling indicator shares that x.
        Do("scene 1", "wait 0.1", "swipe left", "swipe left", "swipe right");
        Assert.Equal(-0.25f, Holder.centerBox.transform.position.x, 3);
        Assert.Equal(-0.25f, GameObject.Find("FallingIndicator(Clone)").transform.position.x, 3);
    }

    [Fact]
    public void RotationTurnsThePieceAboutItsCentre()
    {
        // Seed 3 fixes which piece spawns, so the offsets of its three blocks from the centre
        // after one left turn are known in advance.
        UnityEngine.Random.InitState(3);
        Do("scene 1", "wait 0.1", "click InputManager.RotateLeft");
        var centre = Holder.centerBox.transform.position;
        var offsets = Holder.fallingBlocks.Select(b => (Vector2)(b.transform.position - centre)).OrderBy(v => v.x).ThenBy(v => v.y);
        Assert.Equal(new[] { new Vector2(-0.5f, 0), new Vector2(0, -0.5f), Vector2.zero }, offsets);
    }

    [Fact]
    public void SwipeDownDropsThePieceFast()
    {
        // Swiping down brings the piece to the floor within 1.5 s, where cell (5, 0) then holds a
        // 2.
        Do("scene 1", "wait 0.1", "swipe down", "wait 1.5");
        Assert.Equal(2, Cell(5, 0));
    }

    [Fact]
    public void EqualBlocksMergeAndChain()
    {
        // A 4 in row 0 and a 2 in row 1 of column 1, with a 2 dropped at x -1.75: the two 2s make
        // a 4 (popup +4), that 4 meets the 4 below to make an 8, and the score reaches 4 + 8 = 12.
        // The popup is gone 1.1 s later.
        Do("scene 1", "wait 0.1");
        Settle(1, 0, 1);
        Settle(1, 1, 0);
        Drop(-1.75f, 0f, 0);
        Until(() => ScoreManager.Score > 0, 5);
        var popup = GameObject.Find("PopUpTextParent(Clone)");
        Assert.Equal("+4", popup.GetComponentInChildren<Text>().text);
        Until(() => ScoreManager.Score == 12, 3);
        Assert.Equal(new[] { 8, 0 }, new[] { Cell(1, 0), Cell(1, 1) });
        Do("wait 1.1");
        Assert.False(popup);
    }

    [Fact]
    public void ScoreShowsAndABeatenBestIsKept()
    {
        // Pausing shows the score text; the best is not yet stored under high_score, but after 30
        // s more and a restart it reads 8.
        Do("scene 1", "wait 0.1");
        ScoreManager.AddToScore(8, Holder.transform);
        Do("click InputManager.PauseGame", "wait 0.1");
        Assert.Equal("Score: 8", Text("Score"));
        Assert.False(PlayerPrefs.HasKey("high_score"));
        Do("wait 30");
        Restart();
        Assert.Equal(8, PlayerPrefs.GetInt("high_score"));
    }

    [Fact]
    public void GameOverShowsTheBestSavesTheScreenshotAndPlaysParticles()
    {
        // A pause writes SavedGame.dat; the game over shows the best, writes GameResult.png and
        // deletes the save, and the particle effect plays at 1.1 s and again 0.75 s after.
        Do("scene 1", "wait 0.1", "app pause", "app resume");
        Assert.True(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));
        GameOver(20);
        Assert.Equal("Best Score: 20", Text("HighScoreText"));
        Assert.Equal("GameOver", GameManager.Instance.UIAnimator.lastTrigger);
        Assert.True(File.Exists(Path.Combine(DataPath, "GameResult.png")));
        Assert.False(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));
        Do("wait 1.1");
        Assert.Equal(1, Find<UIParticleSystem>().Plays);
        Do("wait 0.75");
        Assert.Equal(2, Find<UIParticleSystem>().Plays);
    }

    [Fact]
    public void UndoClearsTheTopRowsOnceAGame()
    {
        // After the first game over the undo panel opens at scale 1; retrying clears rows 12 to 14
        // of column 0 but keeps the 4 in row 10, restarts the piece at y 4.25 over column 5 and
        // lets it fall. The second game over leaves the panel at scale 0, so undo is offered once.
        Do("scene 1", "wait 0.1", "swipe left");
        GameOver(0);
        Do("click RetryGameScript.CheckRetry");
        var panel = GameObject.Find("UndoPanel").transform;
        Assert.Equal(Vector3.one.x, panel.localScale.x);
        Do("click RetryGameScript.AttemptRetry");
        Assert.False(GameManager.IsGameOver);
        Assert.Equal("RemoveGameOver", Find<RetryGameScript>().GetComponent<Animator>().state);
        Assert.Equal(0, panel.localScale.x);
        Assert.Equal(new[] { 4, 0, 0, 0 }, new[] { Cell(0, 10), Cell(0, 12), Cell(0, 13), Cell(0, 14) });
        Assert.Equal(4.25f, PieceY);
        Assert.Equal(0.25f, GameObject.Find("FallingIndicator(Clone)").transform.position.x, 3);
        Do("wait 1");
        Assert.True(PieceY < 4f);
        GameOver(0);
        Do("click RetryGameScript.CheckRetry");
        Assert.Equal(0, panel.localScale.x);
    }

    [Fact]
    public void PauseStopsTheFallUntilASecondAfterResume()
    {
        // While paused the piece keeps its height for 3 s; after resume it still holds for 0.9 s
        // and has moved down by 1.1 s.
        Do("scene 1", "wait 0.1", "click InputManager.PauseGame");
        float y = PieceY;
        Do("wait 3");
        Assert.Equal("Pause", GameManager.Instance.UIAnimator.lastTrigger);
        Assert.Equal(y, PieceY);
        Assert.Single(Board.FallingBlocks);
        Do("click InputManager.ResumeGame", "wait 0.9");
        Assert.Equal(y, PieceY);
        Do("wait 0.2");
        Assert.True(PieceY < y);
    }

    [Fact]
    public void SaveAndRestore()
    {
        // The short wait before scene 1 lets scene 0 start first. Cells (2, 0) and (2, 1) get a 16
        // and a 2; going to the main menu writes the save, and after a restart scene 1 brings back
        // those cells, the score of 40 and the piece's block types and heights.
        Do("wait 0.1", "scene 1", "wait 1");
        Settle(2, 0, 3);
        Settle(2, 1, 0);
        ScoreManager.SetScore(40);
        var piece = Holder.fallingBlocks.Select(b => (b.BlockType, b.transform.position.y)).ToList();
        Do("click InputManager.MainMenu");
        Assert.True(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));

        Restart();
        Do("scene 1", "wait 0.02");
        Assert.Equal(new[] { 16, 2 }, new[] { Cell(2, 0), Cell(2, 1) });
        Assert.Equal(40, ScoreManager.Score);
        Assert.Equal(piece, Holder.fallingBlocks.Select(b => (b.BlockType, b.transform.position.y)).ToList());
    }

    [Fact]
    public void PlayAgainMainMenuAndPowerUpScreenLoadTheirScenes()
    {
        // Play again after a pause and resume keeps the save and reloads scene 1, while play again
        // after PauseGame removes it. The main menu is scene 0 and the power-up screen scene 2.
        Do("scene 1", "wait 0.1", "app pause", "app resume", "click InputManager.PlayAgain");
        Assert.Equal(1, Engine.CurrentScene);
        Assert.True(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));
        Do("wait 0.1", "click InputManager.PauseGame", "click InputManager.PlayAgain");
        Assert.False(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));
        Do("wait 0.1", "click InputManager.MainMenu");
        Assert.Equal(0, Engine.CurrentScene);
        Do("scene 1", "wait 0.1", "click InputManager.PowerUpScreen");
        Assert.Equal(2, Engine.CurrentScene);
    }

    [Fact]
    public void ShareSendsTheScoreAndScreenshot()
    {
        // The share text must carry the score of 36 and the path of GameResult.png under DataPath,
        // as the NativeShare stub logs them.
        Do("scene 1", "wait 0.1");
        GameOver(36);
        Do("click InputManager.ShareGameResults");
        Assert.Contains("Share sheet: \"Just scored 36 points", Log.ToString());
        Assert.Contains("\" with " + Path.Combine(DataPath, "GameResult.png"), Log.ToString());
    }

    [Fact]
    public void RowBombClearsTheTappedRow()
    {
        // Column 3 holds a 4 under an 8, and (6, 0) an 8. The tap at y -3.3 falls in row 0 (centre
        // -3.25): row 0 empties, the 8 above drops into it, the count goes from 3 to 2, and the
        // piece holds still until the row is chosen.
        Do("scene 1", "wait 0.1");
        Settle(3, 0, 1);
        Settle(3, 1, 2);
        Settle(6, 0, 2);
        float y = PieceY;
        Do("click RowBombScript.ClickPowerUp", "wait 1");
        Assert.Equal(2, PowerUpManager.instance.RowBombs);
        Assert.True(GameObject.Find("CancelButton").activeSelf);
        Assert.Equal(y, PieceY);
        Do("tap 0.5 -3.3", "wait 1");
        Assert.Equal(new[] { 8, 0, 0 }, new[] { Cell(3, 0), Cell(3, 1), Cell(6, 0) });
        Assert.True(PieceY < y);
    }

    [Fact]
    public void TwoBombExplodesEveryTwoButThePlayersPiece()
    {
        // The 2s in cells (2, 0) and (8, 0) and the loose 2 go, while the 4 at (7, 0) and the
        // player's piece stay; the count drops from 3 to 2.
        Do("scene 1", "wait 0.1");
        Settle(2, 0, 0);
        Settle(7, 0, 1);
        Settle(8, 0, 0);
        Settle(8, 1, 2);
        var loose = Drop(-0.75f, 2f, 0);
        Do("click TwoBombScript.ClickPowerUp");
        Assert.Equal(0, Cell(8, 1));
        Do("wait 0.6");
        Assert.Equal(new[] { 0, 4 }, new[] { Cell(2, 0), Cell(7, 0) });
        Assert.False(loose);
        Assert.True(Holder.centerBox);
        Assert.Equal(2, PowerUpManager.instance.TwoBombs);
    }

    [Fact]
    public void PowerUpCountsShowAndLastBetweenRuns()
    {
        // Each bomb starts at 3; after three uses the count shows +, which lasts across a restart,
        // and a use with none left opens the shop panel.
        Do("scene 1", "wait 0.1");
        Assert.Equal("3", Text("TwoBombAmount"));
        Do("click TwoBombScript.ClickPowerUp", "click TwoBombScript.ClickPowerUp", "click TwoBombScript.ClickPowerUp", "wait 0.1");
        Assert.Equal("+", Text("TwoBombAmount"));
        Restart();
        Do("scene 1", "wait 0.1");
        Assert.Equal(new[] { "3", "+" }, new[] { Text("RowBombAmount"), Text("TwoBombAmount") });
        Do("click TwoBombScript.ClickPowerUp");
        Assert.Equal(1f, GameObject.Find("ShopPanel").transform.localScale.x);
    }

    [Fact]
    public void ShopShowsTheBombAndOnlyTheVideoGivesOne()
    {
        // With no row bombs the click opens the shop showing the row bomb and pauses the game;
        // Purchase adds nothing because the AppStore stub answers unpaid, as the base class sets
        // it, while the reward video adds one.
        Do("scene 1", "wait 0.1");
        PowerUpManager.instance.RowBombs = 0;
        Do("wait 0.1", "click RowBombScript.ClickPowerUp");
        Assert.Equal(1f, GameObject.Find("ShopPanel").transform.localScale.x);
        Assert.Equal("row bomb", GameObject.Find("ShopBombImage").GetComponent<Image>().sprite.name);
        Assert.True(GameManager.IsPaused);
        Do("click ShopPanelScript.Purchase");
        Assert.Equal(0, PowerUpManager.instance.RowBombs);
        Do("click ShopPanelScript.Reward");
        Assert.Equal(1, PowerUpManager.instance.RowBombs);
        float y = PieceY;
        Do("click ShopPanelScript.CloseShopPanel", "wait 0.5");
        Assert.False(GameManager.IsPaused);
        Assert.True(PieceY < y);
    }

    [Fact]
    public void DarkModeSwitchesColoursAndSpritesAndLasts()
    {
        // Dark mode gives the camera and board frame the colour #1F1F26 and swaps logo and block
        // sprites; after app quit and a restart, scene 0's Background keeps that colour.
        Do("scene 1", "wait 0.1", "click DarkModeController.ToggleDarkMode", "wait 1.1");
        Assert.Equal("#1F1F26", Camera.main.backgroundColor.ToString());
        Assert.Equal("#1F1F26", GameObject.Find("BoardFrame").GetComponent<SpriteRenderer>().color.ToString());
        Assert.Equal("dark logo", GameObject.Find("Logo").GetComponent<Image>().sprite.name);
        Assert.Equal("dark block 2", Holder.centerBox.GetComponent<SpriteRenderer>().sprite.name);
        Do("app quit");
        Restart();
        Do("wait 0.1");
        Assert.Equal("#1F1F26", GameObject.Find("Background").GetComponent<Image>().color.ToString());
    }

    [Fact]
    public void MusicToggleMutesAndLasts()
    {
        // Restart sets the music flag off, so the source starts muted; toggling unmutes it and the
        // choice survives quit and restart.
        Do("wait 0.1");
        Assert.True(Find<AudioSource>().mute);
        Do("click AudioManager.ToggleMusic", "wait 0.1");
        Assert.False(Find<AudioSource>().mute);
        Do("app quit");
        Restart();
        Do("wait 0.1");
        Assert.False(Find<AudioSource>().mute);
    }

    [Fact]
    public void AdNetworksStartAndAnInterstitialShows()
    {
        // The log must show both ad networks initialised, then an interstitial loaded and shown,
        // in that order.
        Do("wait 0.1");
        Assert.NotNull(PowerUpManager.instance);
        Do("scene 1", "wait 0.1", "click InterstitialAdScript.ShowInterstitial");
        Assert.Matches("Video ads initialised(.|\n)*Mobile ads initialised(.|\n)*Interstitial loaded(.|\n)*Interstitial shown", Log.ToString());
    }

    [Fact]
    public void AppActivationIsReportedOnStartAndResume()
    {
        // The app starts, pauses, resumes and loads scene 1, and exactly two activation lines must
        // be logged; the FBManager object must exist.
        Do("wait 0.1", "app pause", "app resume", "scene 1");
        Assert.Equal(2, Log.ToString().Split('\n').Count(l => l == "App activation reported"));
        Assert.NotNull(GameObject.Find("FBManager"));
    }

    [Fact]
    public void LeaderboardGetsTheWholeGame()
    {
        // A merged pair of 2s scores 4, one two bomb is used and the game ends at score 4, so the
        // leaderboard entry carries score, points and highest block 4 and one power-up.
        Do("scene 1", "wait 0.1");
        Settle(1, 0, 0);
        Drop(-1.75f, -2f, 0);
        Until(() => ScoreManager.Score == 4, 3);
        Do("click TwoBombScript.ClickPowerUp");
        GameOver(4);
        Assert.Contains("Leaderboard entry: score 4, points 4, highest block 4, power-ups used 1", Log.ToString());
    }

    [Fact]
    public void RestoreButtonIsDisabledOffApplePlatforms()
    {
        // In scene 2 the first active Button found is the one checked, and it must be disabled.
        Do("scene 2", "wait 0.1");
        Assert.False(Find<Button>().enabled);
    }
}
