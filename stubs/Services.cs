// Stand-ins for the online services behind the game's own Purchaser and LeaderboardScript: the app
// store and the leaderboard service. No network here.
using UnityEngine;

/// <summary>Answers every purchase unpaid; only a test's own call to AnswerPaid makes it pay.</summary>
public static class AppStore
{
    static bool paid;

    public static void AnswerPaid(bool value) { paid = value; }

    public static bool Buy(string productId)
    {
        Debug.Log("App store: " + productId + (paid ? " paid" : " not paid"));
        return paid;
    }
}

/// <summary>Takes submitted entries, logs each and keeps the best.</summary>
public static class LeaderboardService
{
    public struct Entry
    {
        public int Score, Points, HighestBlock, PowerUpsUsed;
    }

    public static Entry? Best { get; private set; }

    public static void Submit(Entry entry)
    {
        Debug.Log("Leaderboard entry: score " + entry.Score + ", points " + entry.Points + ", highest block "
            + entry.HighestBlock + ", power-ups used " + entry.PowerUpsUsed);
        if (Best == null || entry.Score > Best.Value.Score)
            Best = entry;
    }
}
