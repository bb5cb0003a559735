/*
 * Tests rules and helpers one piece at a time, outside the play loop: ball movement on a chosen
 * course, the map parser, GolfMap, TileMap coordinates, Math2 geometry and StringMenu taps. Balls
 * are built with a set position and velocity and stepped by calling Update directly, and the menu
 * is fed touches and updated by hand, so no frame of the shared game runs. The fixture's game
 * provides the content and fonts these objects load.
 */
using System;
using GameFramework;
using GameFramework.Map;
using GameFramework.Menu;
using Microsoft.Xna.Framework;
using PhoneStandIns;
using wp7MiniGolf;
using wp7MiniGolf.Map;
using Xunit;

namespace MiniGolf.Tests
{
    [Collection("game")]
    public class RulesTests
    {
        /// <summary>
        /// Map a is 3 by 2 and map b is 2 by 1. Each row lists its cells left to right, so in a,
        /// Tiles[0, 1] is 4 and Objects[1, 1] is 25600.
        /// </summary>
        private const string TwoMaps =
            "#NewMap=a&SizeW=3&SizeH=2&TileW=40&TileH=40\r\n#Tiles\r\n1,2,3\r\n4,5,6\r\n#Objects\r\n0,5,128\r\n256,25600,0\r\n" +
            "#NewMap=b&SizeW=2&SizeH=1&TileW=40&TileH=40\r\n#Tiles\r\n7,8\r\n#Objects\r\n9,10\r\n";

        private readonly GameFixture _phone;

