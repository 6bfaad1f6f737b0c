// Writes TerrainData/*.IHD, the terrain files the game opens with TitleContainer: a 16x16-cell
// terrain, each cell flat at its height in Data/Terrain.txt (meshes TAS129L_Tex25_0..4 as
// Terrain.LoaderSetTerrainData_File and TerrainCell.LoadData read them, heights TASH_0..2 as
// Terrain.LoaderSetHeightData_File reads them), the 28 surface tiles TileX_0..27 (a plain DXT1 mip
// chain as Surface.LoadFile reads it) and Trees_0..7 without trees. Stands in for the missing
// terrain tools and data of the original game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ContentWriter
{
    static class TerrainData
    {
        const int Cells = 16;          // the grid Terrain hard-codes
        const int CellWidth = 512;     // render units
        const int QuadsPerCell = 8;    // mesh resolution of a cell, per side

        public static void Write(Output output, string dataFolder)
        {
            float[,] heights = ReadHeights(Path.Combine(dataFolder, "Terrain.txt"));

            // Meshes: the 256 cells in five files; only the first carries the grid header.
            int[] split = { 52, 51, 51, 51, 51 };
            int cell = 0;
            for (int file = 0; file < split.Length; file++)
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter w = new BinaryWriter(stream);
                w.Write(split[file]);
                w.Write(file == 0);
                if (file == 0)
                {
                    w.Write(1);           // levels of detail
                    w.Write(Cells);       // cells in x
                    w.Write(Cells);       // cells in y
                    w.Write(CellWidth);
                    w.Write(CellWidth / QuadsPerCell);  // quad distance
                }
                for (int i = 0; i < split[file]; i++, cell++)
                    WriteCell(w, cell % Cells, cell / Cells, heights[cell % Cells, cell / Cells]);
                w.Flush();
                output.Write(@"TerrainData\TAS129L_Tex25_" + file + ".IHD", stream.ToArray());
            }

            // Heights: 256 cells in row order over three files, each cell a single quadtree leaf
            // [leaf, split, 4 corner heights], stored as 4 times the height.
            int[] heightSplit = { 86, 85, 85 };
            cell = 0;
            for (int file = 0; file < heightSplit.Length; file++)
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter w = new BinaryWriter(stream);
                w.Write(heightSplit[file]);
                for (int i = 0; i < heightSplit[file]; i++, cell++)
                {
                    float height = heights[cell % Cells, cell / Cells];
                    w.Write(6);
                    w.Write(0f);
                    w.Write(0f);
                    for (int corner = 0; corner < 4; corner++)
                        w.Write(height * 4f);
                }
                w.Flush();
                output.Write(@"TerrainData\TASH_" + file + ".IHD", stream.ToArray());
            }

            byte[] tile = SurfaceTile();
            for (int i = 0; i < 28; i++)
                output.Write(@"TerrainData\TileX_" + i + ".IHD", tile);

            // Trees: no data quads.
            for (int i = 0; i < 8; i++)
                output.Write(@"TerrainData\Trees_" + i + ".IHD", BitConverter.GetBytes(0));
        }

        /// <summary>One cell: a flat grid of QuadsPerCell x QuadsPerCell quads in world coordinates.</summary>
        static void WriteCell(BinaryWriter w, int cellX, int cellY, float height)
        {
            float x0 = cellX * CellWidth;
            float z0 = cellY * CellWidth - Cells * CellWidth;
            float step = CellWidth / (float)QuadsPerCell;
            int side = QuadsPerCell + 1;

            w.Write(cellX);                // the grid slot [cellY][cellX]
            w.Write(cellY);
            w.Write(1);                    // levels
            w.Write(cellX);
            w.Write(cellY);
            w.Write(x0 + CellWidth / 2f);  // centre
            w.Write(height);
            w.Write(z0 + CellWidth / 2f);
            w.Write(CellWidth / 2f * (float)Math.Sqrt(2));  // radius

            w.Write(side * side);
            for (int j = 0; j < side; j++)
            {
                for (int i = 0; i < side; i++)
                {
                    w.Write(x0 + i * step);
                    w.Write(height);
                    w.Write(z0 + j * step);
                }
            }

            // Index block: indices (counter-clockwise seen from above; the game culls clockwise faces), then the base tables for the one
            // level and the border tables [4 sides][1 level][1 neighbour level], all empty.
            List<int> block = new List<int>();
            List<int> indices = new List<int>();
            for (int j = 0; j < QuadsPerCell; j++)
            {
                for (int i = 0; i < QuadsPerCell; i++)
                {
                    int a = j * side + i;
                    indices.AddRange(new[] { a, a + side, a + 1, a + 1, a + side, a + side + 1 });
                }
            }
            block.Add(indices.Count);
            block.AddRange(indices);
            block.AddRange(new[] { 1, 0 });              // START_BASE
            block.AddRange(new[] { 1, indices.Count });  // COUNT_BASE
            for (int table = 0; table < 2; table++)      // START_BORDER, COUNT_BORDER
            {
                block.Add(4);
                for (int s = 0; s < 4; s++)
                    block.AddRange(new[] { 1, 1, 0 });
            }
            w.Write(block.Count);
            foreach (int value in block)
                w.Write(value);
        }

        /// <summary>
        /// A 2048x2048 DXT1 texture with its mip levels down to 4x4 (2796200 bytes): every block
        /// the same grass green dithered with brown.
        /// </summary>
        static byte[] SurfaceTile()
        {
            ushort brown = Rgb565(112, 92, 60);
            ushort green = Rgb565(84, 112, 52);
            byte[] tile = new byte[2796200];
            for (int i = 0; i < tile.Length; i += 8)
            {
                // brown > green as numbers, so the block has four colours; indices alternate
                // 1 (green) and 3 (two thirds green).
                tile[i] = (byte)brown; tile[i + 1] = (byte)(brown >> 8);
                tile[i + 2] = (byte)green; tile[i + 3] = (byte)(green >> 8);
                tile[i + 4] = 0xDD; tile[i + 5] = 0x77; tile[i + 6] = 0xDD; tile[i + 7] = 0x77;
            }
            return tile;
        }

        static ushort Rgb565(int r, int g, int b)
        {
            return (ushort)(((r >> 3) << 11) | ((g >> 2) << 5) | (b >> 3));
        }

        /// <summary>The height of each cell [x, y]: "height h" for all, then "cell x y h" for one.</summary>
        static float[,] ReadHeights(string path)
        {
            float[,] heights = new float[Cells, Cells];
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Contains('#') ? raw.Substring(0, raw.IndexOf('#')) : raw;
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 2 && f[0] == "height")
                {
                    for (int x = 0; x < Cells; x++)
                        for (int y = 0; y < Cells; y++)
                            heights[x, y] = float.Parse(f[1], CultureInfo.InvariantCulture);
                }
                else if (f.Length == 4 && f[0] == "cell")
                    heights[int.Parse(f[1]), int.Parse(f[2])] = float.Parse(f[3], CultureInfo.InvariantCulture);
                else if (f.Length != 0)
                    throw new InvalidDataException(path + ": unknown line " + line);
            }
            return heights;
        }
    }
}
