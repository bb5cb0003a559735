/*
 * Keeps items sorted by their integer key and shows at most _numVisibleElements of them, one per
 * _lineHeight downward from _position, through its own SpriteBatch. Update reads only the first
 * touch: while it is held over an item that item is highlighted, and when it is released over an
 * item Clic is raised with that item's text. The highlight that Update sets is the one the
 * following Draw uses.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace GameFramework.Menu
{
    // A column of text items; a tap released on a shown item raises Clic with its text.
    public class StringMenu : DrawableGameComponent
    {
        private SortedList<int, string> _elements;
        private int _numVisibleElements;
        private Color _color;
        private Color _selectedColor;
        private Vector2 _position;
        private SpriteFont _font;
        private int _lineHeight;
        private int _selected;
        private SpriteBatch _spriteBatch;

        public event ClicDelegate Clic;

        public StringMenu(Game game, int numVisibleElements, Color color, Color selectedColor, Vector2 position, SpriteFont font, int lineHeight)
            : base(game)
        {
            _elements = new SortedList<int, string>();
            _numVisibleElements = numVisibleElements;
            _color = color;
            _selectedColor = selectedColor;
            _position = position;
            _font = font;
            _lineHeight = lineHeight;
            _selected = -1;
            _spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }

        public void AddElement(int index, string text)
        {
            // An existing key has its text replaced. Display order follows the keys, not the order
            // of calls: adding keys 5 then 2 shows key 2 first.
            _elements[index] = text;
        }

        private int ShownElements
        {
            // Items past this count, in key order, are neither drawn nor hit-tested.
            get { return System.Math.Min(_numVisibleElements, _elements.Count); }
        }

        private int ElementAt(Vector2 point)
        {
            for (int i = 0; i < ShownElements; ++i)
            {
                Vector2 size = _font.MeasureString(_elements.Values[i]);
                // The hit box is the measured size of the text on its line; if _lineHeight is
                // smaller than the font's height, boxes overlap and the earlier item wins.
                Rectangle bounds = new Rectangle((int)_position.X, (int)_position.Y + i * _lineHeight, (int)size.X, (int)size.Y);
                if (bounds.Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        public override void Update(GameTime gameTime)
        {
            // Cleared every frame so the highlight goes away as soon as no touch is over an item.
            _selected = -1;
            TouchCollection touches = TouchPanel.GetState();
            if (Visible && touches.Count >= 1)
            {
                int element = ElementAt(touches[0].Position);
                if (touches[0].State != TouchLocationState.Released)
                {
                    _selected = element;
                }
                else if (element >= 0 && Clic != null)
                {
                    // The index counts in sorted order, the same order Draw uses for rows, so the
                    // text passed matches the row that was tapped.
                    Clic(this, _elements.Values[element]);
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin();
            for (int i = 0; i < ShownElements; ++i)
            {
                _spriteBatch.DrawString(_font, _elements.Values[i], _position + new Vector2(0, i * _lineHeight), i == _selected ? _selectedColor : _color);
            }
            _spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
