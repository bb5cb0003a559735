/*
 * Extends the XNA Game with shared tables of textures, fonts and sound effects keyed by string,
 * and a list of sprites. UpdateAll and DrawSprites walk that list in order, so later entries draw
 * over earlier ones, and DrawSprites needs a SpriteBatch on which Begin has already been called.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace GameFramework
{
    public class GameHost : Game
    {
        public Dictionary<string, Texture2D> Textures { get; private set; }
        public Dictionary<string, SpriteFont> Fonts { get; private set; }
        public Dictionary<string, SoundEffect> SoundEffects { get; private set; }
        public List<SpriteObject> GameObjects { get; private set; }

        public GameHost()
        {
            Textures = new Dictionary<string, Texture2D>();
            Fonts = new Dictionary<string, SpriteFont>();
            SoundEffects = new Dictionary<string, SoundEffect>();
            GameObjects = new List<SpriteObject>();
        }

        public void UpdateAll(GameTime gameTime)
        {
            // The list is walked with foreach, so a sprite that adds or removes list entries from
            // its own Update makes the enumeration throw InvalidOperationException.
            foreach (SpriteObject gameObject in GameObjects)
            {
                gameObject.Update(gameTime);
            }
        }

        public void DrawSprites(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (SpriteObject gameObject in GameObjects)
            {
                gameObject.Draw(gameTime, spriteBatch);
            }
        }
    }
}
