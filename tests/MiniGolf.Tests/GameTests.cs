using Xunit;
using wp7MiniGolf.Scores;

namespace MiniGolf.Tests
{
    [Collection("game")]
    public class GameTests
    {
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
            var start = _phone.Ball.Position;

            _phone.Shoot(start.X, start.Y + 200);

            Assert.Equal(1, _phone.Scores.Shots);
            Assert.False(_phone.Ball.IsBallStoped());
            _phone.RollToRest();
            Assert.NotEqual(start, _phone.Ball.Position);
        }
    }
}
