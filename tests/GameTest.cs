using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's state is static, so each test runs alone: its own PERSISTENT_DATA_PATH, a fresh engine
/// started as the example starts it (scene 0), and the log captured.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Directory.CreateTempSubdirectory("falling").FullName;
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter error = Console.Error;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        Console.SetError(Log);
        AppStore.AnswerPaid(false);
        Restart();
    }

    /// <summary>A new run of the app on the same data: only what was saved is left.</summary>
    protected void Restart()
    {
        Engine.Reset();
        typeof(AudioManager).GetField("MusicEnabled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        typeof(DarkModeController).GetField("_DarkMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        PowerUpManager.instance = null;
        PowerUp.PowerUpActive = false;
        GameDataManager.IsSaving = false;
        UnityEngine.Random.InitState(1);
        Program.Start();
    }

    protected static void Do(params string[] commands)
    {
        foreach (var command in commands)
            Program.Run(command);
    }

    /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
    protected static void Until(System.Func<bool> condition, float seconds = 20f)
    {
        for (float t = 0; t < seconds && !condition(); t += Time.deltaTime)
            Engine.Frame();
        Assert.True(condition());
    }

    protected static T Find<T>() where T : Component { return (T)Engine.FindComponent(typeof(T)); }
    protected static GameBoard Board { get { return GameManager.Instance.Board; } }
    protected static BoxHolderScript Holder { get { return GameManager.Instance.blockHolder; } }
    protected static string Text(string name) { return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text; }
    protected static int Cell(int x, int y) { var block = Board.GetBlock(x, y); return block ? (int)block.BlockValue : 0; }

    /// <summary>A settled block of that type in that board cell, as a restored board makes one.</summary>
    protected static BlockScript Settle(int x, int y, int type)
    {
        var block = Board.CreateAndSetBlock(new Vector3((x - 4) / 2f - .25f, (y - 6) / 2f - .25f), x, y);
        block.SetBlockType(type);
        block.StopFalling();
        return block;
    }

    /// <summary>A loose falling block of that type, outside the player's piece.</summary>
    protected static BlockScript Drop(float x, float y, int type)
    {
        var block = Board.CreateBlock(new Vector3(x, y));
        block.SetBlockType(type);
        return block;
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetError(error);
        Directory.Delete(DataPath, true);
    }
}
