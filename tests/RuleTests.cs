/*
 * Drives the game through scripted scenarios that check movement limits, rotation refusal, cell
 * snapping, saving and restoring, merging, power-ups, scoring and game over. Each test first runs
 * "scene 1" with a short wait so that Holder and the board exist, arranges blocks with Settle or
 * Drop, and then issues commands or frames before asserting on positions, cell values, counters or
 * the save file in DataPath. Cell positions follow x = -2.25 + 0.5 × column and y = -3.25 + 0.5 ×
 * row. Restore tests save with "app quit", call Restart and then load "scene 1" again.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// The x of the piece's centre block. The piece spawns at 0.25, which is column 5.
    /// </summary>
    static float PieceX { get { return Holder.centerBox.transform.position.x; } }

    /// <summary>
    /// Each block's offset from the centre, sorted by x and then y so that list order does not
    /// matter. Equal arrays before and after a click mean the rotation was refused.
    /// </summary>
    static Vector2[] Offsets()
    {
        var centre = Holder.centerBox.transform.position;
        return Holder.fallingBlocks.Select(b => (Vector2)(b.transform.position - centre)).OrderBy(v => v.x).ThenBy(v => v.y).ToArray();
    }

    [Fact]
    public void SwipeStopsAtSettledBlocksAndWalls()
    {
        Do("scene 1", "wait 0.1");
        // Types 1 and 2 alternate, so neighbours never match and column 7 stays a solid wall up to
        // row 13.
        for (int y = 0; y < 14; y++)
            Settle(7, y, 1 + y % 2);
        // The first swipe moves the piece from 0.25 to 0.75. The second is blocked because 1.25 is
        // column 7.
        Do("wait 1.4", "swipe right", "swipe right");
        Assert.Equal(0.75f, PieceX);
        // Seven swipes, one more than the six steps from 0.75 to -2.25, so the last one runs into
        // the wall.
        for (int i = 0; i < 7; i++)
            Do("swipe left");
        Assert.Equal(-2.25f, PieceX);
        Assert.Equal(-2.25f, GameObject.Find("FallingIndicator(Clone)").transform.position.x);
    }

    [Fact]
    public void RotationIsRefusedBesideAWallAndOnceABlockHasLanded()
    {
        // A fixed seed makes the spawned piece shape repeatable, so the rotation outcomes below
        // are the same on every run.
        UnityEngine.Random.InitState(3);
        Do("scene 1", "wait 0.1");
        Settle(8, 0, 2);
        // Five swipes push the piece as far right as it can go, next to the block settled in
        // column 8.
        for (int i = 0; i < 5; i++)
            Do("swipe right");
        var before = Offsets();
        Do("click InputManager.RotateRight");
        Assert.Equal(before, Offsets());
        Do("click InputManager.RotateLeft");
        Assert.NotEqual(before, Offsets());
        Do("click InputManager.RotateRight");
        // Waits until part of the piece has landed while another part is still falling. From that
        // point rotation must be refused.
        Until(() => Holder.fallingBlocks.Any(b => !b.IsFalling) && Holder.fallingBlocks.Any(b => b.IsFalling));
        before = Offsets();
        Do("click InputManager.RotateLeft");
        Assert.Equal(before, Offsets());
    }

    [Fact]
    public void ALandingBlockIsRoundedToItsCell()
    {
        Do("scene 1", "wait 0.1");
        // (1.3, -3.1) lies off the grid. Landing rounds it to column 7 (1.25) and row 0 (-3.25).
        var block = Drop(1.3f, -3.1f, 0);
        block.StopFalling();
        Assert.Equal(block, Board.GetBlock(7, 0));
        Assert.Equal(new Vector2(1.25f, -3.25f), (Vector2)block.transform.position);
    }

    [Fact]
    public void ABlockSetOnATakenCellGoesUpARowOrIsDestroyed()
    {
        Do("scene 1", "wait 0.1");
        Settle(4, 0, 1);
        // (4, 0) is taken, so the block goes one row up to (-0.25, -2.75).
        var raised = Drop(0f, 0f, 0);
        Board.SetBlock(raised, 4, 0);
        Assert.Equal(raised, Board.GetBlock(4, 1));
        Assert.Equal(new Vector2(-0.25f, -2.75f), (Vector2)raised.transform.position);
        // Rows 0 and 1 of column 5 are both taken, so the block is destroyed instead. Unity's bool
        // conversion on a destroyed object makes Assert.False pass. The cells below keep their
        // values.
        Settle(5, 0, 1);
        Settle(5, 1, 2);
        var lost = Drop(0f, 0f, 0);
        Board.SetBlock(lost, 5, 0);
        Do("wait 0.02");
        Assert.False(lost);
        Assert.Equal(new[] { 4, 8 }, new[] { Cell(5, 0), Cell(5, 1) });
    }

    [Fact]
    public void ADamagedSaveStartsANewGame()
    {
        // Writes a short, damaged save. Load returns null, and the scene starts a fresh game with
        // score 0, one falling block and loading switched off.
        File.WriteAllBytes(Path.Combine(DataPath, "SavedGame.dat"), new byte[] { 7, 0, 0, 0, 1, 0, 255, 255 });
        Assert.Null(GameDataManager.Load());
        Do("scene 1", "wait 0.1");
        Assert.Equal(0, ScoreManager.Score);
        Assert.Single(Holder.fallingBlocks);
        Assert.False(GameDataManager.IsLoading);
    }

    [Fact]
    public void ARestoredPieceKeepsItsColumnAndIndicator()
    {
        // One right swipe puts the piece at 0.75. After the restore, both the piece and its
        // indicator come back in that column.
        Do("scene 1", "wait 0.1", "swipe right", "app quit");
        Restart();
        Do("scene 1", "wait 0.02");
        Assert.Equal(0.75f, PieceX);
        Assert.Equal(0.75f, GameObject.Find("FallingIndicator(Clone)").transform.position.x);
    }

    [Fact]
    public void ARestoredLooseBlockIsListedOnceSoAPauseDuringItsMergeSaves()
    {
        Do("scene 1", "wait 0.1");
        Settle(0, 0, 1);
        // A loose type 1 block above an equal block. After the restore it lands and merges, and a
        // pause during that merge must still finish saving.
        Drop(-2.25f, -2f, 1);
        Do("app quit");
        Restart();
        Do("scene 1", "wait 1");
        var piece = Holder.centerBox;
        Do("app pause", "app resume", "wait 3");
        Assert.False(GameDataManager.IsSaving);
        Assert.Equal(new[] { 8, 0 }, new[] { Cell(0, 0), Cell(0, 1) });
        Assert.True(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));
        // The next piece must appear within 15 seconds, which shows play carries on after the
        // pause.
        Until(() => Holder.centerBox != null && Holder.centerBox != piece, 15);
    }

    [Fact]
    public void APauseDuringAChainOfMergesSaves()
    {
        Do("scene 1", "wait 0.1");
        var bottom = Settle(6, 0, 0);
        var middle = Settle(6, 1, 1);
        Settle(6, 2, 1);
        // Turning the bottom block into type 1 lets the middle block merge with it, and the result
        // can merge again. The pause then falls inside this chain of merges.
        bottom.SetBlockType(1);
        Assert.True(middle.CheckCombination());
        Do("app pause");
        Assert.False(GameDataManager.IsSaving);
        Assert.True(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));
    }

    [Fact]
    public void APieceWhoseCentreHasLandedComesBackWithEachBlockOnce()
    {
        UnityEngine.Random.InitState(3);
        Do("scene 1", "wait 0.1");
        // A type 3 block under the spawn column makes the centre land at (5, 1).
        Settle(5, 0, 3);
        Until(() => !Holder.centerBox.IsFalling);
        // The count of blocks before quitting must match the count after the restore, so no block
        // is restored twice.
        int blocks = Engine.Objects.Count(g => g.GetComponent<BlockScript>());
        Do("app quit");
        Restart();
        Do("scene 1", "wait 0.02");
        Assert.Equal(blocks, Engine.Objects.Count(g => g.GetComponent<BlockScript>()));
        Assert.Equal(Board.GetBlock(5, 1), Holder.centerBox);
        var before = Offsets();
        Do("click InputManager.RotateLeft");
        Assert.Equal(before, Offsets());
        Do("swipe left");
        Until(() => Holder.centerBox != null && Holder.centerBox.IsFalling);
        Assert.DoesNotContain("Exception", Log.ToString());
    }

    [Fact]
    public void AnUndoAfterARestoreRestartsTheRestoredPiece()
    {
        // Column 0 is filled to row 13, and five left swipes bring the piece from column 5 to
        // column 0. The restore then leads to game over.
        Do("scene 1", "wait 0.1");
        for (int y = 0; y < 14; y++)
            Settle(0, y, 1 + y % 2);
        for (int i = 0; i < 5; i++)
            Do("swipe left");
        Do("app quit");
        Restart();
        Do("scene 1");
        Until(() => GameManager.IsGameOver, 5);
        Do("click RetryGameScript.CheckRetry", "click RetryGameScript.AttemptRetry");
        Assert.Equal("RemoveGameOver", Find<RetryGameScript>().GetComponent<Animator>().state);
        // After the retry, column 0 keeps a 4 at row 10 and is empty at rows 11, 13 and 14, and
        // the piece restarts at y 4.25.
        Assert.Equal(new[] { 4, 0, 0, 0 }, new[] { Cell(0, 10), Cell(0, 11), Cell(0, 13), Cell(0, 14) });
        Assert.Equal(4.25f, Holder.centerBox.transform.position.y);
    }

    [Fact]
    public void ASavedBlockRestingOnAnEqualOneIsRestoredAndMerges()
    {
        Do("scene 1", "wait 0.1");
        // CombinationDelay holds the merge back, so the save still holds both type 1 blocks. After
        // the restore they merge, and the score goes from 20 to 28.
        Settle(3, 0, 1).CombinationDelay = 1;
        Settle(3, 1, 1);
        ScoreManager.SetScore(20);
        Do("app quit");
        Restart();
        Do("scene 1", "wait 0.02");
        Assert.Equal(20, ScoreManager.Score);
        Assert.Equal(0.25f, Holder.centerBox.transform.position.x);
        Do("wait 1");
        Assert.Equal(new[] { 8, 0 }, new[] { Cell(3, 0), Cell(3, 1) });
        Assert.Equal(28, ScoreManager.Score);
    }

    [Fact]
    public void AMergedBlockWhoseSupportIsBombedFallsWithoutStopping()
    {
        Do("scene 1", "wait 0.1");
        // Column 8 holds the values 4, 2, 8 and 8. The two-bomb runs until a 16 appears in row 1.
        Settle(8, 0, 1);
        Settle(8, 1, 0);
        Settle(8, 2, 2);
        var upper = Settle(8, 3, 2);
        Do("click TwoBombScript.ClickPowerUp");
        var heights = new System.Collections.Generic.List<float>();
        // Records upper's height on every check. Sorting in descending order must not change the
        // list, so upper never moves back up while it falls.
        Until(() => { heights.Add(upper.transform.position.y); return Cell(8, 1) == 16; }, 2);
        Assert.Equal(heights.OrderByDescending(h => h), heights);
    }

    [Fact]
    public void ARowBombArmedWhenTheGameIsLeftDoesNotStopThePowerUpsOfTheNext()
    {
        // A row bomb is armed, then the game is left and a new one started. Each later click must
        // still use a power-up.
        Do("scene 1", "wait 0.1", "click RowBombScript.ClickPowerUp", "click InputManager.PauseGame", "click InputManager.PlayAgain");
        Do("wait 0.1", "click TwoBombScript.ClickPowerUp", "click RowBombScript.ClickPowerUp");
        Assert.Equal(new[] { 1, 2 }, new[] { PowerUpManager.instance.RowBombs, PowerUpManager.instance.TwoBombs });
    }

    [Fact]
    public void TheRowBombIgnoresTapsOffTheBoardAndCancelGivesItBack()
    {
        Do("scene 1", "wait 0.1");
        Settle(2, 0, 1);
        // Both taps land off the board, so the cell keeps its 4 and the power-up stays armed.
        Do("click RowBombScript.ClickPowerUp", "tap 2 6", "tap 3.5 -3.3", "wait 0.1");
        Assert.Equal(4, Cell(2, 0));
        Assert.True(PowerUp.PowerUpActive);
        float y = Holder.centerBox.transform.position.y;
        // Cancel gives the row bomb back, hides the cancel button and lets the piece fall again. A
        // later tap on the board bombs nothing.
        Do("click RowBombScript.Cancel", "wait 0.2");
        Assert.Equal(3, PowerUpManager.instance.RowBombs);
        Assert.False(GameObject.Find("CancelButton"));
        Assert.True(Holder.centerBox.transform.position.y < y);
        Do("tap 0 -3.3", "wait 0.1");
        Assert.Equal(4, Cell(2, 0));
    }

    [Fact]
    public void APaidPurchaseGivesTen()
    {
        Do("scene 1", "wait 0.1");
        // With no two-bombs left, the click opens the shop. The paid purchase sets the count to 10
        // and leaves row bombs at 3.
        PowerUpManager.instance.TwoBombs = 0;
        AppStore.AnswerPaid(true);
        Do("wait 0.1", "click TwoBombScript.ClickPowerUp", "click ShopPanelScript.Purchase");
        Assert.Equal(10, PowerUpManager.instance.TwoBombs);
        Assert.Equal(3, PowerUpManager.instance.RowBombs);
    }

    [Fact]
    public void OnlyAHigherScoreIsTheBestAndNothingCountsAfterGameOver()
    {
        PlayerPrefs.SetInt("high_score", 50);
        Do("scene 1", "wait 0.1");
        for (int y = 0; y < 14; y++)
            Settle(0, y, 1 + y % 2);
        // 30 is below the stored 50, so the best score text stays at 50.
        ScoreManager.SetScore(30);
        Drop(-2.25f, 4.5f, 0);
        Until(() => GameManager.IsGameOver, 3);
        Assert.Equal("Best Score: 50", Text("HighScoreText"));
        // Points added after game over play no particles and do not change the score. Going to the
        // main menu removes the save file.
        ScoreManager.AddToScore(8, Holder.transform);
        Do("wait 1.5");
        Assert.Equal(0, Find<UIParticleSystem>().Plays);
        Do("click InputManager.MainMenu");
        Assert.Equal(30, ScoreManager.Score);
        Assert.False(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));
    }

    [Fact]
    public void ABlockThatMergesAtTheTopDoesNotEndTheGame()
    {
        Do("scene 1", "wait 0.1");
        for (int y = 0; y < 13; y++)
            Settle(0, y, 1 + y % 2);
        // The type 0 block at row 13 matches the dropped type 0 block, so it merges at the top and
        // the game does not end.
        Settle(0, 13, 0);
        Drop(-2.25f, 4.5f, 0);
        Until(() => ScoreManager.Score > 0, 3);
        Do("wait 2");
        Assert.False(GameManager.IsGameOver);
    }

    [Fact]
    public void AShortDragIsNoSwipe()
    {
        Do("scene 1", "wait 0.1");
        // The touch moves only 60 pixels along x, which is too short to count as a swipe, so the
        // piece stays at 0.25.
        foreach (var (x, phase) in new[] { (540f, TouchPhase.Began), (600f, TouchPhase.Moved), (600f, TouchPhase.Ended) })
        {
            Input.touches = new[] { new Touch { position = new Vector2(x, 900), phase = phase } };
            Engine.Frame();
        }
        Assert.Equal(0.25f, PieceX);
    }
}
