/*
 * Holds one square terrain cell. LoadData reads the cell's geometry from a little-endian binary
 * stream into GPU vertex and index buffers, along with tables of index ranges for each detail
 * level and each side. CalcVisibilityLevel turns camera distance into a level number, which
 * currentLevel takes only through SwitchLevel. SetNeighbourLevel records the levels of the four
 * adjacent cells. Draw then renders the cell body and each side's seam, choosing ranges by the
 * pair of its own level and the neighbour's level. GetHeight and GetNormal sample a quadtree held
 * in heightMapBuffer, which has to be assigned before they are called.
 */
using System;
using System.IO;
/*dateiaufbau
 * 4Byte levels 
 * 4Byte cell x 
 * 4Byte cell y 
 * 12Byte cell center float x y z 
 * 4Byte cell radius 
 * 4Byte count of vertices n 
 * Byte[] 12Byte vertex data (float x y z)
 * 4Byte count of indexBuffer n 
 * Byte[] vertex index data*/

namespace FlightAdventure2
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    public class TerrainCell
    {
        VertexBuffer vertexbuffer;
        IndexBuffer indexBuffer;
        /// <summary>
        /// For each detail level, these hold the first index and the number of indices of the
        /// cell's body triangles within the shared index buffer. Draw looks both up by
        /// currentLevel.
        /// </summary>
        public int[] indicesSTART_BASE;
        public int[] indicesCOUNT_BASE;
        /// <summary>
        /// Seam ranges are indexed as [side][own level][neighbour level], with sides ordered up,
        /// right, down, left. LoadData takes the length of every dimension from the stream, so
        /// every level value used in Draw must stay below the lengths loaded there.
        /// </summary>
        public int[][][] indicesSTART_BORDER;
        public int[][][] indicesCOUNT_BORDER;
        public Vector3 position = Vector3.Zero;
        public Vector3 rotation = Vector3.Zero;
        public float scale = 1;
        public Vector3 cellCenter = Vector3.Zero;
        public float cellRadius = 0;
        public int levels = 0;
        public int cellX = 0;
        public int cellY = 0;
        /// <summary>
        /// Draw uses this as an index into the loaded tables. CalcVisibilityLevel yields lower
        /// numbers for nearer cameras.
        /// </summary>
        public int currentLevel = 0;
        public int currentNeighbourLevelUP = 0;
        public int currentNeighbourLevelRIGHT = 0;
        public int currentNeighbourLevelDOWN = 0;
        public int currentNeighbourLevelLEFT = 0;
        /// <summary>
        /// CalcVisibilityLevel sets this true when the camera is less than 3000 units outside the
        /// cell's bounding sphere. Draw does not read it and checks only cellInSight.
        /// </summary>
        public bool cellInRange = true;
        public bool cellInSight = true;
        int numberVertices = 0;
        /// <summary>
        /// A flat quadtree of heights, read by GetHeight and GetNormal through CalcHeight and
        /// CalcNormal. LoadData never fills it, so it must be assigned from outside first. Its node
        /// layout is described at CalcHeight.
        /// </summary>
        public float[] heightMapBuffer;
        /// <summary>
        /// CalcHeight lifts any corner height below this to SeaLevel minus 0.001, so ground under
        /// water reads as lying just under the sea surface.
        /// </summary>
        public float SeaLevel = 000.0f;
        
        public TerrainCell()
        {

        }

        public void Init()
        {

        }

        /// <summary>
        /// Reads one cell record starting at the reader's current position and leaves the reader
        /// right after it, so cells stored back to back can be read by repeated calls. readBuffer
        /// is caller-owned scratch and must hold at least vertexCount entries. readBufferFloat is
        /// replaced by each raw byte block read here, so afterwards the caller's variable refers to
        /// the last block.
        /// </summary>
        public void LoadData(GraphicsDevice device, ref BinaryReader reader, ref TerrainVertex[] readBuffer, ref byte[] readBufferFloat)
        {
            // Four-byte staging area that ConvertBytes fills before each BitConverter decode.
            byte[] convertToFrom = new byte[4];

            ///READ LEVELS
            levels = reader.ReadInt32();

            ///CELL INDEXES
            cellX = reader.ReadInt32();
            cellY = reader.ReadInt32();

            ///CELLCENTER
            cellCenter = new Vector3();
            cellCenter.X = reader.ReadSingle();
            cellCenter.Y = reader.ReadSingle();
            cellCenter.Z = reader.ReadSingle();
            ///CELLRADIUS
            cellRadius = reader.ReadSingle();

            ///READ VERTEX COUNT
            int vertexCount = reader.ReadInt32();
            float v_x = 0;
            float v_y = 0;
            float v_z = 0;
            int readBufferFloatCounter = 0;

            // All vertex positions arrive as one block of vertexCount × 3 floats; for example,
            // 1000 vertices take 12000 bytes. A cursor walks the block, advancing 4 bytes per
            // component.
            readBufferFloat = reader.ReadBytes(vertexCount * 4 * 3);
            for (int i = 0; i < vertexCount; i++)
            {
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                v_x = BitConverter.ToSingle(convertToFrom, 0);
                readBufferFloatCounter += 4;
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                v_y = BitConverter.ToSingle(convertToFrom, 0);
                readBufferFloatCounter += 4;
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                v_z = BitConverter.ToSingle(convertToFrom, 0);
                readBufferFloatCounter += 4;

                // Only Position is set. Every other member of the vertex keeps the value of a
                // freshly constructed TerrainVertex.
                readBuffer[i] = new TerrainVertex();
                readBuffer[i].Position = new Vector3(v_x, v_y, v_z);
            }
            
            // Only the first vertexCount entries of readBuffer are uploaded, so a larger reused
            // buffer works. numberVertices keeps the count, which every draw call later passes as
            // its vertex range.
            vertexbuffer = new VertexBuffer(device, TerrainVertex.VertexDeclaration, vertexCount, BufferUsage.WriteOnly);
            vertexbuffer.SetData(readBuffer, 0, vertexCount);
            numberVertices = vertexCount;

            ///READ INDEX BUFFER ARRAY
            int indexbufferCount = reader.ReadInt32();
            // The count just read is the length, in 4-byte words, of a single block holding
            // everything that follows: the index count, the indices, then the base and border
            // tables, each with its own length prefix. One cursor walks this block, so its words
            // must come in exactly this order.
            readBufferFloatCounter = 0;
            readBufferFloat = reader.ReadBytes(indexbufferCount * 4);
            ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
            int iBCount = BitConverter.ToInt32(convertToFrom, 0);
            readBufferFloatCounter += 4;
            // iBCount comes from the block's first word, not from indexbufferCount. For example, a
            // block of 500 words whose first word is 300 holds 300 indices and leaves 199 words
            // for the tables.
            int[] iBuffer = new int[iBCount];
            for (int i = 0; i < iBCount; i++)
            {
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                iBuffer[i] = BitConverter.ToInt32(convertToFrom, 0);
                readBufferFloatCounter += 4;
            }
            // 32-bit indices let the buffer address vertex numbers above 65535.
            indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, iBCount, BufferUsage.WriteOnly);
            indexBuffer.SetData(iBuffer);

            ///READ INDICES START BASE
            ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
            // Each table is a length word followed by that many ints. They are read in this order:
            // start-base, count-base, start-border, count-border.
            int inSTARTBaseCount = BitConverter.ToInt32(convertToFrom, 0);
            readBufferFloatCounter += 4;
            indicesSTART_BASE = new int[inSTARTBaseCount];
            for (int i = 0; i < inSTARTBaseCount; i++)
            {
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                indicesSTART_BASE[i] = BitConverter.ToInt32(convertToFrom, 0);
                readBufferFloatCounter += 4;
            }
            //INDICES COUNT BASE
            ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
            int inCOUNTBaseCount = BitConverter.ToInt32(convertToFrom, 0);
            readBufferFloatCounter += 4;
            indicesCOUNT_BASE = new int[inCOUNTBaseCount];
            for (int i = 0; i < inCOUNTBaseCount; i++)
            {
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                indicesCOUNT_BASE[i] = BitConverter.ToInt32(convertToFrom, 0);
                readBufferFloatCounter += 4;
            }

            //INDICES START BORDER
            ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
            int inSTARTBorder1Count = BitConverter.ToInt32(convertToFrom, 0);
            readBufferFloatCounter += 4;
            // Border tables are jagged arrays three levels deep. Each level of nesting has its own
            // length word, so sizes can differ by side and by own level.
            indicesSTART_BORDER = new int[inSTARTBorder1Count][][];
            for (int i = 0; i < inSTARTBorder1Count; i++)
            {
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                int inSTARTBorder2Count = BitConverter.ToInt32(convertToFrom, 0);
                readBufferFloatCounter += 4;
                indicesSTART_BORDER[i] = new int[inSTARTBorder2Count][];
                for (int j = 0; j < inSTARTBorder2Count; j++)
                {
                    ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                    int inSTARTBorder3Count = BitConverter.ToInt32(convertToFrom, 0);
                    readBufferFloatCounter += 4;
                    indicesSTART_BORDER[i][j] = new int[inSTARTBorder3Count];
                    for (int k = 0; k < inSTARTBorder3Count; k++)
                    {
                        ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                        indicesSTART_BORDER[i][j][k] = BitConverter.ToInt32(convertToFrom, 0);
                        readBufferFloatCounter += 4;
                    }
                }
            }
            //INDICES COUNT BORDER
            ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
            int inCOUNTBorder1Count = BitConverter.ToInt32(convertToFrom, 0);
            readBufferFloatCounter += 4;
            indicesCOUNT_BORDER = new int[inCOUNTBorder1Count][][];
            for (int i = 0; i < inCOUNTBorder1Count; i++)
            {
                ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                int inCOUNTBorder2Count = BitConverter.ToInt32(convertToFrom, 0);
                readBufferFloatCounter += 4;
                indicesCOUNT_BORDER[i] = new int[inCOUNTBorder2Count][];
                for (int j = 0; j < inCOUNTBorder2Count; j++)
                {
                    ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                    int inCOUNTBorder3Count = BitConverter.ToInt32(convertToFrom, 0);
                    readBufferFloatCounter += 4;
                    indicesCOUNT_BORDER[i][j] = new int[inCOUNTBorder3Count];
                    for (int k = 0; k < inCOUNTBorder3Count; k++)
                    {
                        ConvertBytes(ref readBufferFloat, readBufferFloatCounter, ref convertToFrom);
                        indicesCOUNT_BORDER[i][j][k] = BitConverter.ToInt32(convertToFrom, 0);
                        readBufferFloatCounter += 4;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the 4 bytes at startIndex into target in the order BitConverter needs: unchanged
        /// on little-endian hosts and reversed on big-endian ones. The stream is therefore decoded
        /// as little-endian, just as BinaryReader's ReadInt32 and ReadSingle read it. source needs
        /// at least startIndex + 4 bytes.
        /// </summary>
        private void ConvertBytes(ref byte[] source, int startIndex, ref byte[] target)
        {
            if (BitConverter.IsLittleEndian)
            {
                target[0] = source[startIndex + 0];
                target[1] = source[startIndex + 1];
                target[2] = source[startIndex + 2];
                target[3] = source[startIndex + 3];
            }
            else
            {
                target[3] = source[startIndex + 0];
                target[2] = source[startIndex + 1];
                target[1] = source[startIndex + 2];
                target[0] = source[startIndex + 3];
            }
        }

        /// <summary>
        /// Draw selects its body and seam ranges with this value, so it must be a valid index into
        /// the loaded tables. No range check is made here.
        /// </summary>
        public void SwitchLevel(int newLevel)
        {
            currentLevel = newLevel;
        }

        /// <summary>
        /// 0 UP,1 RIGHT, 2 DOWN, 3 LEFT
        /// </summary>
        /// <param name="side"></param>
        /// <param name="newLevel"></param>
        public void SetNeighbourLevel(int side, int newLevel)
        {
            // Any side outside 0..3 matches no case and is ignored.
            switch (side)
            {
                case 0:
                    currentNeighbourLevelUP = newLevel;
                    break;
                case 1:
                    currentNeighbourLevelRIGHT = newLevel;
                    break;
                case 2:
                    currentNeighbourLevelDOWN = newLevel;
                    break;
                case 3:
                    currentNeighbourLevelLEFT = newLevel;
                    break;
            }
        }

        /// <summary>
        /// Returns min(floor(distance / 980), levels - 1), where distance runs from the camera to
        /// cellCenter. Along the way it updates cellInRange and sets cellInSight.
        /// </summary>
        public int CalcVisibilityLevel(ref Camera cam)
        {
            float distanceSqr;
            int level;

            // Length gives the plain distance, not its square, and the thresholds below are
            // measured in it.
            distanceSqr = (cellCenter - cam.cameraPosition).Length();
            // Subtracting the radius measures from the cell's bounding sphere rather than from its
            // center.
            if (distanceSqr - cellRadius < 3000.0f)
                cellInRange = true;
            else
                cellInRange = false;
            // Always reset to true, so Draw renders this cell after every call, whatever the
            // distance.
            cellInSight = true;
            // Dividing by 1400 makes each step of optimiz (0.7) equal 0.7 × 1400 = 980 world
            // units.
            distanceSqr /= 1400.0f;
            level = levels - 1;
            float optimiz = 0.7f;
            float optim2 = levels * optimiz;

            // Starts at levels - 1 and steps down once for each threshold k × 0.7 (k from levels -
            // 1 down to 1) that the distance lies below. With levels = 4 and a distance of 1400
            // (scaled to 1.0), the thresholds 2.1, 1.4 and 0.7 give two hits, so the result is 3 -
            // 2 = 1. A distance of 0 gives 0, and any distance of 2940 or more gives 3.
            for (int i = 0; i < levels - 1; i++)
            {
                optim2 -= optimiz;
                if (distanceSqr < optim2)
                {
                    level--;
                }
            }
            // The result is not stored here.
            return level;
        }

        public float GetHeight(float x, float y)
        {

            // The root node spans 512 units per side and starts at index 0. The interpolated value
            // is divided by 4, so stored heights are four times the returned ones.
            return this.CalcHeight(ref heightMapBuffer, 0, x, y, 512.0f) / 4.0f;
        }

        public Vector3 GetNormal(float x, float y)
        {
            // Uses the same 512-unit root as GetHeight. CalcNormal scales the normal to match
            // GetHeight's division by 4.
            return CalcNormal(ref heightMapBuffer, 0, x, y, 512.0f);
        }

        /// <summary>
        /// Scratch copies of leaf corner heights after sea-level clamping. Each leaf case in
        /// CalcHeight assigns the ones it reads before using them, so no value carries over between
        /// calls.
        /// </summary>
        private float height2 = 0;
        private float height3 = 0;
        private float height4 = 0;
        private float height5 = 0;

        /// <summary>
        /// Walks a quadtree packed into a float array. A node whose first float is 1.0 is an inner
        /// node: floats 1 to 4 are offsets from the node's own index to its children covering the
        /// low-x/low-y, high-x/low-y, low-x/high-y and high-x/high-y quarters. Any other first
        /// float marks a leaf: float 1 picks the split diagonal, and floats 2 to 5 are the corner
        /// heights at local (0,0), (w,0), (0,w) and (w,w). Coordinates are local to the node, with
        /// 0..currentwidth spanning it.
        /// </summary>
        public float CalcHeight(ref float[] heightMap, int index, float x, float y, float currentwidth)
        {
            if (heightMap[index] == 1.0f)
            {
                if (x > currentwidth / 2.0f)
                {
                    if (y > currentwidth / 2.0f)
                    {
                        // Each descent halves the width and shifts the point into the child's
                        // frame. For example, (300, 100) at width 512 goes to the high-x/low-y
                        // child as (44, 100) at width 256. A coordinate lying exactly on the
                        // midpoint goes to the low side.
                        return this.CalcHeight(ref heightMap, (index + Convert.ToInt32(heightMap[index + 4])), x - currentwidth / 2.0f, y - currentwidth / 2.0f, currentwidth / 2.0f);
                    }
                    else return this.CalcHeight(ref heightMap, (index + Convert.ToInt32(heightMap[index + 2])), x - currentwidth / 2.0f, y, currentwidth / 2.0f);
                }
                else
                {
                    if (y > currentwidth / 2.0f)
                    {
                        return this.CalcHeight(ref heightMap, (index + Convert.ToInt32(heightMap[index + 3])), x, y - currentwidth / 2.0f, currentwidth / 2.0f);
                    }
                    else return this.CalcHeight(ref heightMap, (index + Convert.ToInt32(heightMap[index + 1])), x, y, currentwidth / 2.0f);
                }
            }
            else
            {
                float height = 0;
                // Flips y so the formulas below measure from the far y edge. After the flip,
                // corner +4 sits at (0,0), +2 at (0,w), +5 at (w,0) and +3 at (w,w).
                y = currentwidth - y;
                // A value of 0 splits the square along the diagonal through corners +2 and +5 (x <
                // y in unflipped terms). Any other value splits along the diagonal through +3 and
                // +4 (x + y > w unflipped). The inner test picks the triangle containing the
                // point, whose three corners are then interpolated linearly.
                if (heightMap[index + 1] == 0.0f)
                {
                    // Example: width 4, corners +2 = 0, +4 = 8, +5 = 0, and the point (1, 3),
                    // whose flipped y is 1. Since 1 + 1 < 4, this triangle is chosen, giving 8 +
                    // 0.25 × (0 − 8) + 0.25 × (0 − 8) = 4, which GetHeight returns as 1.
                    if ((x + y) < currentwidth)
                    {
                        height4 = heightMap[index + 4];
                        height2 = heightMap[index + 2];
                        height5 = heightMap[index + 5];
                        if (height4 < SeaLevel) height4 = SeaLevel - 0.001f;
                        if (height2 < SeaLevel) height2 = SeaLevel - 0.001f;
                        if (height5 < SeaLevel) height5 = SeaLevel - 0.001f;
                        height = height4;
                        ///Y INTERP
                        height += ((y / currentwidth) * (height2 - height4));
                        ///X INTERP
                        height += ((x / currentwidth) * (height5 - height4));
                    }
                    else
                    {
                        height3 = heightMap[index + 3];
                        height2 = heightMap[index + 2];
                        height5 = heightMap[index + 5];
                        if (height3 < SeaLevel) height3 = SeaLevel - 0.001f;
                        if (height2 < SeaLevel) height2 = SeaLevel - 0.001f;
                        if (height5 < SeaLevel) height5 = SeaLevel - 0.001f;
                        height = height3;
                        ///X INTERP
                        height += ((1.0f - (y / currentwidth)) * (height5 - height3));
                        ///Y INTERP
                        height += ((1.0f - (x / currentwidth)) * (height2 - height3));
                    }
                }
                else
                {
                    // Equivalent to y < x with the flipped y, which selects the triangle holding
                    // corner +5 at flipped (w,0).
                    if ((currentwidth - x + y) < currentwidth)
                    {
                        height3 = heightMap[index + 3];
                        height4 = heightMap[index + 4];
                        height5 = heightMap[index + 5];
                        if (height3 < SeaLevel) height3 = SeaLevel - 0.001f;
                        if (height4 < SeaLevel) height4 = SeaLevel - 0.001f;
                        if (height5 < SeaLevel) height5 = SeaLevel - 0.001f;
                        height = height5;
                        ///Y INTERP
                        height += ((y / currentwidth) * (height3 - height5));
                        ///X INTERP
                        height += ((1.0f - (x / currentwidth)) * (height4 - height5));
                    }
                    else
                    {
                        height3 = heightMap[index + 3];
                        height4 = heightMap[index + 4];
                        height2 = heightMap[index + 2];
                        if (height3 < SeaLevel) height3 = SeaLevel - 0.001f;
                        if (height4 < SeaLevel) height4 = SeaLevel - 0.001f;
                        if (height2 < SeaLevel) height2 = SeaLevel - 0.001f;
                        height = height2;
                        ///Y INTERP
                        height += ((1.0f - (y / currentwidth)) * (height4 - height2));
                        ///X INTERP
                        height += ((x / currentwidth) * (height3 - height2));
                    }
                }
                return height;
            }
        }

        /// <summary>
        /// Uses the same tree walk and triangle choice as CalcHeight, then takes the cross product
        /// of two edge vectors of the chosen triangle. Local x maps to X, height to Y, and flipped
        /// local y to negative Z. Corner heights are used as stored, without the sea-level clamp.
        /// </summary>
        public Vector3 CalcNormal(ref float[] heightMap, int index, float x, float y, float currentwidth)
        {
            if (heightMap[index] == 1.0f)
            {
                if (x > currentwidth / 2.0f)
                {
                    if (y > currentwidth / 2.0f)
                    {
                        return this.CalcNormal(ref heightMap, (index + Convert.ToInt32(heightMap[index + 4])), x - currentwidth / 2.0f, y - currentwidth / 2.0f, currentwidth / 2.0f);
                    }
                    else return this.CalcNormal(ref heightMap, (index + Convert.ToInt32(heightMap[index + 2])), x - currentwidth / 2.0f, y, currentwidth / 2.0f);
                }
                else
                {
                    if (y > currentwidth / 2.0f)
                    {
                        return this.CalcNormal(ref heightMap, (index + Convert.ToInt32(heightMap[index + 3])), x, y - currentwidth / 2.0f, currentwidth / 2.0f);
                    }
                    else return this.CalcNormal(ref heightMap, (index + Convert.ToInt32(heightMap[index + 1])), x, y, currentwidth / 2.0f);
                }
            }
            else
            {
                Vector3 normal = new Vector3();
                y = currentwidth - y;
                Vector3 vec1, vec2;
                if (heightMap[index + 1] == 0.0f)
                {
                    if ((x + y) < currentwidth)
                    {
                        // These edges run from corner +4 to +5 along x and from +4 to +2 along
                        // flipped y. Their cross product is (−w·(h5−h4), w², w·(h2−h4)), so Y is
                        // w² and the normal points up.
                        vec1 = new Vector3(currentwidth, heightMap[index + 5] - heightMap[index + 4], 0);
                        vec2 = new Vector3(0, heightMap[index + 2] - heightMap[index + 4], -currentwidth);
                        normal = Vector3.Cross(vec1, vec2);
                    }
                    else
                    {

                        vec1 = new Vector3(-currentwidth, heightMap[index + 2] - heightMap[index + 3], 0);
                        vec2 = new Vector3(0, heightMap[index + 5] - heightMap[index + 3], currentwidth);
                        normal = Vector3.Cross(vec1, vec2);
                    }
                }
                else
                {
                    if ((currentwidth - x + y) < currentwidth)
                    {
                        vec1 = new Vector3(-currentwidth, heightMap[index + 4] - heightMap[index + 5], 0);
                        vec2 = new Vector3(0, heightMap[index + 3] - heightMap[index + 5], -currentwidth);
                        // In both triangles of this diagonal the cross product takes vec2 first.
                        // With these edge directions, that order keeps the Y component at +w², as
                        // in the other cases.
                        normal = Vector3.Cross(vec2, vec1);
                    }
                    else
                    {
                        vec1 = new Vector3(+currentwidth, heightMap[index + 3] - heightMap[index + 2], 0);
                        vec2 = new Vector3(0, heightMap[index + 4] - heightMap[index + 2], currentwidth);
                        normal = Vector3.Cross(vec2, vec1);
                    }
                }
                // Scaling heights by 1/4 scales the normal's X and Z by 1/4. Multiplying Y by 4
                // gives the same direction after normalizing, so the result is the normal of the
                // surface GetHeight reports.
                normal.Y *= 4;
                return Vector3.Normalize(normal);
            }
        }
        /// <summary>
        /// Needs LoadData to have run first. Issues up to five indexed triangle-list draws from the
        /// same buffers: the body range for currentLevel, then one seam range per side, chosen by
        /// currentLevel and that neighbour's level. Ranges with a count of 0 are skipped, and
        /// nothing is drawn while cellInSight is false.
        /// </summary>
        public void Draw(GraphicsDevice device)
        {
            if (cellInSight)
            {
                device.SetVertexBuffer(vertexbuffer);
                device.Indices = indexBuffer;
                // Counts are stored in indices, so dividing by 3 gives triangles; for example, 600
                // indices draw 200 triangles from the stored start index.
                if (indicesCOUNT_BASE[currentLevel] > 0)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numberVertices, indicesSTART_BASE[currentLevel], indicesCOUNT_BASE[currentLevel] / 3);
                }
                // Side indices 0 to 3 follow the same up, right, down, left order as
                // SetNeighbourLevel.
                if (indicesCOUNT_BORDER[0][currentLevel][currentNeighbourLevelUP] > 0)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numberVertices, indicesSTART_BORDER[0][currentLevel][currentNeighbourLevelUP], indicesCOUNT_BORDER[0][currentLevel][currentNeighbourLevelUP] / 3);
                }
                if (indicesCOUNT_BORDER[1][currentLevel][currentNeighbourLevelRIGHT] > 0)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numberVertices, indicesSTART_BORDER[1][currentLevel][currentNeighbourLevelRIGHT], indicesCOUNT_BORDER[1][currentLevel][currentNeighbourLevelRIGHT] / 3);
                }
                if (indicesCOUNT_BORDER[2][currentLevel][currentNeighbourLevelDOWN] > 0)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numberVertices, indicesSTART_BORDER[2][currentLevel][currentNeighbourLevelDOWN], indicesCOUNT_BORDER[2][currentLevel][currentNeighbourLevelDOWN] / 3);
                }
                if (indicesCOUNT_BORDER[3][currentLevel][currentNeighbourLevelLEFT] > 0)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numberVertices, indicesSTART_BORDER[3][currentLevel][currentNeighbourLevelLEFT], indicesCOUNT_BORDER[3][currentLevel][currentNeighbourLevelLEFT] / 3);
                }
            }
        }
    }
}
