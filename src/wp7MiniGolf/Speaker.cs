/*
 * Shows one speaker icon that turns sound effects on and off when it is tapped. The shared
 * instance is created by GetInstance(game), and the parameterless GetInstance returns null until
 * then. Update checks the first touch. A release within 16 pixels of the centre flips IsMusicOn,
 * whose setter swaps the icon. Play sounds effects only while it is on.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using GameFramework;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;



namespace wp7MiniGolf
{
    public class Speaker : SpriteObject
    {
        DateTime _lastTimePressed;
        bool _isMusicOn;

        public bool IsMusicOn 
        {
            get { return _isMusicOn;  }
            // Game.Textures must already hold speakerOn and speakerOff, because the constructor
            // sets this property.
            set { _isMusicOn = value; 
                if( _isMusicOn )
                    SpriteTexture = Game.Textures["speakerOn"];
                else
                    SpriteTexture = Game.Textures["speakerOff"];
            }
        }

        
        static Speaker _instance;
        public static Speaker GetInstance( GameHost game )
        {
            if( _instance == null )
            {
                _instance = new Speaker( game );
            }
            return _instance;
        }

        public static Speaker GetInstance()
        {
            return _instance;
        }

        
     

        private Speaker( GameHost game)
            : base(game, Vector2.Zero)
        {
           
            PositionX = 110;
            PositionY = 27;
            Origin = new Vector2(16, 16);
            Scale = new Vector2(1.2f, 1.2f);
            SpriteColor = Color.White;
            IsMusicOn = true;
            // An old timestamp lets the first tap count at once, since the one-second wait is
            // measured from this value.
            _lastTimePressed = new DateTime(1980, 1, 1);

        }

        public void Play(string track )
        {
            if( IsMusicOn )
                Game.SoundEffects[track].Play();
        }

        public override void Update(GameTime gameTime)
        {
            TouchCollection touches = TouchPanel.GetState();
            TimeSpan pressDiffTime = DateTime.Now - _lastTimePressed;

            // Touches within one second of the last toggle are ignored, which keeps a single tap
            // from flipping the state twice.
            if (touches.Count >= 1 && pressDiffTime.TotalSeconds >= 1 )
            {

                

                TouchLocation touchLocation = touches[0];
                if (touchLocation.State == TouchLocationState.Released)
                {
                    Vector2 pos = touches[0].Position;
                    float deltaX = pos.X - PositionX;
                    float deltaY = pos.Y - PositionY;
                    // The distance is truncated to whole pixels, so a release 15.9 pixels from the
                    // centre still counts as a hit.
                    int hip = (int)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    if( hip < 16)
                    {
                        IsMusicOn = ! IsMusicOn;
                        _lastTimePressed = DateTime.Now;
                    }
                }
            }
            
            base.Update(gameTime);
        }

        
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }
    }
}
