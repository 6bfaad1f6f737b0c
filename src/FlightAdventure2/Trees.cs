/*
 * Streams billboard trees around the camera from packed data. Each tree is one 32-bit word in a
 * TreeInfo row per data quad, and these words are unpacked on demand into one of 16 ring-slot
 * vertex buffers. Update maps the camera to a world quad, queues missing nearby quads and moves
 * the front entry one state per call. It hands decoding to a background thread through
 * DecodeX/DecodeY, DecoderThreadDoNewWork and decodingDone, with newTreePositions serving as both
 * staging array and lock. Init must come before loading, Update and LoadContent. Draw renders the
 * slots SetVisibleQuadsAround flagged, and CheckTreeCollision tests the aircraft against nearby
 * packed trees.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Threading;

namespace FlightAdventure2
{
    /// <summary>
    /// Covers every tree stage in one class: packing image and terrain samples, streaming,
    /// visibility, collision and drawing. Each instance creates its own decoder thread.
    /// </summary>
    class Trees
    {
        #region global_variables
        public Matrix world;
        private GraphicsDevice device;

        // vertices
        private DynamicVertexBuffer[] vertexbuffer;
        private DynamicVertexBuffer vertexbuffer2;

        // indices
        private IndexBuffer indexBuffer;
        private IndexBuffer indexBuffer2;
       

        /// <summary>
        /// One draw flag per ring slot, indexed x + y·QuadCountArray in ring coordinates.
        /// SetVisibleQuadsAround clears and rebuilds all 16 on every Update, and Draw reads them.
        /// </summary>
        public bool[] showTreePositions;
        private float[] randoms;

        // indices of the trees closest to the aircraft (collision)
        private int[] treeCollCheckIndices;

        //decodingthread
        private System.Threading.Thread DecoderThread;
        /// <summary>
        /// Processor list handed to SetProcessorAffinity at the start of the decoder loop. It is
        /// filled in the constructor before the thread starts.
        /// </summary>
        private int[] threadAffinity;


        //loadingthread
        public volatile bool newLoadingValueAvailable = false;
        /// <summary>
        /// Raised once LoadTrees has read all eight files, as newLoadingValueAvailable above is
        /// raised after each file. Nothing in this class lowers either flag. Both are volatile so a
        /// thread other than the loader sees the writes.
        /// </summary>
        public volatile bool treesLoadingFinished = false;
        #endregion

        #region variables
        /// <summary>
        /// Number of ring slots flagged by the last SetVisibleQuadsAround call, from 0 to 9, since
        /// only the camera quad and its eight neighbours are tested.
        /// </summary>
        public int visibleQuadCount = 0;
        public Model model = null;
        public Vector3 position = Vector3.Zero;
        public Vector3 rotation = Vector3.Zero;
        public float scale = 1.0f;
        public Effect effect = null;

        public Texture2D texture = null;
        
        public Texture2D texSpritePositions = null;
        /// <summary>
        /// Staging array for one world quad, with four vertices per tree (160000 at QuadWidth 200).
        /// The decoder thread fills it and Update uploads it, each only while holding the monitor
        /// on this array, so the reference must not be replaced after Init.
        /// </summary>
        private volatile TreeVertex[] newTreePositions = null;
        private TreeVertex[] newTreePositions2 = null;

        /// <summary>
        /// One row per loaded data quad, each of QuadWidth²·4 words. A data quad covers 2x2 world
        /// quads, stored as four consecutive blocks of QuadWidth² packed trees in the order (0,0),
        /// (1,0), (0,1), (1,1). Each word holds offsetX in bits 28–31, offsetZ 24–27, size 20–23,
        /// normal X 16–19, normal Z 12–15 and scaled height 0–11.
        /// </summary>
        public uint[][] TreeInfo = null;
        /// <summary>
        /// Lookup table of triples (data quad X, data quad Y, TreeInfo row). Init fills every entry
        /// with 999, which GetDataQuadIndex returns to mean that no triple matched.
        /// </summary>
        public int[] TreeInfoIndex = null;
        /// <summary>
        /// Next free slot in TreeInfoIndex. Each registered data quad advances it by 3, so 80 data
        /// quads fill all 240 entries.
        /// </summary>
        public int CurrentTreeInfoIndexPointer = 0;
        /// <summary>
        /// Next free TreeInfo row, advanced by 1 per data quad. It must stay in step with the index
        /// pointer above, because each triple records this row number.
        /// </summary>
        public int CurrentTreeInfoPointer = 0;
        
        /// <summary>
        /// A 4x4 ring of quad slots indexed [y][x] by global quad coordinates modulo
        /// QuadCountArray. World quads 1 and 5 on the same axis therefore share a slot, and only
        /// one of them can be resident at a time.
        /// </summary>
        public TreeQuad[][] treeQuads = null;
        /// <summary>
        /// Fixed 100-entry work queue of global quad coordinates. Entry 0 is the one Update is
        /// working on, and treeQuadPrioQueuePointer holds the index of the last used entry, or −1
        /// when the queue is empty.
        /// </summary>
        private Point[] treeQuadPrioQueue = new Point[100];
        private int treeQuadPrioQueuePointer = -1;

        /// <summary>
        /// Returned by GetTreeQuad for coordinates outside the 32x32 grid. Its dummy flag lets
        /// callers skip it and lets Update drop such queue entries.
        /// </summary>
        private TreeQuad DummyQuad = null;
        private int randomIndex = 0;


        /// <summary>
        /// Capacity of TreeInfo in data quads. TreeInfoIndex holds three ints for each one.
        /// </summary>
        public int DataQuadCount = 80;
        /// <summary>
        /// Trees per world-quad side, one per source pixel: 200x200 = 40000 trees and 160000
        /// vertices per world quad.
        /// </summary>
        public int QuadWidth = 200; //data array size
        /// <summary>
        /// World units per quad side, equal to QuadWidth times the 1.28 cell spacing used when
        /// packing and decoding (200 × 1.28 = 256).
        /// </summary>
        public int QuadWidthDisplay = 256; //display size
        /// <summary>
        /// World quads per axis. GetTreeQuad returns DummyQuad outside 0..31.
        /// </summary>
        public int QuadCountGlobal = 32;
        /// <summary>
        /// Ring slots per axis, giving 16 resident world quads and 16 vertex buffers.
        /// </summary>
        public int QuadCountArray = 4;

        /// <summary>
        /// Camera quad computed by the last Update call.
        /// </summary>
        public int xQuadGlobal;
        public int yQuadGlobal;
        /// <summary>
        /// Aircraft quad computed by the last CheckTreeCollision call.
        /// </summary>
        public int planeXQuadGlobal;
        public int planeYQuadGlobal;

        // decodingthread
        private volatile bool decodingDone = false;
        private volatile bool threadCreated = false;
        private Object thisLock = new Object();

        //memory
        private Boolean memoryAllocated = false;

        /// <summary>
        /// Counts the cells with a nonzero size that CreateCompressedData has packed. Nothing here
        /// resets it, so repeated calls accumulate.
        /// </summary>
        public int TreeCount = 0;
        public float xCorr = 0.0f; // correction with trees (sideslip)

        // decoding
        private int DecodeX = 0;
        /// <summary>
        /// Together with DecodeX above, names the target world quad for the decoder thread. Update
        /// writes both before raising DecoderThreadDoNewWork.
        /// </summary>
        private int DecodeY = 0;
        /// <summary>
        /// Vertex buffer slot of the last decode. The decoder thread writes it, and Update reads it
        /// when it uploads newTreePositions.
        /// </summary>
        private int currentVertexBufferIndex = 0;
        /// <summary>
        /// Handshake flag: Update sets it to start a decode, and the decoder thread clears it once
        /// it holds the lock.
        /// </summary>
        private volatile bool DecoderThreadDoNewWork = false;

        #endregion

        /// <summary>
        /// Starts the decoder thread at once. It is a background thread, so it does not keep the
        /// process alive. It touches newTreePositions only after Update raises
        /// DecoderThreadDoNewWork, so Init must allocate that array before the first Update.
        /// </summary>
        public Trees()
        { 
	        // affinity mask
	        threadAffinity = new int[1];
	        threadAffinity[0] = 3;

            DecoderThread = new System.Threading.Thread(DecodeQuad);
            DecoderThread.IsBackground = true;
            DecoderThread.Start();
            treeCollCheckIndices = new int[4];
        }
        

        #region Initialization Methods
        /// <summary>
        /// Allocates the ring, the 16 vertex buffers and the TreeInfo table once. On every call it
        /// then empties the data quad index, rewinds both pointers, resets vertex contents and
        /// hides all slots. Data loaded before a repeated Init is forgotten, and its rows are
        /// reused by the next loads.
        /// </summary>
        public void Init(GraphicsDevice Device)
        {
            device = Device;

            // Allocation happens only on the first Init; later calls reuse the same arrays and
            // device buffers.
            if (!memoryAllocated)
            {
                treeQuads = new TreeQuad[QuadCountArray][];
                newTreePositions = new TreeVertex[QuadWidth * QuadWidth * 4];
                newTreePositions2 = new TreeVertex[4];

                vertexbuffer = new DynamicVertexBuffer[(QuadCountArray * QuadCountArray)];
                showTreePositions = new bool[(QuadCountArray * QuadCountArray)];
                int QuadWidthSquare = QuadWidth * QuadWidth;

                for (int xx = 0; xx < QuadCountArray; xx++)
                {
                    treeQuads[xx] = new TreeQuad[QuadCountArray];
                    for (int yy = 0; yy < QuadCountArray; yy++)
                    {
                        treeQuads[xx][yy] = new TreeQuad();

                        // Each slot buffer holds a full world quad, 4 vertices for each of the
                        // QuadWidth² trees. Slot index yy + xx·4 for treeQuads[xx][yy] equals x +
                        // y·4 for treeQuads[y][x], the mapping that GetTreeQuadIndex and
                        // DecodeQuad use.
                        vertexbuffer[yy + xx * QuadCountArray] = new DynamicVertexBuffer(device, TreeVertex.VertexDeclaration, QuadWidthSquare * 4, BufferUsage.WriteOnly);
                        showTreePositions[yy + xx * QuadCountArray] = false;
                    }
                }
                DummyQuad = new TreeQuad();
                DummyQuad.dummy = true;

                TreeInfo = new uint[DataQuadCount][];
                for (int i = 0; i < DataQuadCount; i++)
                {
                    // Total table size is DataQuadCount × QuadWidth² × 4 = 80 × 160000 uints.
                    TreeInfo[i] = new uint[QuadWidthSquare * 4];
                }
                memoryAllocated = true;
            }
            // Rebuilt on every Init. The value 999 marks a triple as unused.
            TreeInfoIndex = new int[DataQuadCount * 3];
            for (int i = 0; i < DataQuadCount * 3; i++)
            {
                TreeInfoIndex[i] = 999;
            }
            CurrentTreeInfoIndexPointer = 0;
            CurrentTreeInfoPointer = 0;
            
            // Must follow the allocation above, because it writes through newTreePositions and
            // every vertex buffer.
            ResetTreeVertexBuffers();
            ResetTreeQuadReadiness();

            // randoms.
            Random Rand = new Random();
            randoms = new float[256];
            for (int i = 0; i < 256; i++)
            {
                randoms[i] = Convert.ToSingle(Rand.NextDouble() * 2 - 1);
            }
            randomIndex = 0;    
        }
        /// <summary>
        /// Loads the shader and sprite texture and builds the shared index buffer. It needs Init
        /// first, because the buffers are created on the device stored there.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            effect = content.Load<Effect>("Effects\\AircraftShader");
            texture = content.Load<Texture2D>("Landscape\\BaumArray_Square_Rotation_25_4");
            effect.CurrentTechnique = effect.Techniques["PointSprite"];

            //indices
            uint[] indices = new uint[(QuadWidth * QuadWidth) * 6];
            // Each tree i uses vertices 4i..4i+3 as two triangles, (4i,4i+1,4i+2) and
            // (4i,4i+2,4i+3); for i = 1 that is 4,5,6,4,6,7. One index buffer serves every slot,
            // since all slots share this vertex layout.
            for (int i = 0; i < (QuadWidth * QuadWidth); i++)
            {
                indices[i * 6] = (uint)(i * 4);
                indices[i * 6 + 1] = (uint)(i * 4 + 1);
                indices[i * 6 + 2] = (uint)(i * 4 + 2);
                indices[i * 6 + 3] = (uint)(i * 4);
                indices[i * 6 + 4] = (uint)(i * 4 + 2);
                indices[i * 6 + 5] = (uint)(i * 4 + 3);
            }
            // 32-bit indices are needed because vertex numbers reach 159999, beyond the 16-bit
            // limit of 65535.
            indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            uint[] indices2 = new uint[6];
            for (int i = 0; i < 1; i++)
            {
                indices2[i * 6] = (uint)(i * 4);
                indices2[i * 6 + 1] = (uint)(i * 4 + 1);
                indices2[i * 6 + 2] = (uint)(i * 4 + 2);
                indices2[i * 6 + 3] = (uint)(i * 4);
                indices2[i * 6 + 4] = (uint)(i * 4 + 2);
                indices2[i * 6 + 5] = (uint)(i * 4 + 3);
            }
            indexBuffer2 = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices2.Length, BufferUsage.WriteOnly);
            indexBuffer2.SetData(indices2);

        }
      
        /// <summary>
        /// Writes fresh vertices into the staging array with only their corner bytes set: (0,0),
        /// (2,0), (2,2) and (0,2) in the X and Y bytes. It uploads that array to every slot buffer
        /// and hides all slots. DecodeQuad keeps these low 16 bits and overwrites only position and
        /// the upper Corner bytes, so the corner pattern written here persists through every
        /// decode.
        /// </summary>
        public void ResetTreeVertexBuffers()
        {
            Random rand = new Random();
            
            for (int i = 0; i < QuadWidth * QuadWidth; i++)
            {
                newTreePositions[i * 4] = new TreeVertex();
                newTreePositions[i * 4 + 1] = new TreeVertex();
                newTreePositions[i * 4 + 2] = new TreeVertex();
                newTreePositions[i * 4 + 3] = new TreeVertex();

                Boolean tree = false;

                    newTreePositions[i * 4].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(0, 0, 0, 0);
                    newTreePositions[i * 4 + 1].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(2, 0, 0, 0);
                    newTreePositions[i * 4 + 2].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(2, 2, 0, 0);
                    newTreePositions[i * 4 + 3].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(0, 2, 0, 0);


            }
            for (int xx = 0; xx < QuadCountArray; xx++)
            {
                for (int yy = 0; yy < QuadCountArray; yy++)
                {
                    vertexbuffer[yy + xx * QuadCountArray].SetData(newTreePositions);
                    showTreePositions[yy + xx * QuadCountArray] = false;
                }
            }
        }
        /// <summary>
        /// Resets every ring slot and hides it. Callers need the treeQuads array that Init
        /// allocates.
        /// </summary>
        private void ResetTreeQuadReadiness()
        {
            for (int wqX = 0; wqX < QuadCountArray; wqX++)
            {
                for (int wqY = 0; wqY < QuadCountArray; wqY++)
                {
                    treeQuads[wqX][wqY].Reset();
                    showTreePositions[wqY + wqX * QuadCountArray] = false;
                }
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Scans the index triples for the first one matching (x, y) and returns its TreeInfo row,
        /// or 999 when none matches. Example: after (10, 8) is registered as the first data quad,
        /// GetDataQuadIndex(10, 8) matches triple 0 and returns row 0.
        /// </summary>
        private int GetDataQuadIndex(int x, int y)
        {
            int DataQuadIndex = 999;

            for (int i = 0; i < (TreeInfoIndex.Length) && (DataQuadIndex == 999); i += 3)
            {
                if (TreeInfoIndex[i] == x)
                {
                    if (TreeInfoIndex[i + 1] == y)
                    {
                        DataQuadIndex = TreeInfoIndex[i + 2];
                    }
                }
            }
            return DataQuadIndex;
        }
        /// <summary>
        /// Maps a global quad coordinate to its ring slot, or to DummyQuad outside 0..31 on either
        /// axis. Example: (5, 30) gives treeQuads[2][1], since 5 % 4 = 1 and 30 % 4 = 2. The range
        /// checks come first, so the modulo never sees a negative value.
        /// </summary>
        private TreeQuad GetTreeQuad(int globalX, int globalY)
        {
            if (globalX < 0) { return DummyQuad; }
            if (globalX > (QuadCountGlobal - 1)) { return DummyQuad; }
            if (globalY < 0) { return DummyQuad; }
            if (globalY > (QuadCountGlobal - 1)) { return DummyQuad; }

            int x = globalX % QuadCountArray;
            int y = globalY % QuadCountArray;
            return treeQuads[y][x];
        }
        /// <summary>
        /// Flat slot index x + y·4 for the same modulo mapping, used for showTreePositions. For
        /// example, (5, 30) gives 1 + 2·4 = 9. It does no range check, and SetVisibleQuadsAround
        /// calls it only after confirming the quad is not the dummy.
        /// </summary>
        private int GetTreeQuadIndex(int globalX, int globalY)
        {
            int x = globalX % QuadCountArray;
            int y = globalY % QuadCountArray;
            return x + y * QuadCountArray;
        }
        #endregion


        #region Decoding/compressing Methods
        /// <summary>
        /// Builds one TreeInfo row from a 2x2-quad region of a vegetation image and the terrain,
        /// registering the data quad in TreeInfoIndex first. The image is read as four 200x200
        /// blocks. For each pixel it draws random sub-cell offsets, samples terrain height and
        /// normal at the offset point, and packs everything into one word. Block order, yy outer
        /// and xx inner, matches the offset (dataX + dataY·2)·QuadWidth² that the decoder uses.
        /// </summary>
        public void CreateCompressedData(ref Texture2D image, int DataQuadX, int DataQuadY, ref Terrain terrain)
        {
            Random Rand = new Random();
            

            int CurrentTree = 0;
            TreeInfoIndex[CurrentTreeInfoIndexPointer] = DataQuadX;
            CurrentTreeInfoIndexPointer++;
            TreeInfoIndex[CurrentTreeInfoIndexPointer] = DataQuadY;
            CurrentTreeInfoIndexPointer++;
            TreeInfoIndex[CurrentTreeInfoIndexPointer] = CurrentTreeInfoPointer;
            CurrentTreeInfoIndexPointer++;

            for (int yy = 0; yy < 2; yy++)
            {
                for (int xx = 0; xx < 2; xx++)
                {

                    // The rectangle below starts at column imageTopLeftY = xx·200 and row
                    // imageTopLeftX = yy·200, so block (xx, yy) comes from image column xx and row
                    // yy.
                    int imageTopLeftX = yy * QuadWidth;
                    int imageTopLeftY = xx * QuadWidth;


                    // Grid cell of the block's top-left tree. For data quad (10, 8) and block xx =
                    // 1, yy = 0: worldX = 21·200 = 4200 and worldY = 16·200 = 3200.
                    int worldX = ((DataQuadX * 2) + xx) * QuadWidth;
                    int worldY = ((DataQuadY * 2) + yy) * QuadWidth;

                    Color[] imageData = new Color[(QuadWidth) * (QuadWidth)];
                    image.GetData(0, new Rectangle(imageTopLeftY, imageTopLeftX, QuadWidth, QuadWidth), imageData, 0, QuadWidth * QuadWidth);

                    int[] counters = new int[((int)1.15f) * 20];

                    for (int y = 0; y < QuadWidth; y++)
                    {
                        for (int x = 0; x < QuadWidth; x++)
                        {
                            #region treeinfo
                            // vegetationstruktur : seitliche verschiebung  x+y (2*4bit)
                            //                      z-offset                (12bit)


                            int iii = x + y * (QuadWidth);

                            // Converts grid cells to world units at 1.28 per cell. Z is then
                            // shifted by 8192 = 32 quads × 256, matching baseY = (wqY −
                            // 32)·QuadWidth in the decoder.
                            float trueX = worldX + x;
                            trueX *= 1.28f;

                            float trueZ = worldY + y;
                            trueZ *= 1.28f;
                            trueZ -= 8192.0f;

                            // Random sub-cell offsets, rounded to 0..15 so that each fits a 4-bit
                            // field.
                            uint xx1 = Convert.ToUInt32(Convert.ToSingle(Rand.NextDouble() * 15.0));
                            uint yy1 = Convert.ToUInt32(Convert.ToSingle(Rand.NextDouble() * 15.0));

                            // 12bit absolute height
                            float tH = terrain.GetHeight(trueX + Convert.ToSingle(xx1) * 0.06f, trueZ + Convert.ToSingle(yy1) * 0.06f);
                            // Height is stored in 1/20 units. After the 12-bit mask below, heights
                            // from about 204.8 upward wrap around. A scaled height that rounds
                            // below zero makes Convert.ToUInt32 throw OverflowException.
                            tH *= 20;

                            // Normal X and Z are clamped to [−0.8, 0.7] so that n·10 + 8 rounds
                            // into 0..15: −0.8 gives 0 and 0.7 gives 15.
                            Vector3 tNormal = terrain.GetNormal(trueX + Convert.ToSingle(xx1) * 0.06f, trueZ + Convert.ToSingle(yy1) * 0.06f);
                            if (tNormal.X > 0.7f)
                            {
                                tNormal.X = 0.7f;
                            }
                            if (tNormal.X < -0.8f)
                            {
                                tNormal.X = -0.8f;
                            }
                            if (tNormal.Z > 0.7f)
                            {
                                tNormal.Z = 0.7f;
                            }
                            if (tNormal.Z < -0.8f)
                            {
                                tNormal.Z = -0.8f;
                            }

                            uint tmp = 0;

                            // Each field is OR-ed into the low bits and then shifted up by the
                            // width of the next field, so the first field written ends up in the
                            // top bits.
                            tmp |= xx1; //4bit xoffset
                            tmp = (tmp << 4);

                            tmp |= yy1; //4bit yoffset
                            tmp = (tmp << 4);

                            uint tmp2 = 0;

                            // Size comes from the green channel, each later test overriding the
                            // earlier one: G 51..100 → 8, 101..120 → 11, 121..150 → 13, above 150
                            // → 15, otherwise 0. Every nonzero size has bit 3 set.
                            if (imageData[x + y * (QuadWidth)].G > 50)
                            {
                                tmp2 = 8;
                            }
                            if (imageData[x + y * (QuadWidth)].G > 100)
                            {
                                tmp2 = 11;
                            }
                            if (imageData[x + y * (QuadWidth)].G > 120)
                            {
                                tmp2 = 13;
                            }
                            if (imageData[x + y * (QuadWidth)].G > 150)
                            {
                                tmp2 = 15;
                            }

                            tmp |= tmp2; //4bits size (green)
                            if (tmp2 != 0)
                            {
                                TreeCount++;
                            }

                            tmp = (tmp << 4);

                            //normal 1
                            uint normalInt = Convert.ToUInt32(tNormal.X * 10 + 8);  /// 0-16 
                            counters[normalInt + 2]++;
                            tmp |= normalInt; //4bit
                            tmp = (tmp << 4);


                            //normal 2
                            normalInt = Convert.ToUInt32(tNormal.Z * 10 + 8);  /// 0-16 
                            tmp |= normalInt; //4bit
                            // The 12-bit shift leaves the low bits free for the height field.
                            tmp = (tmp << 12);

                            uint tHint = Convert.ToUInt32(tH);
                            tHint &= 0xFFF;
                            tmp |= tHint;

                            // CurrentTree runs from 0 to 4·QuadWidth² − 1 across the four blocks,
                            // indexing the row in block-major, then row-major, order.
                            TreeInfo[CurrentTreeInfoPointer][CurrentTree] = tmp;

                            #endregion

                            CurrentTree++;
                            
                        }
                    }
                }
            }
            // One row is consumed per data quad. The triple written at the start already points at
            // this row.
            CurrentTreeInfoPointer++;
        }
        /// <summary>
        /// Unpacks one tree of world quad (wqX, wqY) and tests the position against two spheres
        /// stacked on it, returning true if either contains it. TreeIndex must lie within one block
        /// (0..QuadWidth²−1) and the data quad must be loaded; otherwise it returns false. Trees of
        /// size 0 or 8 are skipped.
        /// </summary>
        private bool CheckForTreeCollision(Vector3 camPosition, int wqX, int wqY, int TreeIndex)
        {
            bool ret = false;

            // A data quad covers 2x2 world quads, so halving finds it and the parities pick the
            // block. Example: world quad (21, 17) lies in data quad (10, 8), block 1 + 1·2 = 3.
            int dqX = wqX / 2;
            int dqY = wqY / 2;
            int DataQuadIndex = GetDataQuadIndex(dqX, dqY);

            if (TreeIndex <= ((QuadWidth * QuadWidth) - 1))
            {
                if (DataQuadIndex != 999)
                {
                    int dataX = wqX % 2;
                    int dataY = wqY % 2;
                    int arrayOffset = (dataX + (dataY * 2)) * (QuadWidth * QuadWidth);

                    // Uses the same grid origin and offset scaling as DecodeQuad, so the spheres
                    // line up with the drawn sprite positions.
                    int baseX = wqX * QuadWidth;
                    int baseY = (wqY - 32) * QuadWidth;

                    uint tmp = 0;
                    uint modifiedTreeInfoValue2 = 0;
                    int baseTrueX = 0;
                    int baseTrueZ = 0;
                    float tOffsetX = 0;
                    float tOffsetZ = 0;

                    modifiedTreeInfoValue2 = TreeInfo[DataQuadIndex][arrayOffset + TreeIndex];
                    tmp = modifiedTreeInfoValue2;

                    tmp = tmp >> 20;
                    tmp &= 15;
                    float sizeMult2 = (float)tmp;

                    float sizeMult3 = 1.0f;
                    // Every nonzero size class (8, 11, 13, 15) has bit 3 set, so the divisor is
                    // 2.4 for any tree that reaches the sphere test.
                    if ((tmp & 8) != 0)
                    {
                        sizeMult3 = 2.4f;
                    }

                    if ((sizeMult2 > 0.0f) && (sizeMult2 != 8))
                    {

                        Vector3 tMarker, tMarker2;
                        tMarker = new Vector3();
                        tMarker.X = 0;

                        tmp = modifiedTreeInfoValue2;

                        tmp = tmp >> 28;
                        tmp &= 15; //offsetX
                        baseTrueX = baseX + TreeIndex % QuadWidth;
                        tMarker.X = baseTrueX;
                        tOffsetX = (float)(tmp * 0.06f);
                        tMarker.X += tOffsetX;
                        tMarker.X *= 1.28f;

                        tmp = modifiedTreeInfoValue2;
                        tmp = tmp >> 24;
                        tmp &= 15; //offsetZ
                        baseTrueZ = baseY + TreeIndex / QuadWidth;
                        tMarker.Z = baseTrueZ;
                        tOffsetZ = (float)(tmp * 0.06f);
                        tMarker.Z += tOffsetZ;
                        tMarker.Z *= 1.28f;

                        tmp = modifiedTreeInfoValue2;
                        tmp &= 4095; // abs y value

                        tMarker.Y = (float)tmp;
                        tMarker.Y /= 20;
                        // Worked for size 15 at stored height h: the lower centre is h/20 + (3.0 −
                        // 2.4)/2.4 = h/20 + 0.25. The upper centre, set next, adds 3.0·0.5/2.4 =
                        // 0.625.
                        tMarker.Y = tMarker.Y + (((1.5f + (sizeMult2 / 10.0f)) - 2.4f) / sizeMult3);
                        tMarker2 = tMarker;

                        tMarker.Y = tMarker.Y + ((1.5f + (sizeMult2 / 10.0f)) * 0.5f / sizeMult3);


                        Vector3 tDiff = (tMarker) - camPosition;
                        // For size 15 the upper radius is (1.5 + 15/7)·0.258·1.5/2.4 ≈ 0.587, and
                        // the lower radius below is ≈ 0.820. Larger size values give larger
                        // spheres.
                        float radiusC = (((1.5f + (sizeMult2 / 7.0f)) * 0.258f) * 1.5f) / sizeMult3;
                        if (tDiff.Length() < radiusC)
                        {
                            ret = true;
                        }
                        tDiff = (tMarker2) - camPosition;
                        float radiusD = (((1.5f + (sizeMult2 / 7.0f)) * 0.36f) * 1.5f) / sizeMult3;
                        if (tDiff.Length() < radiusD)
                        {
                            ret = true;
                        }

                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Appends at the back. When all 100 entries are in use, the pointer stays at 99 and the
        /// last entry is overwritten instead.
        /// </summary>
        private void AddToQueue(int x, int y)
        {
            if (treeQuadPrioQueuePointer < 99)
            {
                treeQuadPrioQueuePointer++;
            }
            treeQuadPrioQueue[treeQuadPrioQueuePointer].X = x;
            treeQuadPrioQueue[treeQuadPrioQueuePointer].Y = y;           
        }
        /// <summary>
        /// Drops the front entry by shifting the rest down one place. On an empty queue the loop
        /// does nothing and the pointer stays −1.
        /// </summary>
        private void RemoveQueueElementZero()
        {
            // "aufrücken"
            for (int i = 0; i < treeQuadPrioQueuePointer; i++)
            {
                treeQuadPrioQueue[i].X = treeQuadPrioQueue[i + 1].X;
                treeQuadPrioQueue[i].Y = treeQuadPrioQueue[i + 1].Y;
            }
            if (treeQuadPrioQueuePointer >= 0)
            {
                treeQuadPrioQueuePointer--;
            }
        }
        private Boolean IsSomethingInQueue()
        {
            return (treeQuadPrioQueuePointer >= 0);
        }
        private void ClearQueue()
        {
            treeQuadPrioQueuePointer = -1;
        }
        /// <summary>
        /// Finds the aircraft's quad the same way Update finds the camera's, and gets four tree
        /// indices from that slot's GetClosestTreeIndices. It tests each with CheckForTreeCollision
        /// and returns true if any of them hits.
        /// </summary>
        public Boolean CheckTreeCollision(Vector3 aircraftPosition)
        {
            Boolean coll = false;
            // Example: X = 600, Z = −300 give quad (600 / 256, 31 + (−300 / 256)) = (2, 30).
            // Integer division truncates toward zero, so every Z that rounds into −255..255 lands
            // in row 31.
            planeXQuadGlobal = (Convert.ToInt32(aircraftPosition.X)) / QuadWidthDisplay;
            planeYQuadGlobal = 31 + (Convert.ToInt32(aircraftPosition.Z)) / QuadWidthDisplay;

            TreeQuad tQuad = GetTreeQuad(planeXQuadGlobal, planeYQuadGlobal);
            tQuad.SetPosition(aircraftPosition.X, aircraftPosition.Z);
            // The ref array is reused across calls, and all four entries are tested, whatever
            // values the slot left in them.
            tQuad.GetClosestTreeIndices(aircraftPosition.X, aircraftPosition.Z, planeXQuadGlobal, planeYQuadGlobal, ref treeCollCheckIndices);
            for (int j = 0; j < 4; j++)
            {
                if (CheckForTreeCollision(aircraftPosition, planeXQuadGlobal, planeYQuadGlobal, treeCollCheckIndices[j]))
                {
                    coll = true;
                }
            }
            return coll;
        }
        /// <summary>
        /// Runs once per frame in three stages: queue missing quads around the camera, advance the
        /// front queue entry by one state, then rebuild the visible slot flags. A quad takes
        /// several calls to appear: one to request decoding, one to hand it to the decoder thread,
        /// and at least one more to upload it once decoding is done.
        /// </summary>
        public void Update(ref Camera cam, Vector3 aircraftPosition)
        {
            #region Check for latest request
            xQuadGlobal = (Convert.ToInt32(cam.cameraPosition.X))  / QuadWidthDisplay;
            yQuadGlobal = 31 + (Convert.ToInt32(cam.cameraPosition.Z)) / QuadWidthDisplay;
            // The slot is shared by every world quad congruent modulo 4, so readiness is asked for
            // this exact world position rather than read from the slot's status.
            Boolean isQuadReady = GetTreeQuad(xQuadGlobal, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal);

            #region queue
            // When the camera quad itself is missing, the queue is restarted with it first,
            // followed by any missing neighbours. This is skipped when the front entry is already
            // this quad or is mid-request.
            if (!isQuadReady) // add current position in queue if required
            {
                Boolean currPosIsNull = false;
                if (IsSomethingInQueue())
                {
                    if ((treeQuadPrioQueue[0].X == xQuadGlobal) && (treeQuadPrioQueue[0].Y == yQuadGlobal))
                    {
                        currPosIsNull = true;
                    }
                }
                
                if (!currPosIsNull)
                {
                    Boolean bClear = true;
                    if (IsSomethingInQueue())
                    {
                        TreeQuad tQuad = GetTreeQuad(treeQuadPrioQueue[0].X, treeQuadPrioQueue[0].Y);
                        
                        // Clearing the queue here would drop the entry whose slot is in
                        // requestDecoding or loadingT0. Only the front entry is ever advanced, so
                        // that slot would then have no entry left to finish its upload.
                        if ((tQuad.status == TreeQuadStatus.requestDecoding) || (tQuad.status == TreeQuadStatus.loadingT0))
                        {
                            // do not interrupt active requests!
                            bClear = false;
                        }
                    }
                    if (bClear)
                    {
                        ClearQueue();
                        AddToQueue(xQuadGlobal, yQuadGlobal);
                        // every surrounding tile not ready
                        if (!GetTreeQuad(xQuadGlobal + 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal))
                            AddToQueue(xQuadGlobal + 1, yQuadGlobal);
                        if (!GetTreeQuad(xQuadGlobal + 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal + 1))
                            AddToQueue(xQuadGlobal + 1, yQuadGlobal + 1);
                        if (!GetTreeQuad(xQuadGlobal, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal + 1))
                            AddToQueue(xQuadGlobal, yQuadGlobal + 1);
                        if (!GetTreeQuad(xQuadGlobal - 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal + 1))
                            AddToQueue(xQuadGlobal - 1, yQuadGlobal + 1);
                        if (!GetTreeQuad(xQuadGlobal - 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal))
                            AddToQueue(xQuadGlobal - 1, yQuadGlobal);
                        if (!GetTreeQuad(xQuadGlobal - 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal - 1))
                            AddToQueue(xQuadGlobal - 1, yQuadGlobal - 1);
                        if (!GetTreeQuad(xQuadGlobal, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal - 1))
                            AddToQueue(xQuadGlobal, yQuadGlobal - 1);
                        if (!GetTreeQuad(xQuadGlobal + 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal - 1))
                            AddToQueue(xQuadGlobal + 1, yQuadGlobal - 1);
                    }
                }
                
            }
            

            // With the camera quad resident, missing neighbours are appended without disturbing
            // the queue, and IsInPrioList keeps duplicates out.
            if (isQuadReady) // current position in queue not neccessary. add surrounding quaddata if needed
            {
                if (!GetTreeQuad(xQuadGlobal + 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal))
                    if (!IsInPrioList(xQuadGlobal + 1, yQuadGlobal)) AddToQueue(xQuadGlobal + 1, yQuadGlobal);
                if (!GetTreeQuad(xQuadGlobal + 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal + 1))
                    if (!IsInPrioList(xQuadGlobal + 1, yQuadGlobal + 1)) AddToQueue(xQuadGlobal + 1, yQuadGlobal + 1);
                if (!GetTreeQuad(xQuadGlobal, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal + 1))
                    if (!IsInPrioList(xQuadGlobal, yQuadGlobal + 1)) AddToQueue(xQuadGlobal, yQuadGlobal + 1);
                if (!GetTreeQuad(xQuadGlobal - 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal + 1))
                    if (!IsInPrioList(xQuadGlobal - 1, yQuadGlobal + 1)) AddToQueue(xQuadGlobal - 1, yQuadGlobal + 1);
                if (!GetTreeQuad(xQuadGlobal - 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal))
                    if (!IsInPrioList(xQuadGlobal - 1, yQuadGlobal)) AddToQueue(xQuadGlobal - 1, yQuadGlobal);
                if (!GetTreeQuad(xQuadGlobal - 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal - 1))
                    if (!IsInPrioList(xQuadGlobal - 1, yQuadGlobal - 1)) AddToQueue(xQuadGlobal - 1, yQuadGlobal - 1);
                if (!GetTreeQuad(xQuadGlobal, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal - 1))
                    if (!IsInPrioList(xQuadGlobal, yQuadGlobal - 1)) AddToQueue(xQuadGlobal, yQuadGlobal - 1);
                if (!GetTreeQuad(xQuadGlobal + 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal - 1))
                    if (!IsInPrioList(xQuadGlobal + 1, yQuadGlobal - 1)) AddToQueue(xQuadGlobal + 1, yQuadGlobal - 1);

                // prefetch the tiles two steps away in the direction the camera is heading
                TreeQuad currentQuad = GetTreeQuad(xQuadGlobal, yQuadGlobal);
                TreeQuad nextQuad = null;
                // The right, left, down and up flags read below come from the slot after
                // SetPosition has been given the camera position. For each flag that is set, the
                // three quads two steps away on that side are queued.
                currentQuad.SetPosition(cam.cameraPosition.X, cam.cameraPosition.Z);
                if (currentQuad.right)
                {
                    if (!IsInPrioList(xQuadGlobal + 2, yQuadGlobal))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal + 2, yQuadGlobal);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal + 2, yQuadGlobal))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal + 2, yQuadGlobal))
                                {
                                    AddToQueue(xQuadGlobal + 2, yQuadGlobal);
                                    // Marking the slot notReady stops it from being drawn, since
                                    // SetVisibleQuadsAround shows only ready slots. It also makes
                                    // the processing stage retarget the slot when its entry
                                    // reaches the front.
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal + 2, yQuadGlobal - 1))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal + 2, yQuadGlobal - 1);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal + 2, yQuadGlobal - 1))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal + 2, yQuadGlobal - 1))
                                {
                                    AddToQueue(xQuadGlobal + 2, yQuadGlobal - 1);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal + 2, yQuadGlobal + 1))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal + 2, yQuadGlobal + 1);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal + 2, yQuadGlobal + 1))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal + 2, yQuadGlobal + 1))
                                {
                                    AddToQueue(xQuadGlobal + 2, yQuadGlobal + 1);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                }
                if (currentQuad.left)
                {
                    if (!IsInPrioList(xQuadGlobal - 2, yQuadGlobal))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal - 2, yQuadGlobal);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal - 2, yQuadGlobal))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal - 2, yQuadGlobal))
                                {
                                    AddToQueue(xQuadGlobal - 2, yQuadGlobal);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal - 2, yQuadGlobal - 1))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal - 2, yQuadGlobal - 1);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal - 2, yQuadGlobal - 1))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal - 2, yQuadGlobal - 1))
                                {
                                    AddToQueue(xQuadGlobal - 2, yQuadGlobal - 1);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal - 2, yQuadGlobal + 1))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal - 2, yQuadGlobal + 1);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal - 2, yQuadGlobal + 1))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal - 2, yQuadGlobal + 1))
                                {
                                    AddToQueue(xQuadGlobal - 2, yQuadGlobal + 1);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                }
                if (currentQuad.down)
                {
                    if (!IsInPrioList(xQuadGlobal, yQuadGlobal + 2))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal, yQuadGlobal + 2);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal + 2))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal, yQuadGlobal + 2))
                                {
                                    AddToQueue(xQuadGlobal, yQuadGlobal + 2);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal - 1, yQuadGlobal + 2))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal - 1, yQuadGlobal + 2);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal + 2))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal - 1, yQuadGlobal + 2))
                                {
                                    AddToQueue(xQuadGlobal - 1, yQuadGlobal + 2);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal + 1, yQuadGlobal + 2))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal + 1, yQuadGlobal + 2);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal + 2))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal + 1, yQuadGlobal + 2))
                                {
                                    AddToQueue(xQuadGlobal + 1, yQuadGlobal + 2);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                }
                if (currentQuad.up)
                {
                    if (!IsInPrioList(xQuadGlobal, yQuadGlobal - 2))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal, yQuadGlobal - 2);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal - 2))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal, yQuadGlobal - 2))
                                {
                                    AddToQueue(xQuadGlobal, yQuadGlobal - 2);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal - 1, yQuadGlobal - 2))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal - 1, yQuadGlobal - 2);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal - 2))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal - 1, yQuadGlobal - 2))
                                {
                                    AddToQueue(xQuadGlobal - 1, yQuadGlobal - 2);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                    if (!IsInPrioList(xQuadGlobal + 1, yQuadGlobal - 2))
                    {
                        nextQuad = GetTreeQuad(xQuadGlobal + 1, yQuadGlobal - 2);
                        if (!nextQuad.dummy)
                            if (!nextQuad.IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal - 2))
                                if (!nextQuad.IsQuadAtThisPositionLoading(xQuadGlobal + 1, yQuadGlobal - 2))
                                {
                                    AddToQueue(xQuadGlobal + 1, yQuadGlobal - 2);
                                    nextQuad.status = TreeQuadStatus.notReady;
                                }
                    }
                }
            }
            #endregion

            #endregion

            #region Bearbeitung

            // Only entry 0 advances, by at most one state per call; later entries wait their turn.
            if (IsSomethingInQueue())
            {
                TreeQuad currentTreeQuad = GetTreeQuad(treeQuadPrioQueue[0].X, treeQuadPrioQueue[0].Y);
                // Dummy entries (off-grid coordinates) are dropped together with any dummies
                // directly behind them, so the next real entry is at the front on the following
                // call.
                if (currentTreeQuad.dummy)
                {
                    RemoveQueueElementZero();
                    Boolean cont = true;
                    while (cont)
                    {
                        if (IsSomethingInQueue())
                        {
                            if (GetTreeQuad(treeQuadPrioQueue[0].X, treeQuadPrioQueue[0].Y).dummy)
                            {
                                RemoveQueueElementZero();
                            }
                            else
                            {
                                cont = false;
                            }
                        }
                        else
                        {
                            cont = false;
                        }
                    }
                }
                else
                {
                    switch (currentTreeQuad.status)
                    {
                        // A ready slot that holds a different world quad sharing it modulo 4 is
                        // retargeted and requested again. If it already holds the queued quad,
                        // this call changes nothing.
                        case TreeQuadStatus.ready:
                            // there might have been another position in the queue prior!
                            if ((currentTreeQuad.WorldQuadX != treeQuadPrioQueue[0].X) || (currentTreeQuad.WorldQuadY != treeQuadPrioQueue[0].Y))
                            {
                                currentTreeQuad.status = TreeQuadStatus.requestDecoding;
                                currentTreeQuad.WorldQuadX = treeQuadPrioQueue[0].X;
                                currentTreeQuad.WorldQuadY = treeQuadPrioQueue[0].Y;
                                currentTreeQuad.CalcQuadCenter();
                            }
                            break;
                        case TreeQuadStatus.notReady:
                            // Records the target world quad and recomputes the slot centre before
                            // decoding is requested.
                            currentTreeQuad.status = TreeQuadStatus.requestDecoding;
                            currentTreeQuad.WorldQuadX = treeQuadPrioQueue[0].X;
                            currentTreeQuad.WorldQuadY = treeQuadPrioQueue[0].Y;
                            currentTreeQuad.CalcQuadCenter();
                            break;
                        case TreeQuadStatus.loadingP0:
                            currentTreeQuad.status = TreeQuadStatus.requestDecoding;
                            break;
                        case TreeQuadStatus.requestDecoding:
                            // DecodeX, DecodeY and decodingDone are written before the barrier and
                            // DecoderThreadDoNewWork after it. The decoder thread therefore never
                            // starts on stale coordinates or a leftover done flag.
                            DecodeX = currentTreeQuad.WorldQuadX;
                            DecodeY = currentTreeQuad.WorldQuadY;
                            decodingDone = false;
                            currentTreeQuad.status = TreeQuadStatus.loadingT0;
                            System.Threading.Thread.MemoryBarrier();
                            DecoderThreadDoNewWork = true;
                            break;
                        case TreeQuadStatus.loadingT0:
                            // The upload waits for both decodingDone and the monitor on
                            // newTreePositions. If the decoder still holds the monitor, TryEnter
                            // fails and the upload is retried on a later call without blocking the
                            // frame.
                            if (decodingDone)
                            {
                                try
                                {
                                    bool lockTaken = false;
                                    try
                                    {
                                        lockTaken = System.Threading.Monitor.TryEnter(newTreePositions);
                                        if (lockTaken)
                                        {
                                            // Copies into the slot the decoder recorded, using the
                                            // NoOverwrite option. The slot is marked ready and
                                            // popped only after the copy has been issued.
                                            vertexbuffer[currentVertexBufferIndex].SetData(newTreePositions, 0, (QuadWidth * QuadWidth) * 4, Microsoft.Xna.Framework.Graphics.SetDataOptions.NoOverwrite);
                                            currentTreeQuad.status = TreeQuadStatus.ready;
                                            RemoveQueueElementZero();
                                        }
                                    }
                                    finally
                                    {
                                        if (lockTaken) System.Threading.Monitor.Exit(newTreePositions);
                                    }
                                }
                                catch (SynchronizationLockException ex)
                                {
                                    ex.Message.ToString();
                                }
                            }
                            break;
                        // loadingT1 to loadingT3 step one state per call, and the last of them
                        // marks the slot ready and pops its entry. fadeIn and loadingP0 also move
                        // on in a single step.
                        case TreeQuadStatus.loadingT1:
                            currentTreeQuad.status = TreeQuadStatus.loadingT2;
                            break;
                        case TreeQuadStatus.loadingT2:
                            currentTreeQuad.status = TreeQuadStatus.loadingT3;
                            break;
                        case TreeQuadStatus.loadingT3:
                            currentTreeQuad.status = TreeQuadStatus.ready;
                            RemoveQueueElementZero();                        
                            break;
                        case TreeQuadStatus.fadeIn:
                            currentTreeQuad.status = TreeQuadStatus.ready;
                            break;
                    }
                }
            }

            #endregion

            // Visibility is rebuilt on every call, after processing, so a slot uploaded in this
            // call can be shown in the same frame.
            SetVisibleQuadsAround(xQuadGlobal, yQuadGlobal, ref cam);
        }
        /// <summary>
        /// Scans every used entry, 0 through the pointer, for the given coordinates. An empty queue
        /// returns false.
        /// </summary>
        public Boolean IsInPrioList(int xQuadGlobal, int yQuadGlobal)
        {
            Boolean ret = false;
            for (int i = 0; i <= treeQuadPrioQueuePointer; i++)
            {
                if ((treeQuadPrioQueue[i].X == xQuadGlobal) && (treeQuadPrioQueue[i].Y == yQuadGlobal))
                {
                    ret = true;
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Clears all 16 flags, then marks the slot of the given quad and of each of its eight
        /// neighbours when that quad is on the grid, ready, and passes the slot's IsQuadVisible
        /// test. The nine quads of a 3x3 block never share a slot in the 4x4 ring, so their flags
        /// cannot collide.
        /// </summary>
        public void SetVisibleQuadsAround(int wqX, int wqY, ref Camera cam)
        {
            visibleQuadCount = 0;
            for (int i = 0; i < (QuadCountArray * QuadCountArray); i++) { showTreePositions[i] = false; }

            #region Current arraypos

            TreeQuad tQuad = GetTreeQuad(wqX, wqY);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX, wqY)] = true;
                        visibleQuadCount++;
                    }
            #endregion
            #region neighbouring tiles
            tQuad = GetTreeQuad(wqX + 1, wqY);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX + 1, wqY)] = true;
                        visibleQuadCount++;
                    }
            tQuad = GetTreeQuad(wqX + 1, wqY + 1);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX + 1, wqY + 1)] = true;
                        visibleQuadCount++;
                    }
            tQuad = GetTreeQuad(wqX, wqY + 1);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX, wqY + 1)] = true;
                        visibleQuadCount++;
                    }
            tQuad = GetTreeQuad(wqX - 1, wqY + 1);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX - 1, wqY + 1)] = true;
                        visibleQuadCount++;
                    }
            tQuad = GetTreeQuad(wqX - 1, wqY);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX - 1, wqY)] = true;
                        visibleQuadCount++;
                    }
            tQuad = GetTreeQuad(wqX - 1, wqY - 1);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX - 1, wqY - 1)] = true;
                        visibleQuadCount++;
                    }
            tQuad = GetTreeQuad(wqX, wqY - 1);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX, wqY - 1)] = true;
                        visibleQuadCount++;
                    }
            tQuad = GetTreeQuad(wqX + 1, wqY - 1);
            if (!tQuad.dummy)
                if (tQuad.status == TreeQuadStatus.ready)
                    if (tQuad.IsQuadVisible(ref cam))
                    {
                        showTreePositions[GetTreeQuadIndex(wqX + 1, wqY - 1)] = true;
                        visibleQuadCount++;
                    }
            #endregion
        }


        /// <summary>
        /// Decoder thread body, restricted to the processors in threadAffinity. It polls
        /// DecoderThreadDoNewWork and runs one decode per request while holding the monitor on
        /// newTreePositions.
        /// </summary>
        public void DecodeQuad()
        {
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(threadAffinity);
            while (true)
            {
                if (DecoderThreadDoNewWork)
                {
                    
                    try
                    {
                        bool lockTaken = false;
                        try
                        {
                            lockTaken = System.Threading.Monitor.TryEnter(newTreePositions);
                            if (lockTaken)
                            {
                                // The flag is cleared only once the lock is held, so a request
                                // that meets a busy lock stays pending and is retried on the next
                                // pass.
                                DecoderThreadDoNewWork = false;
                                DecodeQuad(DecodeX, DecodeY);
                                // The barrier orders the vertex writes before decodingDone becomes
                                // true, which is the flag Update checks before uploading.
                                System.Threading.Thread.MemoryBarrier();
                                decodingDone = true;
                            }
                        }
                        finally
                        {
                            if (lockTaken) System.Threading.Monitor.Exit(newTreePositions);
                        }
                    }
                    catch (SynchronizationLockException ex)
                    {
                        ex.Message.ToString();
                    }
                }
                // Sleep(0) gives up the rest of the time slice between polls.
                System.Threading.Thread.Sleep(0);
            }
        }
        /// <summary>
        /// Unpacks the tree words for world quad (wqX, wqY) into newTreePositions, four vertices
        /// with the same position per tree, and records the target vertex buffer slot. Callers must
        /// hold the monitor on newTreePositions. If the data quad is not loaded, nothing is
        /// written.
        /// </summary>
        public void DecodeQuad(int wqX, int wqY)
        {
            // With part 0 the loop covers indices 0 to 39999, a fixed bound equal to 200² trees.
            int part = 0;
            // pos
            int dqX = wqX / 2;
            int dqY = wqY / 2;
            int DataQuadIndex = GetDataQuadIndex(dqX, dqY);
            if (DataQuadIndex != 999)
            {
                int xidx = wqX % QuadCountArray;
                int yidx = wqY % QuadCountArray;
                // Same x + y·4 slot numbering as GetTreeQuadIndex; world quad (21, 17) goes to
                // slot 1 + 1·4 = 5.
                currentVertexBufferIndex = xidx + (yidx * QuadCountArray);

                int wqQuadWidthSquare =  QuadWidth * QuadWidth;


                int baseX = wqX * QuadWidth;
                int baseY = (wqY - 32) * QuadWidth;

                int dataX = wqX % 2;
                int dataY = wqY % 2;
                int arrayOffset = (dataX + (dataY * 2)) * (QuadWidth * QuadWidth);

                uint tmp = 0;
                uint modifiedTreeInfoValue1 = 0;
                uint modifiedTreeInfoValue2 = 0;
                uint modifiedTreeInfoValue3 = 0;

                float sizeMult;

                Vector3 terrainMarker = Vector3.Zero;
                int baseTrueX = 0;
                int baseTrueZ = 0;
                float tOffsetX = 0;
                float tOffsetZ = 0;


                
                for (int i = (part * 40000); i < ((part + 1) * 40000); i++)
                {
                    // Grid cell of tree i, row-major within the block: i = 201 is column 1, row 1.
                    baseTrueX = baseX + (i % QuadWidth);
                    baseTrueZ = baseY + (i / QuadWidth);

                    modifiedTreeInfoValue2 = TreeInfo[DataQuadIndex][arrayOffset + i];
                    tmp = modifiedTreeInfoValue2;
                    
                    tmp = tmp >> 20;
                    tmp &= 15;
                    sizeMult = (float)tmp;
                    

                    // Size goes to bits 16–19 of the Corner value, which is its Z byte.
                    modifiedTreeInfoValue1 = tmp;
                    modifiedTreeInfoValue1 = modifiedTreeInfoValue1 << 16;

                    tmp = modifiedTreeInfoValue2;
                    tmp = tmp >> 28;
                    tmp &= 15;
                    terrainMarker.X = baseTrueX;
                    tOffsetX = (float)(tmp * 0.06f);
                    terrainMarker.X += tOffsetX; 
                    // The sub-cell offset (0..15 × 0.06, up to 0.9 of a cell) is added before
                    // scaling, so world X = (cell + offset)·1.28.
                    terrainMarker.X *= 1.28f;

                    tmp = modifiedTreeInfoValue2;
                    tmp = tmp >> 24;
                    tmp &= 15;
                    terrainMarker.Z = baseTrueZ;
                    tOffsetZ = (float)(tmp * 0.06f);
                    terrainMarker.Z += tOffsetZ;
                    terrainMarker.Z *= 1.28f;

                    tmp = modifiedTreeInfoValue2;
                    tmp &= 4095;
                    terrainMarker.Y = (float)tmp;
                    terrainMarker.Y /= 20;
                    // The position sits at the stored height plus 0.04 per size step; size 15
                    // lifts it by 0.6.
                    terrainMarker.Y = terrainMarker.Y + (0.04f * sizeMult);

                    tmp = modifiedTreeInfoValue2;
                    tmp = tmp >> 12;
                    tmp &= 255;

                    // The two normal nibbles, X high and Z low, become the Corner's top byte.
                    modifiedTreeInfoValue3 = tmp << 24;

                    

                    for (int j = 0; j < 4; j++)
                    {
                        newTreePositions[i * 4 + j].Position = terrainMarker;

                        // Only the low 16 bits, the corner X and Y bytes from
                        // ResetTreeVertexBuffers, are kept. The staging array is reused, so
                        // without this mask the previous quad's size and normal bits would carry
                        // into the OR below.
                        tmp = newTreePositions[i * 4 + j].Corner.PackedValue;
                        tmp &= 65535;
                        newTreePositions[i * 4 + j].Corner.PackedValue = tmp | modifiedTreeInfoValue1;
                        newTreePositions[i * 4 + j].Corner.PackedValue = newTreePositions[i * 4 + j].Corner.PackedValue | modifiedTreeInfoValue3;
                    }
                }
            }
        }
        /// <summary>
        /// Completion handler for a task-based decode. On success it uploads the staging array to
        /// the slot recorded by the last decode, marks the front queue entry's slot ready and pops
        /// that entry. On error it throws the given exception before touching the queue.
        /// </summary>
        public void DecodingFinished(Task task, Exception error)
        {
            if (error == null)
            {
                vertexbuffer[currentVertexBufferIndex].SetData(newTreePositions);
            }
            else
            {
                throw error;
            }
            TreeQuad currentTreeQuad = GetTreeQuad(treeQuadPrioQueue[0].X, treeQuadPrioQueue[0].Y);
            currentTreeQuad.status = TreeQuadStatus.ready;
            RemoveQueueElementZero();
        }
        #endregion


        #region QD Compressor
        
        public void InitializeTrees(int MapX, int MapY, int index)
        {
        }
        public void ConvertImage(ref Texture2D image, ref Texture2D data)
        {
        }
        public void SaveTreeData()
        {
        }
        /// <summary>
        /// Writes the .IHD layout that LoadTreeData_File reads: an int count, then per data quad
        /// its X and Y ints and 4·QuadWidth² uints, little-endian as BinaryWriter writes them.
        /// dataQuads holds X, Y pairs, so it needs 2·dataQuadCount entries. Every pair must already
        /// be registered, because an unknown pair yields row 999, past the 80-row table.
        /// </summary>
        public void SaveTreeData_File(string filename, int dataQuadCount, int[] dataQuads) 
        {
            FileStream outStream = null;
            BinaryWriter intermediateBinaryWriter = null;
            // .IHD is appended to the given name, and File.Create replaces any existing file.
            outStream = File.Create(filename + ".IHD");
            intermediateBinaryWriter = new BinaryWriter(outStream);

            intermediateBinaryWriter.Write(dataQuadCount); //32bit
            for (int i = 0; i < dataQuadCount; i++)
            {
                int dqX = dataQuads[i * 2];
                int dqY = dataQuads[i * 2 + 1];
                intermediateBinaryWriter.Write(dqX); //32bit
                intermediateBinaryWriter.Write(dqY); //32bit

                int DataQuadIndex = GetDataQuadIndex(dqX, dqY);
                for (int j = 0; j < (QuadWidth * QuadWidth * 4); j++)
                {
                    intermediateBinaryWriter.Write(TreeInfo[DataQuadIndex][j]); //32bit
                }
            }

            outStream.Close();
        }
        /// <summary>
        /// Reads an .IHD file from the title's TerrainData folder and registers each data quad it
        /// contains in the next TreeInfoIndex triple and TreeInfo row. Across all loads since Init,
        /// at most DataQuadCount (80) data quads fit. Each ReadBytes call replaces buffer, and
        /// bufferT must hold at least 4 bytes.
        /// </summary>
        public void LoadTreeData_File(string filename, ref byte[] buffer, ref byte[] bufferT)
        {


            string path = "TerrainData\\" + filename;
            Stream stream = TitleContainer.OpenStream(path);
            
            BinaryReader reader = new BinaryReader(stream);

            int dataQuadCount = reader.ReadInt32();
            for (int i = 0; i < dataQuadCount; i++)
            {
                int dqX = reader.ReadInt32();
                int dqY = reader.ReadInt32();
                int ii = 0;

                // Reads 640000 bytes per data quad, 4 per word. At the end of the stream ReadBytes
                // returns fewer, and the conversion below then throws when it indexes past them.
                buffer = reader.ReadBytes(QuadWidth * QuadWidth * 4 * 4); //32bit
                TreeInfoIndex[CurrentTreeInfoIndexPointer] = dqX;
                CurrentTreeInfoIndexPointer++;
                TreeInfoIndex[CurrentTreeInfoIndexPointer] = dqY;
                CurrentTreeInfoIndexPointer++;
                TreeInfoIndex[CurrentTreeInfoIndexPointer] = CurrentTreeInfoPointer;
                CurrentTreeInfoIndexPointer++;
                for (int j = 0; j < (QuadWidth * QuadWidth * 4); j++)
                {
                    ConvertBytes(ref buffer, ii, ref bufferT);
                    // BitConverter reads in the machine's byte order, so ConvertBytes first puts
                    // the file's little-endian bytes into that order.
                    TreeInfo[CurrentTreeInfoPointer][j] = BitConverter.ToUInt32(bufferT, 0); //32bit
                    ii += 4;
                }

                CurrentTreeInfoPointer++;
            }
            reader.Close();
        }
        /// <summary>
        /// Copies four bytes at startIndex into target so that BitConverter.ToUInt32 on this
        /// machine yields the file's little-endian value. The bytes are copied as they are on
        /// little-endian machines and reversed on big-endian ones, so 01 00 00 00 gives 1 either
        /// way.
        /// </summary>
        private void ConvertBytes(ref byte[] source, int startIndex, ref byte[] target)
        { 
            if (System.BitConverter.IsLittleEndian)
            {
                target[0] = source[startIndex];
                target[1] = source[startIndex + 1];
                target[2] = source[startIndex + 2];
                target[3] = source[startIndex + 3];
            }
            else
            {
                target[3] = source[startIndex];
                target[2] = source[startIndex + 1];
                target[1] = source[startIndex + 2];
                target[0] = source[startIndex + 3];
            }
        }
        
        /// <summary>
        /// Registers one data quad at the fixed position (10, 8) from a texture's raw contents.
        /// GetData fills the 4·QuadWidth² = 160000-element buffer, and the words must already be in
        /// the packed tree layout.
        /// </summary>
        public void LoadTreeData(ref Texture2D data)
        {
            #region Data Block 0
            int dqX = 10;
            int dqY = 8;
            
            uint[] Buffer = new uint[QuadWidth * QuadWidth * 4];
            data.GetData(Buffer);

            TreeInfoIndex[CurrentTreeInfoIndexPointer] = dqX;
            CurrentTreeInfoIndexPointer++;
            TreeInfoIndex[CurrentTreeInfoIndexPointer] = dqY;
            CurrentTreeInfoIndexPointer++;
            TreeInfoIndex[CurrentTreeInfoIndexPointer] = CurrentTreeInfoPointer;
            CurrentTreeInfoIndexPointer++;

            Buffer.CopyTo(TreeInfo[CurrentTreeInfoPointer], 0);
            CurrentTreeInfoPointer++;

            #endregion       
        }
        #endregion

        #region Drawing Methods
        /// <summary>
        /// Sets the shared shader parameters once, then draws each flagged slot's full buffer
        /// twice. rot stays 0 unless the camera is inside the aircraft, not forced upright and not
        /// looking almost straight up. In that case rot is derived from the camera's right vector.
        /// </summary>
        public void Draw(Camera camera, RasterizerState rasterizer, Vector3 sunPosition, Boolean ShadowOnly)
        {
            double rot = 0.0 / 180.0 * Math.PI;

            
            if (camera.insideAircraft)
            {
                if (camera.forceTreeUpright == false)
                {
                    // Skipped when the view is within about 2.6° of straight up (dot ≥ 0.999),
                    // where the cross products below approach zero length.
                    if (Vector3.Dot(camera.cameraLookAtDirection, Vector3.UnitY) < 0.999f)
                    {
                        Vector3 tRight2 = Vector3.Normalize(Vector3.Cross(camera.cameraLookAtDirection, Vector3.UnitY));
                        Vector3 tUp2 = Vector3.Normalize(Vector3.Cross(camera.cameraLookAtDirection, tRight2));
                        float tDot = Vector3.Dot(camera.cameraRight, tUp2);
                        // Worked for a level camera: cameraRight is perpendicular to tUp2, so tDot
                        // = 0 and acos gives π/2. Then −π/2 − π/2 = −π, and adding π leaves 0.
                        // With cameraUp.Y < 0 the angle is first reflected as π − rot.
                        rot = Math.Acos(Convert.ToDouble(MathHelper.Clamp(tDot, -1.0f, 1.0f))) * -1.0;

                        rot -= (Math.PI * 0.5);
                        if (camera.cameraUp.Y < 0)
                        {
                            rot = (Math.PI) - rot;
                        }
                        rot += Math.PI;
                     }
                }
            }
            
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = rasterizer;

            effect.CurrentTechnique = effect.Techniques["PointSprite"];
            effect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition.X,
                camera.cameraPosition.Y, camera.cameraPosition.Z, 0.0f));
            effect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X,
                sunPosition.Y, sunPosition.Z, 0.0f));
            effect.Parameters["SpriteTexture"].SetValue(texture);

            effect.Parameters["ModelViewProj"].SetValue(camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            effect.Parameters["Proj"].SetValue(camera.cameraProjectionMatrix);
            effect.Parameters["ViewportScale"].SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
            // The shader receives the negated angle.
            effect.Parameters["rotation"].SetValue(Convert.ToSingle(-rot));

            for (int q = 0; q < (QuadCountArray * QuadCountArray); q++)
            {
                if (showTreePositions[q])
                {
                    // Each slot is drawn twice with the same geometry. The first pass is opaque
                    // with depth writes and AlphaTestDirection 1. The second uses NonPremultiplied
                    // blending, depth read only and AlphaTestDirection −1, so it is depth-tested
                    // against the first pass without writing depth itself.
                    effect.Parameters["AlphaTestDirection"].SetValue(1.0f);
                    device.SetVertexBuffer(vertexbuffer[q]);
                    device.Indices = indexBuffer;
                    device.BlendState = BlendState.Opaque;
                    device.DepthStencilState = DepthStencilState.Default;
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        // Draws 4·QuadWidth² vertices with two triangles per tree, 80000
                        // primitives at QuadWidth 200.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, QuadWidth * QuadWidth * 4, 0, QuadWidth * QuadWidth * 2);
                    }

                    effect.Parameters["AlphaTestDirection"].SetValue(-1.0f);
                    device.BlendState = BlendState.NonPremultiplied;
                    device.DepthStencilState = DepthStencilState.DepthRead;
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, QuadWidth * QuadWidth * 4, 0, QuadWidth * QuadWidth * 2);
                    }
                }
            }
        }
        #endregion

        #region Loading Model
        // Workaround for models not supporting different importers/processors
        public static void RemapModel(Model model, Effect effect)
        {
            // Assigns the given effect to every mesh part of every mesh, replacing whatever effect
            // each part had.
            for (int i = 0; i < model.Meshes.Count; ++i)
            {
                ModelMesh mesh = model.Meshes[i];
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
            }
        }
        #endregion

        #region Loading Method
        /// <summary>
        /// Loads the eight tree data files in order, raising newLoadingValueAvailable after each
        /// and treesLoadingFinished at the end. Each file's data quads go to the next free rows, so
        /// together the files must hold no more than DataQuadCount (80). Init must run before this,
        /// since it allocates the tables, and a later Init clears the index.
        /// </summary>
        public void LoadTrees()
        {
            // Shared buffers for all files. buffer is replaced inside LoadTreeData_File, and
            // bufferT holds the four bytes of each conversion.
            byte[] buffer = new byte[QuadWidth * QuadWidth * 4 * 4];
            byte[] bufferT = new byte[4];

            LoadTreeData_File("Trees_0.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            LoadTreeData_File("Trees_1.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            LoadTreeData_File("Trees_2.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            LoadTreeData_File("Trees_3.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            LoadTreeData_File("Trees_4.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            LoadTreeData_File("Trees_5.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            LoadTreeData_File("Trees_6.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            LoadTreeData_File("Trees_7.IHD", ref buffer, ref bufferT);
            newLoadingValueAvailable = true;
            treesLoadingFinished = true;
        }

        #endregion
    }
}
