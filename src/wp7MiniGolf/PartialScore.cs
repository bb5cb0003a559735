/*
 * Draws the in-game score strip: the shot count at the top left beside a 40-pixel icon, and the
 * hole number near the top right. Each is drawn as black text with a slightly smaller, offset
 * light copy over it, which gives a shadow effect.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GameFramework;

namespace wp7MiniGolf
{
    public class PartialScore : SpriteObject
    {
        SpriteFont _font;
        Texture2D _texture;
        public int TotalShots { get; set; }
        public int HoleNumber { get; set; }

        public PartialScore(SpriteFont font, Texture2D texture)
        {
            _font = font;
            _texture = texture; 
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Only TotalShots is displayed here; the count for a single hole does not appear.
            string text = string.Format("{0}", TotalShots);
            spriteBatch.DrawString(_font, text, new Vector2(5, 5), Color.Black);
            spriteBatch.DrawString(_font, text, new Vector2(7, 7), Color.WhiteSmoke, 
                0, new Vector2(0, 0), 0.8f, SpriteEffects.None, 0);
            spriteBatch.Draw(_texture, new Rectangle(30, 5, 40, 40), Color.White );

            text = string.Format("Hole-{0}", HoleNumber);
            spriteBatch.DrawString(_font, text, new Vector2(330, 5), Color.Black);
            spriteBatch.DrawString(_font, text, new Vector2(337, 9), Color.WhiteSmoke, 
                0, new Vector2(0, 0), 0.85f, SpriteEffects.None, 0);
            
            base.Draw(gameTime, spriteBatch);
        }
    }
}
