/*
 * Holds match-wide soccer statistics for both teams: passes and steals with their summed
 * distances, plus the match result. It publishes them to the ML-Agents stats recorder or as a text
 * block. SetUp fetches the recorder and clears the counters, the fields are filled from outside,
 * and the send and string methods derive average distances from the totals.
 */
using Unity.MLAgents;
using UnityEngine;

[System.Serializable]
public class SoccerEnvironmentCustomDataTracker
{
    /// <summary>
    /// The values let the result be sent as a number: -1 for a Kai win, 0 for a tie and 1 for an
    /// Albert win.
    /// </summary>
    public enum MatchResult
    {
        KaiWin = -1,
        Tie = 0,
        AlbertWin = 1,
    }
    
    private StatsRecorder statsRecorder;
    
    [Header("Soccer Environment Custom Data")]
    public float totalAlbertPasses;
    public float totalAlbertSteals;
    public float totalKaiPasses;
    public float totalKaiSteals;

    public float totalDistanceAlbertPasses;
    public float totalDistanceAlbertSteals;
    public float totalDistanceKaiPasses;
    public float totalDistanceKaiSteals;
    
    public float SoccerDistanceTraveledSinceLastIntercepted = 0;
    
    public MatchResult matchResult;
    
    public void SetUp()
    {
        statsRecorder = Academy.Instance.StatsRecorder;
        ResetCustomData();
    }

    /// <summary>
    /// Only the pass and steal totals are cleared. matchResult and
    /// SoccerDistanceTraveledSinceLastIntercepted keep their values, so the text's previous match
    /// result still shows the last one set.
    /// </summary>
    public void ResetCustomData()
    {
        totalAlbertPasses = 0;
        totalAlbertSteals = 0;
        totalKaiPasses = 0;
        totalKaiSteals = 0;
        
        totalDistanceAlbertPasses = 0;
        totalDistanceAlbertSteals = 0;
        totalDistanceKaiPasses = 0;
        totalDistanceKaiSteals = 0;
    }

    public void SendCustomDataToTensorboard()
    {
        // Histogram aggregation keeps the spread of -1, 0 and 1 results instead of a single
        // average.
        statsRecorder.Add("Soccer Environment/Match Result", (float)matchResult, StatAggregationMethod.Histogram);
        
        statsRecorder.Add("Soccer Environment/Total Albert Passes", totalAlbertPasses);
        statsRecorder.Add("Soccer Environment/Total Albert Steals", totalAlbertSteals);
        statsRecorder.Add("Soccer Environment/Total Kai Passes", totalKaiPasses);
        statsRecorder.Add("Soccer Environment/Total Kai Steals", totalKaiSteals);
        
        // Each average divides summed distance by the count and falls back to 0 with no events.
        // For example, 4 passes totalling 20 units give 5, and no passes give 0 instead of
        // dividing by zero.
        statsRecorder.Add("Soccer Environment/Average Distance Albert Passes", totalAlbertPasses != 0? totalDistanceAlbertPasses / totalAlbertPasses : 0);
        statsRecorder.Add("Soccer Environment/Average Distance Albert Steals", totalAlbertSteals != 0? totalDistanceAlbertSteals / totalAlbertSteals : 0);
        statsRecorder.Add("Soccer Environment/Average Distance Kai Passes", totalKaiPasses != 0? totalDistanceKaiPasses / totalKaiPasses : 0);
        statsRecorder.Add("Soccer Environment/Average Distance Kai Steals", totalKaiSteals != 0? totalDistanceKaiSteals / totalKaiSteals : 0);
    }

    public string GetCustomDataAsString()
    {
        string s = "";
        s += "<b>Soccer Environment Custom Data</b>\n";
        
        s += "Previous Match Result: " + matchResult + "\n";
        
        s += "\n";
        s += $"Total Albert Passes: {totalAlbertPasses}\n";
        s += $"Total Albert Steals: {totalAlbertSteals}\n";
        s += $"Total Kai Passes: {totalKaiPasses}\n";
        s += $"Total Kai Steals: {totalKaiSteals}\n";

        s += "\n";
        
        s += $"Average Distance Albert Passes: {(totalAlbertPasses != 0? totalDistanceAlbertPasses / totalAlbertPasses : 0)}\n";
        s += $"Average Distance Albert Steals: {(totalAlbertSteals != 0? totalDistanceAlbertSteals / totalAlbertSteals : 0)}\n";
        s += $"Average Distance Kai Passes: {(totalKaiPasses != 0? totalDistanceKaiPasses / totalKaiPasses : 0)}\n";
        s += $"Average Distance Kai Steals: {(totalKaiSteals != 0? totalDistanceKaiSteals / totalKaiSteals : 0)}\n";
        
        s += "\n";
        
        s += $"Soccer Distance Traveled Since Last Intercepted: {SoccerDistanceTraveledSinceLastIntercepted}\n";
        
        s += "\n";
        
        return s;
    }
}
