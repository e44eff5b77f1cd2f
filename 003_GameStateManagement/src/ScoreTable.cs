using System.Collections.Generic;

namespace GameStateManagement
{
    /// <summary>
    /// A table of scores, to be saved / loaded with XmlSerializer
    /// </summary>
    public class ScoreTable
    {
        /// <summary>
        /// The version of this Scores object in the assembly.
        /// </summary>
        public static readonly int version = 3;

        /// <summary>
        /// What version of this score object this file?
        /// </summary>
        public int scoresVersion = -1;

        /// <summary>
        /// The scores for the highscores table
        /// </summary>
        public List<List<ScoreData>> scores = new List<List<ScoreData>>();

        /// <summary>
        /// The categories of the highscores table
        /// </summary>
        public List<string> categories = new List<string>();
    }
}
