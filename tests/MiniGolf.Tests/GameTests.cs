/*
 * Drives the shared GameFixture game one frame at a time with fed touches and Back presses, then
 * checks the ball, the menu, ScoresManager and the lifecycle State. Each play test first calls
 * StartHole1, which returns to hole 1 from wherever the previous test left off, because every test
 * shares one game and tests run one at a time. Stage and shot counts live in the ScoresManager
 * singleton and carry over between tests, so some tests set or reset them directly. The last test
 * parses each course from content without playing it.
 */
using System;
using System.Reflection;
using System.Threading;
using GameFramework.Map;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using PhoneStandIns;
using wp7MiniGolf;
using wp7MiniGolf.Map;
using wp7MiniGolf.Scores;
using Xunit;

namespace MiniGolf.Tests
{
    // The jobs, played through MiniGolfGame as the phone drives it. On hole 1 (and 12) the ball
    // starts at (220, 660) straight below the hole at (220, 140).
    [Collection("game")]
    public class GameTests
    {
        /// <summary>
        /// The same fixture instance is handed to every test class in the "game" collection.
        /// </summary>
        private readonly GameFixture _phone;

        public GameTests(GameFixture phone)
        {
            _phone = phone;
        }

        [Fact]
        public void GameStartOpensHole1AndADragShoots()
        {
            _phone.StartHole1();
            Assert.False(_phone.Menu.Visible);
            Assert.Equal(1, ScoresManager.Instance.NumStage);
            Vector2 start = _phone.Ball.Position;

            // Drags 200 pixels straight down from the ball, which counts one shot and leaves the
            // ball still moving after Shoot's trailing frame.
            _phone.Shoot(start.X, start.Y + 200);

            Assert.Equal(1, _phone.Scores.Shots);
            Assert.False(_phone.Ball.IsBallStoped());
            _phone.RollToRest();
            // Position is a Vector2 struct, so start keeps the old value for this comparison.
            Assert.NotEqual(start, _phone.Ball.Position);
        }

        [Fact]
        public void BallBouncesOffTheWallAndStopsInsideTheCourse()
        {
            _phone.StartHole1();
            // From (220, 660), dragging 200 pixels down sends the ball toward the bottom wall.
            _phone.Shoot(220, 860);
            float lastVelocityY = 0;
            int turns = 0;
            for (int i = 0; i < 3000 && !_phone.Ball.IsBallStoped(); ++i)
            {
                // The product is negative only when this velocity and the last nonzero one have
                // opposite signs, and each such sign change counts as one turn.
                if (_phone.Ball.VelocityY * lastVelocityY < 0) turns++;
                // Zero velocities are skipped so that a still frame does not hide a later
                // reversal.
                if (_phone.Ball.VelocityY != 0) lastVelocityY = _phone.Ball.VelocityY;
                // Checked on every frame before the next one runs, so the centre never gets closer
                // than 12 to 40 or to 760.
                Assert.InRange(_phone.Ball.PositionY, 40 + 12, 760 - 12);
                _phone.Frame();
            }
            // Down, back up off the bottom wall, and friction stops it a few cells up.
            Assert.Equal(1, turns);
            Assert.True(_phone.Ball.IsBallStoped());
            Assert.InRange(_phone.Ball.PositionY, 400, 760 - 12);
        }

        [Fact]
        public void HolingOutLoadsTheNextHoleAndKeepsTheTotal()
        {
            _phone.StartHole1();
            // Dragging 300 pixels up from (220, 660) sends the ball toward the hole at (220, 140).
            _phone.Shoot(220, 360);
            _phone.RollToRest();
            // After this extra frame past rest, the test expects hole 2 to be loaded.
            _phone.Frame();

            Assert.Equal(2, ScoresManager.Instance.NumStage);
            // Shots counts only the current hole, while TotalShots keeps the one shot from hole 1.
            Assert.Equal(0, _phone.Scores.Shots);
            Assert.Equal(1, _phone.Scores.TotalShots);
            Assert.Equal(new Vector2(220, 660), _phone.Ball.Position);
        }

        [Fact]
        public void SeventhShotEndsTheHoleWithTwoMore()
        {
            _phone.StartHole1();
            for (int shot = 0; shot < 7; ++shot)
            {
                Assert.Equal(1, ScoresManager.Instance.NumStage);
                // This is a sideways drag that the test relies on not holing out. RollToRest makes
                // sure the next Shoot starts from a ball at rest.
                _phone.Shoot(_phone.Ball.PositionX + 60, _phone.Ball.PositionY);
                _phone.RollToRest();
            }
            _phone.Frame();

            Assert.Equal(2, ScoresManager.Instance.NumStage);
            // The seven struck shots plus the two added when the seventh ends the hole make 9.
            Assert.Equal(9, _phone.Scores.TotalShots);
        }