        public RulesTests(GameFixture phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Game is set before the map is wrapped in a GolfMap, the same order GameTests keeps.
        /// </summary>
        private TileMap Course(string name)
        {
            TileMap map = TileMapParser.Parse(_phone.Game.Content.Load<string>(name), 7)[name];
            map.Game = _phone.Game;
            return map;
        }

        private Ball BallOn(string course, float x, float y, float velocityX, float velocityY)
        {
            // This ball stands alone: it is not one of the game's objects, and it has radius 12.
            Ball ball = new Ball(_phone.Game, null) { GolfTileMap = new GolfMap(Course(course)), RadiusBall = 12 };
            ball.Position = new Vector2(x, y);
            ball.Velocity = new Vector2(velocityX, velocityY);
            return ball;
        }

        [Fact]
        public void BallTurnsOffADiagonalCorner()
        {
            // stage8's cell (4, 7) is a diagonal wall filling its top left half; a wall face would
            // only turn the ball back down.
            Ball ball = BallOn("stage8", 180, 420, 0, -4);
            // Only the sign of VelocityX is checked. The ball started with none, so any rightward
            // speed must come from the diagonal.
            for (int i = 0; i < 40; ++i)
            {
                ball.Update(new GameTime());
            }
            Assert.True(ball.VelocityX > 0);
        }

        [Fact]
        public void OnlyASlowBallDropsIntoTheHole()
        {
            int dropped = 0;
            // Both balls start 6 pixels left of the hole at (220, 140) and move toward it. Only
            // their speed differs: 8 against 2.
            Ball fast = BallOn("stage1", 214, 140, 8, 0);
            fast.BallInHole += () => dropped++;
            fast.Update(new GameTime());
            Assert.Equal(0, dropped);

            Ball slow = BallOn("stage1", 214, 140, 2, 0);
            slow.BallInHole += () => dropped++;
            slow.Update(new GameTime());
            Assert.Equal(1, dropped);
            // A ball that drops into the hole is also stopped.
            Assert.True(slow.IsBallStoped());
        }

        [Fact]
        public void ParserKeepsTilesObjectsAndMapsApart()
        {
            var maps = TileMapParser.Parse(TwoMaps, 7);

            // The test expects the names in the order they appear in the text.
            Assert.Equal(new[] { "a", "b" }, maps.Keys);
            TileMap a = maps["a"];
            Assert.Equal(3, a.ColumsWidth);
            Assert.Equal(2, a.RowsHeight);
            Assert.Equal(3, a.Tiles[2, 0]);
            Assert.Equal(4, a.Tiles[0, 1]);
            Assert.Equal(128, a.Objects[2, 0]);
            Assert.Equal(256, a.Objects[0, 1]);
            Assert.Equal(8, maps["b"].Tiles[1, 0]);
            Assert.Equal(9, maps["b"].Objects[0, 0]);
        }

        [Fact]
        public void GolfMapKeepsWallsAndHoles()
        {
            TileMap a = TileMapParser.Parse(TwoMaps, 7)["a"];
            a.Game = _phone.Game;
            GolfMap golf = new GolfMap(a);

            // Cell (0,0) holds 0 and cell (1,1) holds 25600, the one hole GolfMap reports, and
            // both read short.MinValue. The other values, 5 and 128, come back as stored.
            Assert.Equal(short.MinValue, golf.GetStaticElementAt(0, 0));
            Assert.Equal(5, golf.GetStaticElementAt(1, 0));
            Assert.Equal(128, golf.GetStaticElementAt(2, 0));
            Assert.Equal(short.MinValue, golf.GetStaticElementAt(1, 1));
            Assert.Equal(new System.Windows.Point(1, 1), Assert.Single(golf.Holes));
        }

        [Fact]
        public void TileMapTurnsPixelsIntoCellsAndBack()
        {
            TileMap a = TileMapParser.Parse(TwoMaps, 7)["a"];

            // With 40-pixel tiles, (80, 79) gives column 80/40 = 2 and row 79/40 = 1, rounded
            // down.
            Assert.Equal(new Point(2, 1), a.PixelsIntoColRow(new Vector2(80, 79)));
            // A pixel at -1 gives column -1, so the division floors rather than truncating toward
            // zero, and the result is not clamped.
            Assert.Equal(new Point(-1, 0), a.PixelsIntoColRow(new Vector2(-1, 0)));
            // Returns the cell's centre: 2*40+20 = 100 and 1*40+20 = 60.
            Assert.Equal(new Vector2(100, 60), a.ColRowIntoPixels(new Point(2, 1)));
            Assert.Equal(new Point(1, 1), a.Search(25600));
            // Search returns (-1, -1) when no object cell holds the value.
            Assert.Equal(new Point(-1, -1), a.Search(384));
        }

        [Fact]
        public void Math2FindsPointsInTrianglesAndAnglesOfVectors()
        {
            // A right triangle with 40-long legs along the axes, so its hypotenuse is x + y = 40.
            var triangle = new Math2.Triangle(new Point(0, 0), new Point(40, 0), new Point(0, 40));

            Assert.True(Math2.IsPointInTriangle(new Point(5, 5), triangle));
            // (20, 20) lies on the hypotenuse and counts as inside, while (21, 21) is just beyond
            // it.
            Assert.True(Math2.IsPointInTriangle(new Point(20, 20), triangle));
            Assert.False(Math2.IsPointInTriangle(new Point(21, 21), triangle));
            // Perpendicular vectors give π/2 whatever their lengths, and opposite vectors give π.
            // A zero vector gives NaN. The first two results are compared to six decimals.
            Assert.Equal(Math.PI / 2, Math2.AngleOfVectors(new Vector2(3, 0), new Vector2(0, -2)), 6);
            Assert.Equal(Math.PI, Math2.AngleOfVectors(new Vector2(1, 1), new Vector2(-2, -2)), 6);
            Assert.True(double.IsNaN(Math2.AngleOfVectors(Vector2.Zero, new Vector2(1, 0))));
        }

        [Fact]
        public void MenuRaisesClicOnlyForATapOnAShownItem()
        {
            var menu = new StringMenu(_phone.Game, 1, Color.Yellow, Color.Red, new Vector2(60, 280), _phone.Game.Fonts["MenuFont"], 100);
            menu.AddElement(0, "<< Game Start >>");
            string clicked = null;
            menu.Clic += (sender, cmdArg) => clicked = cmdArg;
            // Each tap is a pressed update followed by a released update, like the fixture's Tap
            // but without running whole frames.
            Action<float> tap = x =>
            {
                TouchScreen.Feed(true, new Vector2(x, 300));
                menu.Update(new GameTime());
                TouchScreen.Feed(false, new Vector2(x, 300));
                menu.Update(new GameTime());
            };

            // A tap at x = 30 misses the item.
            tap(30);
            Assert.Null(clicked);
            // A hidden menu ignores a tap even when it lands on the item.
            menu.Visible = false;
            tap(100);
            Assert.Null(clicked);
            menu.Visible = true;
            tap(100);
            // Clic passes the item's text as its argument.
            Assert.Equal("<< Game Start >>", clicked);
        }
    }
}
