/*
 * Draws a shot-aiming indicator as two thin strips cut from one texture: a yellow bar whose drawn
 * width comes from Length, and a fixed 100-pixel red bar placed at EndPosition, both rotated by
 * Angle.
 */
using GameFramework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;


using GameFramework.Map;


namespace wp7MiniGolf
{
    public class Arrow : SpriteObject
    {
        public int Length { get; set; }
        public Vector2 EndPosition { get; set; }

        public Arrow(GameHost game, Texture2D texture) : base(game, Vector2.Zero, texture)
        {
            Scale = new Vector2(1f, 1f);
            SpriteColor = Color.White;
            Length = 0;
            Origin = new Vector2(2, 0);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Subtracting the origin here and passing a zero origin to Draw makes the bar rotate
            // around its own top-left corner; a Length of 0 gives an empty source rectangle, so no
            // yellow bar appears.
            spriteBatch.Draw(SpriteTexture, new Vector2(PositionX - OriginX, PositionY - OriginY),
                new Rectangle(0, 0, Length, 4), Color.Yellow, Angle, new Vector2(), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(SpriteTexture, new Vector2(EndPosition.X, EndPosition.Y),
                new Rectangle(0, 0, 100, 4), new Color(1,0,0), Angle, new Vector2(), 1, SpriteEffects.None, 0);
        }

    }

    
}
