using System;
using System.Linq;
using GameFramework.Menu;
using Microsoft.Xna.Framework;
using PhoneStandIns;
using wp7MiniGolf;
using wp7MiniGolf.Scores;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiniGolf.Tests
{
    // One game for the whole run, as on the phone (Speaker and ScoresManager are singletons).
    public sealed class GameFixture : IDisposable
    {
        public MiniGolfGame Game { get; private set; }

        public GameFixture()
        {
            Game = new MiniGolfGame();
            // Without a fixed step, each RunOneFrame call runs one Update, whatever time has
            // passed.
            Game.IsFixedTimeStep = false;
            // The first frame runs Initialize and LoadContent.
            Frame();
        }

        public void Dispose()
        {
            Game.Dispose();
        }

        /// <summary>
        /// Single() fails if a reload ever leaves two balls or two menus.
        /// </summary>
        public Ball Ball { get { return Game.GameObjects.OfType<Ball>().Single(); } }
        public StringMenu Menu { get { return Game.Components.OfType<StringMenu>().Single(); } }
        /// <summary>
        /// Player 0 is the only player the game adds.
        /// </summary>
        public PlayerScores Scores { get { return ScoresManager.Instance[0]; } }

        // One frame of the phone: the finger (down or not, where) and the Back button.
        public void Frame(bool fingerDown = false, float x = 0, float y = 0, bool back = false)
        {
            TouchScreen.Feed(fingerDown, new Vector2(x, y));
            BackButton.Feed(back);
            Game.RunOneFrame();
        }

        public void Tap(float x, float y)
        {
            Frame(true, x, y);
            Frame(false, x, y);
        }

        // Press on the ball, drag to (x, y), release there; the shot is struck the frame after.
        public void Shoot(float x, float y)
        {
            Frame(true, Ball.PositionX, Ball.PositionY);
            Frame(true, x, y);
            Frame(false, x, y);
            Frame();
        }

        public void RollToRest()
        {
            // 3000 frames caps a ball that never comes to rest.
            for (int i = 0; i < 3000 && !Ball.IsBallStoped(); ++i)
            {
                Frame();
            }
        }

        // From wherever the last test left it: Back leaves a hole, a tap leaves the final score.
        public void StartHole1()
        {
            if (!Menu.Visible) Frame(back: true);
            if (!Menu.Visible) Tap(0, 0);
            Frame();
            Tap(240, 300);
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
