// Stand-in for the phone's hardware Back button, which XNA reads as
// GamePad.GetState(PlayerIndex.One).Buttons.Back. The host feeds it once a frame (BackButton.Feed);
// one press reads as Pressed for that one frame.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PhoneStandIns
{
    public static class BackButton
    {
        private static bool _down;

        internal static bool Pressed { get; private set; }

        public static void Feed(bool down)
        {
            Pressed = down && !_down;
            _down = down;
        }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    // Inside the game's assembly this replaces MonoGame's GamePad.
    internal static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            // Ignores playerIndex, unlike MonoGame, which reads each pad.
            return new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, PhoneStandIns.BackButton.Pressed ? Buttons.Back : 0);
        }
    }
}
