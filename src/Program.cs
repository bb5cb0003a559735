using System;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PhoneStandIns;

namespace wp7MiniGolf
{
    // The phone's part: runs the game and, once a frame before its Update, feeds the touch screen
    // from the left mouse button and the Back button from Escape; turns the window's focus into
    // the app's lifecycle.
    public static class Program
    {
        private class PhoneHost : MiniGolfGame
        {
            // The phone's screen is the whole 480x800 X screen here; SDL's full screen, with no window
            // manager, keeps an 800x480 window, so the game gets a window of that screen's size.
            public PhoneHost()
            {
                ((GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager))).IsFullScreen = false;
            }

            protected override void Update(GameTime gameTime)
            {
                MouseState mouse = Mouse.GetState();
                TouchScreen.Feed(mouse.LeftButton == ButtonState.Pressed, new Vector2(mouse.X, mouse.Y));
                BackButton.Feed(Keyboard.GetState().IsKeyDown(Keys.Escape));
                base.Update(gameTime);
            }
        }

        [STAThread]
        public static void Main()
        {
            using (PhoneHost game = new PhoneHost())
            {
                game.Deactivated += (sender, e) => PhoneApplicationService.Current.RaiseDeactivated();
                game.Activated += (sender, e) => PhoneApplicationService.Current.RaiseActivated();
                PhoneApplicationService.Current.RaiseLaunching();
                game.Run();
                PhoneApplicationService.Current.RaiseClosing();
            }
        }
    }
}
