/*
 * Draws the player's total shot count for the final score screen and turns any touch into a Clic
 * event. The game copies TotalShots in before drawing and subscribes to Clic, whose handler resets
 * the game to the main menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using GameFramework;
using GameFramework.Map;

namespace wp7MiniGolf
{
    public class FinalScore : SpriteObject
    {
        private Microsoft.Xna.Framework.Graphics.SpriteFont _font;

        public int TotalShots { get; set; }


        public event ClicDelegate Clic;


        public FinalScore(SpriteFont font)
        {
            _font = font;
        }

        public override void Update(GameTime gameTime)
        {
            // Any touch at all counts, so a finger held down raises Clic again on every update
            // that runs.
            if (Microsoft.Xna.Framework.Input.Touch.TouchPanel.GetState().Count >= 1)
            {
                OnClic();
            }
            base.Update(gameTime);
        }

        private void OnClic()
        {
            // The command argument is always empty; the game's handler does not read it.
            if (Clic != null) Clic(this, "");
        }


        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            string strScore = string.Format("Shots: {0}", TotalShots);
            spriteBatch.DrawString(_font, strScore, new Vector2(60, 300),
                                Color.Red, 0f, new Vector2(0f, 0f), 1.5f, SpriteEffects.None, 0f);
            base.Draw(gameTime, spriteBatch);
        }
        
    }
}
