// Stand-in for the phone's touch screen. MonoGame's DesktopGL TouchPanel reports no touch, and each
// of its calls ages the touches; here the host feeds one finger once a frame (TouchScreen.Feed), and
// every TouchPanel.GetState() call in that frame sees the same touches, as on the phone.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhoneStandIns
{
    public static class TouchScreen
    {
        private static TouchLocation _touch;
        private static int _id;

        internal static TouchCollection State { get; private set; }

        // Pressed, Moved while it stays down, Released for one frame, then no touch.
        public static void Feed(bool fingerDown, Vector2 position)
        {
            bool wasDown = _touch.State == TouchLocationState.Pressed || _touch.State == TouchLocationState.Moved;
            if (fingerDown && !wasDown)
            {
                _touch = new TouchLocation(++_id, TouchLocationState.Pressed, position);
            }
            else if (wasDown)
            {
                _touch = new TouchLocation(_id, fingerDown ? TouchLocationState.Moved : TouchLocationState.Released, position, _touch.State, _touch.Position);
            }
            else
            {
                _touch = new TouchLocation();
            }
            // Holds at most one touch, unlike the phone's TouchPanel, which reports several
            // fingers.
            State = _touch.State == TouchLocationState.Invalid ? new TouchCollection() : new TouchCollection(new[] { _touch });
        }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    // Inside the game's assembly this replaces MonoGame's TouchPanel.
    internal static class TouchPanel
    {
        public static TouchCollection GetState()
        {
            return PhoneStandIns.TouchScreen.State;
        }
    }
}
