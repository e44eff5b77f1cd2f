using System;
using System.Collections.Generic;

namespace GameStateManagement
{
    /// <summary>
    /// This is the data for a specific score
    /// </summary>
    [Serializable]
    public class ScoreData
    {
        public int Score = 0;
        public string PlayerName = "Unknown";
        public ScoreData()
        {
           
        }
    }

    /// <summary>
    /// A simple class that allows you to sort arrays of ScoreData
    /// </summary>
    public class ScoreDataComparer : IComparer<ScoreData>
    {
        public int Compare(ScoreData x, ScoreData y) 
        { 
            // Higher scores sort first. Compare(score 50, score 80) returns 30, which places the
            // 80 ahead.
            return y.Score - x.Score;
        }
    }
}
