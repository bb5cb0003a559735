/*
 * Holds the stage number and a list of per-player scores in one lazily created shared instance.
 * Players are looked up by list position, so the id passed to AddPlayer matches its index only
 * when ids are added in order from zero.
 */
using System.Collections.Generic;
using System.Windows;

namespace wp7MiniGolf.Scores
{
    public class ScoresManager
    {
        public int NumStage { get; set; }

        private ScoresManager()
        {
            NumStage = 1;
            playerScores = new List<PlayerScores>();
        }

        List<PlayerScores> playerScores;

        private static ScoresManager instance;
        public static ScoresManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ScoresManager();
                }
                return instance;
            }
        }

        public PlayerScores this[int player]
        {
            get
            {
                // An index with no player added at it throws.
                return playerScores[player];
            }
        }

        public void AddPlayer(int id)
        {
            playerScores.Add(new PlayerScores() { PlayerID = id});
        }
        public void ClearAllPlayers()
        {
            playerScores.Clear();
        }
          
    }
}
