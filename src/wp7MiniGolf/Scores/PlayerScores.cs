/*
 * Holds a player ID and two shot counters that Reset sets to zero together.
 */
namespace wp7MiniGolf.Scores
{
    public class PlayerScores
    {
        public int PlayerID { get; set; }
        public int Shots { get; set; }
        public int TotalShots { get; set; }

        public void Reset()
        {
            Shots = TotalShots = 0;
        }
    }
}
