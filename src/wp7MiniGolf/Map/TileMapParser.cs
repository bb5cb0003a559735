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
            string[] lines = smap.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            int icount = 0; string mapName = ""; short[,] data = null;
            GameFramework.Map.TileMap tMap;
            Cmds cmd = Cmds.None;
            Dictionary<string, GameFramework.Map.TileMap> ds = new Dictionary<string, GameFramework.Map.TileMap>();

            int positionW = 0;
            foreach (string strline in lines)
            {
                if (strline.Contains("#"))
                {
                    if (strline.Contains("#NewMap="))
                    {
                        cmd = Cmds.None;
                        string[] strmap = strline.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                        mapName = strmap[0].Substring("#NewMap=".Length);
                        positionW = int.Parse(strmap[1].Substring("SizeW=".Length));
                        int positionH = int.Parse(strmap[2].Substring("SizeH=".Length));
                        int iw = int.Parse(strmap[3].Substring("TileW=".Length));
                        string tileHeightPart = strmap.Length > 4 ? strmap[4] : strmap[3];
                        int ih = int.Parse(tileHeightPart.Substring("TileH=".Length));
                        tMap = new GameFramework.Map.TileMap(numColTiles)
                        {
                            Name = mapName,
                            ColumsWidth = positionW,
                            RowsHeight = positionH,
                            TileWidth = iw,
                            TileHeight = ih
                        };

                        ds[tMap.Name] = tMap;
                        data = new short[tMap.ColumsWidth, tMap.RowsHeight];
                    }
                    else if (strline.Contains("#Tiles"))
                    {
                        cmd = Cmds.Tiles;
                        icount = 0;
                    }
                    else if (strline.Contains("#Objects"))
                    {
                        cmd = Cmds.Object;
                        icount = 0;
                    }

                }
                else if (strline.Length > 0 && data != null)
                {
                    string[] strnames = strline.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int position = 0; position < data.GetLength(0); position++)
                    {
                        data[position, icount] = short.Parse(strnames[position]);
                    }
                    icount++;

                    if (icount >= data.GetLength(1))
                    {
                        if (cmd == Cmds.Tiles)
                        {
                            ds[mapName].Tiles = (short[,])data.Clone();
                        }
                        else if (cmd == Cmds.Object)
                        {
                            ds[mapName].Objects = (short[,])data.Clone();
                        }
                    }
                }

            }
            return ds;
        }

        
    }
}
