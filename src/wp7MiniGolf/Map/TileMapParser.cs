/*
 * Turns a text description of one or more tile maps into a dictionary of TileMap objects keyed by
 * map name. A "#NewMap=" header creates the map and a fresh grid. "#Tiles" or "#Objects" selects
 * which layer the following rows fill, and each plain line fills one grid row. Once the last row
 * is read, a copy of the grid is stored as that layer, so the same buffer can serve the next
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace wp7MiniGolf.Map
{
    public class TileMapParser
    {
        private TileMapParser() { }

        public static Dictionary<string, GameFramework.Map.TileMap>
            Parse(string smap, int numColTiles)
        {
            // Only CRLF breaks split rows, so text that uses bare LF line endings stays a single
            // line.
            string[] lines = smap.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            int row = 0; string mapName = ""; short[,] data = null;
            GameFramework.Map.TileMap tMap;
            Cmds cmd = Cmds.None;
            Dictionary<string, GameFramework.Map.TileMap> maps = new Dictionary<string, GameFramework.Map.TileMap>();

            int sizeW = 0;
            foreach (string strline in lines)
            {
                if (strline.Contains("#"))
                {
                    if (strline.Contains("#NewMap="))
                    {
                        cmd = Cmds.None;
                        string[] strmap = strline.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                        mapName = strmap[0].Substring("#NewMap=".Length);
                        sizeW = int.Parse(strmap[1].Substring("SizeW=".Length));
                        int sizeH = int.Parse(strmap[2].Substring("SizeH=".Length));
                        int tileW = int.Parse(strmap[3].Substring("TileW=".Length));
                        // With only four parts, the height is read from the TileW part, whose
                        // prefix has the same length, so "#NewMap=a&SizeW=10&SizeH=8&TileW=32"
                        // gives a TileH of 32 too.
                        string tileHeightPart = strmap.Length > 4 ? strmap[4] : strmap[3];
                        int tileH = int.Parse(tileHeightPart.Substring("TileH=".Length));
                        tMap = new GameFramework.Map.TileMap(numColTiles)
                        {
                            Name = mapName,
                            ColumsWidth = sizeW,
                            RowsHeight = sizeH,
                            TileWidth = tileW,
                            TileHeight = tileH
                        };

                        // A repeated map name replaces the earlier map in the dictionary.
                        maps[tMap.Name] = tMap;
                        // The grid is indexed [column, row], with SizeW columns and SizeH rows.
                        data = new short[tMap.ColumsWidth, tMap.RowsHeight];
                    }
                    else if (strline.Contains("#Tiles"))
                    {
                        cmd = Cmds.Tiles;
                        row = 0;
                    }
                    else if (strline.Contains("#Objects"))
                    {
                        cmd = Cmds.Object;
                        row = 0;
                    }

                }
                else if (strline.Length > 0 && data != null)
                {
                    string[] cells = strline.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    // Each row needs at least SizeW values separated by commas or semicolons; any
                    // extra values are ignored.
                    for (int column = 0; column < data.GetLength(0); column++)
                    {
                        data[column, row] = short.Parse(cells[column]);
                    }
                    row++;

                    // With SizeH 8, the layer is stored once the eighth row has been read and row
                    // reaches 8.
                    if (row >= data.GetLength(1))
                    {
                        if (cmd == Cmds.Tiles)
                        {
                            maps[mapName].Tiles = (short[,])data.Clone();
                        }
                        else if (cmd == Cmds.Object)
                        {
                            maps[mapName].Objects = (short[,])data.Clone();
                        }
                    }
                }

            }
            return maps;
        }

        
    }
}