        [Fact]
        public void AfterHole12TheFinalScoreWaitsForATapToStartOver()
        {
            _phone.StartHole1();
            // Moves the singleton's stage counter so that holing out here loads hole 12.
            ScoresManager.Instance.NumStage = 11;
            _phone.Shoot(220, 360);
            _phone.RollToRest();
            _phone.Frame();
            Assert.Equal(12, ScoresManager.Instance.NumStage);
            _phone.Shoot(220, 360);
            _phone.RollToRest();
            _phone.Frame();

            // One shot on each of the last two holes makes 2, and NumStage stays 12 once the round
            // is over.
            Assert.Equal(2, _phone.Scores.TotalShots);
            Assert.Equal(12, ScoresManager.Instance.NumStage);
            Assert.False(_phone.Menu.Visible);
            // A deactivate and activate pair while the final score is showing must leave the same
            // total on the next frame.
            PhoneApplicationService.Current.RaiseDeactivated();
            PhoneApplicationService.Current.RaiseActivated();
            _phone.Frame();
            // _finalScore is private, so reflection reads it. If the field is renamed, GetField
            // returns null and this line throws.
            FinalScore finalScore = (FinalScore)typeof(MiniGolfGame).GetField("_finalScore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_phone.Game);
            Assert.Equal(2, finalScore.TotalShots);
            _phone.Tap(400, 700);
            Assert.True(_phone.Menu.Visible);
            Assert.Equal(1, ScoresManager.Instance.NumStage);
            Assert.Equal(0, _phone.Scores.TotalShots);
        }

        [Fact]
        public void SpeakerTapTogglesTheSoundAtMostOnceASecond()
        {
            _phone.StartHole1();
            // Speaker is a singleton, so its state carries over between tests. This test starts
            // with music on and also ends with it on.
            Speaker speaker = Speaker.GetInstance();

            _phone.Tap(110, 27);
            Assert.False(speaker.IsMusicOn);
            Assert.Same(_phone.Game.Textures["speakerOff"], speaker.SpriteTexture);
            // A second tap straight after the first is ignored.
            _phone.Tap(110, 27);
            Assert.False(speaker.IsMusicOn);
            // After a full second has passed, the next tap toggles again.
            Thread.Sleep(1000);
            _phone.Tap(110, 27);
            Assert.True(speaker.IsMusicOn);
            Assert.Same(_phone.Game.Textures["speakerOn"], speaker.SpriteTexture);
        }

        [Fact]
        public void BackAbandonsTheRoundThenEndsTheGame()
        {
            _phone.StartHole1();
            _phone.Shoot(220, 860);
            // Back in the middle of a hole, with the ball still moving, returns to the menu and
            // clears the hole's shot count.
            _phone.Frame(back: true);
            _phone.Frame();
            Assert.True(_phone.Menu.Visible);
            Assert.Equal(0, _phone.Scores.Shots);

            // The host's loop ends when the game exits; the timer ends it if Back did not.
            bool timedOut = false;
            // The frame before fed false, so Pressed becomes true. Run drives MiniGolfGame
            // directly and nothing feeds the button again, so Pressed stays true on every frame of
            // Run.
            BackButton.Feed(true);
            // The timer fires once, after 5 seconds, on another thread and calls Exit, so a Back
            // that does nothing cannot hang the test.
            using (new Timer(state => { timedOut = true; _phone.Game.Exit(); }, null, 5000, Timeout.Infinite))
            {
                _phone.Game.Run();
            }
            Assert.False(timedOut);
        }

        [Fact]
        public void DeactivationKeepsTheBallAndActivationRestoresIt()
        {
            _phone.StartHole1();
            _phone.Shoot(220, 860);
            // The extra frame puts the ball mid-roll before its position and velocity are read.
            _phone.Frame();
            Vector2 position = _phone.Ball.Position, velocity = _phone.Ball.Velocity;
            _phone.Scores.TotalShots = 5;

            // Deactivation must store the ball's position and velocity and the stage in State
            // under these keys.
            PhoneApplicationService.Current.RaiseDeactivated();
            Assert.Equal(position, PhoneApplicationService.Current.State["ballPos"]);
            Assert.Equal(velocity, PhoneApplicationService.Current.State["ballVel"]);
            Assert.Equal(1, PhoneApplicationService.Current.State["scoresNumStage"]);
            // Rolling on and resetting the scores change everything that the restore has to undo.
            _phone.RollToRest();
            _phone.Scores.Reset(); // tombstoned: the scores ended with the process
            // This has an effect only because RaiseDeactivated set the service's flag just above.
            PhoneApplicationService.Current.RaiseActivated();

            Assert.Equal(1, _phone.Scores.Shots);
            Assert.Equal(5, _phone.Scores.TotalShots);
            Assert.Equal(position, _phone.Ball.Position);
            Assert.Equal(velocity, _phone.Ball.Velocity);
            _phone.Frame();
            Assert.False(_phone.Menu.Visible);
            // Velocity was restored as well, so the next frame carries the ball on from the saved
            // spot.
            Assert.NotEqual(position, _phone.Ball.Position);
        }

        [Fact]
        public void EveryCourseLoadsWithAStartOneHoleAndWallsAllRound()
        {
            for (int n = 1; n <= 12; ++n)
            {
                string name = "stage" + n;
                TileMap map = TileMapParser.Parse(_phone.Game.Content.Load<string>(name), 7)[name];
                map.Game = _phone.Game;
                // Every course must hold exactly one hole and must contain the object value 256
                // somewhere.
                Assert.Single(new GolfMap(map).Holes);
                Assert.NotEqual(new Point(-1, -1), map.Search(256));
                for (int col = 0; col < map.ColumsWidth; ++col)
                {
                    for (int row = 0; row < map.RowsHeight; ++row)
                    {
                        bool border = col == 0 || row == 0 || col == map.ColumsWidth - 1 || row == map.RowsHeight - 1;
                        // A cell is on the border when it sits in the first or last column or row,
                        // and every such cell must be tile 1. The message names the course and the
                        // open cell.
                        Assert.True(!border || map.Tiles[col, row] == 1, name + " is open at " + col + "," + row);
                    }
                }
            }
        }
    }
}
