/*
 * Base for drawable game objects: it holds a texture, position, origin, scale, tint and rotation,
 * and draws them with one SpriteBatch call. Update does nothing unless a subclass overrides it,
 * and GameHost calls Update and Draw on each object in its list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameFramework
{
    public enum AutoHitTestModes
    {
        AABB
    }

    public class SpriteObject
    {
        public GameHost Game { get; set; }
        public Texture2D SpriteTexture { get; set; }

        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public Vector2 Position
        {
            // A new Vector2 is built on every get, so changing a component of the returned struct
            // leaves the sprite unchanged; assign Position or PositionX and PositionY instead.
            get { return new Vector2(PositionX, PositionY); }
            set
            {
                PositionX = value.X;
                PositionY = value.Y;
            }
        }

        public float OriginX { get; set; }
        public float OriginY { get; set; }
        public Vector2 Origin
        {
            get { return new Vector2(OriginX, OriginY); }
            set
            {
                OriginX = value.X;
                OriginY = value.Y;
            }
        }

        public Vector2 Scale { get; set; }
        public Color SpriteColor { get; set; }
        public float Angle { get; set; }
        public AutoHitTestModes AutoHitTestMode { get; set; }

        public SpriteObject()
        {
            // Scale must start at one, because a default Vector2 is zero and would draw the sprite
            // with no size; Angle and Origin stay zero, so the sprite is unrotated and placed by
            // its top-left corner.
            Scale = Vector2.One;
            SpriteColor = Color.White;
        }

        public SpriteObject(GameHost game, Vector2 position)
            : this()
        {
            Game = game;
            Position = position;
        }

        public SpriteObject(GameHost game, Vector2 position, Texture2D texture)
            : this(game, position)
        {
            SpriteTexture = texture;
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (SpriteTexture != null)
            {
                // The sprite rotates by Angle in radians around Origin, given in texture pixels,
                // and draws at layer depth 0. When no texture is set, nothing is drawn.
                spriteBatch.Draw(SpriteTexture, Position, null, SpriteColor, Angle, Origin, Scale, SpriteEffects.None, 0);
            }
        }
    }
}
