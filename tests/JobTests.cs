using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One short test a job of shared/JOBS.md, started as the player starts it.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void SaveAndRestore()
    {
        Do("wait 0.1", "scene 1", "wait 1");
        Settle(2, 0, 3);
        Settle(2, 1, 0);
        ScoreManager.SetScore(40);
        var piece = Holder.fallingBlocks.Select(b => (b.BlockType, b.transform.position.y)).ToList();
        Do("app pause");
        Assert.True(File.Exists(Path.Combine(DataPath, "SavedGame.dat")));

        Restart();
        Do("scene 1", "wait 0.02");
        Assert.Equal(new[] { 16, 2 }, new[] { Cell(2, 0), Cell(2, 1) });
        Assert.Equal(40, ScoreManager.Score);
        Assert.Equal(piece, Holder.fallingBlocks.Select(b => (b.BlockType, b.transform.position.y)).ToList());
    }
}
