/*
 * Scans a tile map's object grid once, at construction, into a lookup of selected tile codes keyed
 * by packed column and row, plus a list of hole cells. TileMap must be set before both extraction
 * passes, because they walk its WindowColums by WindowRows object grid. Callers then query single
 * cells through GetStaticElementAt, which returns short.MinValue for any cell with no recorded
 * code.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Xna.Framework.Graphics;

using GameFramework;

namespace wp7MiniGolf.Map
{
    public class GolfMap
    {
        private Dictionary<int, short> _staticElements;
        private List<Point> _holes;

        public GameFramework.Map.TileMap TileMap { get; set; } 
        public List<Point> Holes
        {
            get { return _holes; }
        }
        public GolfMap(GameFramework.Map.TileMap tileMap)
        {
            _staticElements = new Dictionary<int, short>();
            _holes = new List<Point>();
            this.TileMap = tileMap;

            ExtractStaticBoundaries();
            ExtractStaticHoles();
        }

        public short GetStaticElementAt(int colum, int row)
        {
            int key = GetKeyFromRC(colum, row);
            if(_staticElements.ContainsKey(key))
            {
                return _staticElements[key];
            }
            else
            {
                return short.MinValue;
            }
        }

        private int GetKeyFromRC(int colum, int row)
        {
            // Packs the column into the upper 16 bits and the row into the lower 16; for example,
            // column 3 and row 5 give 0x30005, which is 196613. The packing assumes both values
            // fit in 16 bits.
            return (colum << 16) | (row);
        }
        private Point GetCRFromKey(int key)
        {
            return new Point((key >> 16), (key & 0xFFFF));
        }

        private void ExtractStaticBoundaries()
        {
            for (int i = 0; i < TileMap.WindowColums; ++i)
            {
                for (int j = 0; j < TileMap.WindowRows; ++j)
                {
                    short t_type = TileMap.Objects[i, j];
                    int key = GetKeyFromRC(i, j);

                    // Keeps codes 1 to 129 and the codes 384 and 385. Zero and every other code
                    // are left out, so lookups on those cells fall back to short.MinValue.
                    if ((t_type > 0 && t_type <= 127)
                        || t_type == 128 || t_type == 129
                        || t_type == 384 || t_type == 385)
                    {
                        _staticElements[key] = t_type;
                    }
                }
            }
        }

        private void ExtractStaticHoles()
        {
            for (int i = 0; i < TileMap.WindowColums; ++i)
            {
                for (int j = 0; j < TileMap.WindowRows; ++j)
                {
                    short t_type = TileMap.Objects[i, j];

                    // Each matching cell is appended in scan order: column by column, and top to
                    // bottom within a column.
                    if (t_type == (short)TilesTypes.Holes)
                    {
                        _holes.Add(new Point(i, j));
                    }
                }
            }
        }

        enum TilesTypes
        {
            Holes = 25600
        }
    }
}
