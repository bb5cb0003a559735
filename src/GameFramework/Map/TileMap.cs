/*
 * Draws a tile grid by cutting each cell's source rectangle out of a sheet laid out _numColTiles
 * tiles per row, and converts between pixel positions and cells. Drawing is limited to the cells
 * that fit in the viewport and always starts at the window's corner, so Position has no effect
 * here. Tiles must hold at least WindowColums by WindowRows cells before Draw, and Objects at
 * least ColumsWidth by RowsHeight before Search.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameFramework.Map
{
    // A grid of cells drawn from the window's top left corner: Tiles holds each cell's index in the tile sheet (SpriteTexture),
    // Objects what stands on it; both are indexed [column, row].
    public class TileMap : SpriteObject
    {
        private int _numColTiles;

        public string Name { get; set; }
        public int ColumsWidth { get; set; }
        public int RowsHeight { get; set; }
        public int TileWidth { get; set; }
        public int TileHeight { get; set; }
        public short[,] Tiles { get; set; }
        public short[,] Objects { get; set; }

        public int WindowColums
        {
            // Rounds up so a partly visible column still draws: with a 480 pixel viewport and 64
            // pixel tiles, (480 + 63) / 64 = 8 columns, capped at the map's width.
            get { return Math.Min(ColumsWidth, (Game.GraphicsDevice.Viewport.Width + TileWidth - 1) / TileWidth); }
        }

        public int WindowRows
        {
            get { return Math.Min(RowsHeight, (Game.GraphicsDevice.Viewport.Height + TileHeight - 1) / TileHeight); }
        }

        public TileMap(int numColTiles)
        {
            // Number of tiles in one row of the tile sheet; Draw divides by it, so zero throws
            // there.
            _numColTiles = numColTiles;
        }

        public Point PixelsIntoColRow(Vector2 pixels)
        {
            // Floor rather than a plain cast keeps negative pixels in negative cells: X = -1 with
            // 32 pixel tiles gives column -1, not 0.
            return new Point((int)Math.Floor(pixels.X / TileWidth), (int)Math.Floor(pixels.Y / TileHeight));
        }

        // The centre of the cell.
        public Vector2 ColRowIntoPixels(Point colRow)
        {
            return new Vector2((colRow.X + 0.5f) * TileWidth, (colRow.Y + 0.5f) * TileHeight);
        }

        // The first cell whose object is objectValue, or (-1, -1).
        public Point Search(short objectValue)
        {
            // Columns are scanned first, so "first" means the lowest column and then the lowest
            // row within it.
            for (int col = 0; col < ColumsWidth; ++col)
            {
                for (int row = 0; row < RowsHeight; ++row)
                {
                    if (Objects[col, row] == objectValue)
                    {
                        return new Point(col, row);
                    }
                }
            }
            return new Point(-1, -1);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            for (int col = 0; col < WindowColums; ++col)
            {
                for (int row = 0; row < WindowRows; ++row)
                {
                    int tile = Tiles[col, row];
                    // A tile index of 7 on a sheet 5 tiles wide gives sheet column 7 % 5 = 2 and
                    // row 7 / 5 = 1.
                    Rectangle source = new Rectangle((tile % _numColTiles) * TileWidth, (tile / _numColTiles) * TileHeight, TileWidth, TileHeight);
                    Vector2 cell = new Vector2(col * TileWidth, row * TileHeight);
                    // No rotation, origin or scale is applied; cells are placed at whole multiples
                    // of the tile size.
                    spriteBatch.Draw(SpriteTexture, cell, source, SpriteColor);
                }
            }
        }
    }
}
