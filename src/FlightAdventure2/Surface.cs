using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System;
using System.Linq;
using System.IO;
using System.Threading;  //must introduce System.Threading

namespace FlightAdventure2
{
    public class Surface
    {
        //*** Texturesystem ***
        public SurfaceQuad[][] surfaceQuads;
        /// <summary>
        /// Index 0 is the highest priority and is always the entry being worked on. The pointer
        /// marks the last used slot, so the count is pointer + 1.
        /// </summary>
        Point[] SurfaceQuadPrioQueue = new Point[100]; //contains x,y coordiantes of SurfaceQuads in an array, first access is x4
        int SurfaceQuadPrioQueuePointer = -1; //-1 is empty; ptr points to top of stack
        int[] surfaceQuadInfoIndex; // contains the numbers for file access; indexing: x(tex),y(tex),filenumber(0-27); used for lookup what surfacequad informations belongs to which file in the II file
        SurfaceQuad DummyQuad = null;  //will be returned if the searched surface quads are outside of the map
        public int xQuadGlobal = 0;  //Surface quad which is in the center of all showen quads, cam will be in the middle of this quad
        public int yQuadGlobal = 0;
        //File access
        bool loadActive = false; //must wait till the is finished---> 1 at a time
        int fileToLoad = 0;
        private byte[] byteBuffer;
        bool memoryAllocated = false; //kind of a semaphore for initialising with a dif. device by doing reinit
        Thread TextureLoadingThread;
        volatile bool LoadFileWorkerDoWork = false; //semaphore
        volatile bool LoadingDone = false; //semaphore
        int resetDelay = 0;
        //************

        //File access
        int FileWorkerFileToLoad = 0;
        //
        public Surface()
        {
            TextureLoadingThread = new Thread(LoadFileWorker);
            // As a background thread, the endless worker loop does not keep the process alive on
            // exit.
            TextureLoadingThread.IsBackground = true; //backgroundthreads will be stopped when the program closes
            TextureLoadingThread.Start();
            // The first 2796200 bytes hold one texture. The four bytes after it carry the request
            // and reply: file index, done flag (0 pending, 1 filled), world quad X and world quad
            // Y.
            byteBuffer = new byte[2796200 + 4];  //make some space for SurfaceQuad information
            // Triples of world quad x, world quad y and file number (0-27). A quad that is not
            // listed has no detail texture, and some file numbers appear for more than one quad.
            surfaceQuadInfoIndex = new int[]{
                //tex   x,y,filenumber
                0, 0, 0,
                1, 0, 2,
                6, 0, 0,
                0, 1, 2,
                1, 1, 3,
                5, 1, 1,
                6, 1, 4,
                1, 2, 0,
                2, 2, 3,
                5, 2, 2,
                6, 2, 5,
                1, 3, 1,
                2, 3, 6,
                3, 3, 7,
                4, 3, 8,
                5, 3, 9,
                6, 3, 10,
                2, 4, 11,
                3, 4, 12,
                4, 4, 13,
                5, 4, 14,
                6, 4, 15,
                2, 5, 16,
                3, 5, 17,
                4, 5, 18,
                5, 5, 19,
                6, 5, 20,
                2, 6, 21,
                3, 6, 22,
                4, 6, 23,
                5, 6, 24,
                6, 6, 21,
                3, 7, 25,
                4, 7, 26,
                5, 7, 27,
                6, 7, 16
            };
        }
        //Required memory
        public Texture2D Q1;
        public Texture2D Q2;
        public Texture2D Q3;
        public Texture2D Q4;
        public Texture2D textureTest;
        public Texture2D test;
        public void Init(GraphicsDevice device)
        {
            // The nine 2048x2048 Dxt1 textures are created only on the first call, so a repeated
            // Init with another device reuses them, while the quad states and file streams are
            // renewed on every call.
            if (memoryAllocated == false)
            {
                surfaceQuads = new SurfaceQuad[3][];
                for (int j = 0; j < 3; j++)
                {
                    surfaceQuads[j] = new SurfaceQuad[3];
                    for (int i = 0; i < 3; i++)
                    {
                        surfaceQuads[j][i] = new SurfaceQuad();
                        // Dxt1 with a full mip chain, matching the byte count the worker reads.
                        // The levels from 2048 down to 4x4 take 2097152 + 524288 + ... + 8 =
                        // 2796200 bytes.
                        surfaceQuads[j][i].texture = new Texture2D(device, 2048, 2048, true, SurfaceFormat.Dxt1);
                    }
                }
                DummyQuad = new SurfaceQuad();
                DummyQuad.dummy = true;
                memoryAllocated = true;
            }
            ResetSurfaceQuadReadiness();
            // One stream per file number 0-27, kept open so each load only seeks and reads.
            textureStreams = new Stream[28];
            OpenFiles();
        }
        System.IO.Stream[] textureStreams;
        public void OpenFiles()
        {
            for (int i = 0; i < 28; i++)
            {
                textureStreams[i] = TitleContainer.OpenStream("TerrainData\\TileX_" + i.ToString() + ".IHD");
            }
        }
        public void CloseFiles()
        {
            for (int i = 0; i < 28; i++)
            {
                textureStreams[i].Close();
            }
        }
        public void LoadContent(ContentManager Content)
        {
            Q1 = Content.Load<Texture2D>("Landscape\\BaseMapQ1");
            Q2 = Content.Load<Texture2D>("Landscape\\BaseMapQ2");
            Q3 = Content.Load<Texture2D>("Landscape\\BaseMapQ3");
            Q4 = Content.Load<Texture2D>("Landscape\\BaseMapQ4");
        }

        public void Reset()
        {
            ResetSurfaceQuadReadiness();
        }

        private void ResetSurfaceQuadReadiness()
        {
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    surfaceQuads[y][x].Reset();
                }
            }
        }

        /// <summary>
        /// This is a linear scan that stops at the first match. It returns 999 when the quad is not
        /// listed, including for coordinates outside 0-7.
        /// </summary>
        private int GetSurfaceQuadFileIndex(int texX, int texY)
        {
            int returnValue = 999;
            for (int i = 0; i < surfaceQuadInfoIndex.Length && returnValue == 999; i = i + 3)
            {
                if (surfaceQuadInfoIndex[i] == texX && surfaceQuadInfoIndex[i + 1] == texY)
                {
                    returnValue = surfaceQuadInfoIndex[i + 2];
                }
            }
            return returnValue;
        }

        public Texture2D GetCoarseTexture(int cellX, int cellY)
        {
            // Cells 0-7 give quads 0-3, which form the first half of the map on that axis. The
            // four base maps split the map into quarters.
            if (cellX / 2 < 4)
            {
                if (cellY / 2 < 4)
                {
                    return Q1;
                }
                else
                {
                    return Q3;
                }
            }
            else
            {
                if (cellY / 2 < 4)
                {
                    return Q2;
                }
                else
                {
                    return Q4;
                }
            }
        }
        public Texture2D GetFineTexture(int cellX, int cellY)
        {
            // Cells are half a quad, so two cells map to one world quad.
            SurfaceQuad tmpSurfaceQuad = GetSurfaceQuad(cellX / 2, cellY / 2);
            // Only a slot in the ready state with TextureAvailable set is used. Otherwise null is
            // returned, and the caller is left with the coarse texture.
            if (tmpSurfaceQuad.status == SurfaceQuadStatus.ready) // for rendering only use them if ready
            {
                if (tmpSurfaceQuad.TextureAvailable == true) // check if texture fits to world quad
                {
                    return tmpSurfaceQuad.texture;
                }
            }
            return null;
        }

        public void GetFineTextureOffsets(int x, int y, out float xOffset, out float yOffset)
        {
            xOffset = 0.0f;
            yOffset = 0.0f;
            // The offsets default to zero. They shift the texture by half a unit only for the
            // listed file numbers and cell x values, and they never depend on the cell y.
            switch (GetSurfaceQuadFileIndex(x / 2, y / 2))
            {

                case 0:
                    if (x == 3)
                        xOffset = 0.5f;
                    if (x == 12)
                    {
                        xOffset = -0.5f;
                        yOffset = 0.5f;
                    }
                    break;
                case 1:
                    if (x == 11)
                        xOffset = 0.5f;
                    break;
                case 2:
                    if (x == 2)
                        yOffset = 0.5f;
                    if (x == 11)
                        xOffset = 0.5f;
                    break;
                case 3:
                    if (x == 2)
                        xOffset = -0.5f;
                    break;
                case 16:
                    if (x == 12)
                        yOffset = -0.5f;
                    break;
                default:
                    break;
            }
        }

        public SurfaceQuad GetSurfaceQuad(int globalX, int globalY)
        {
            // World quads run from 0 to 7 on both axes. Anything outside that range gets the
            // shared DummyQuad, which the queue discards.
            if (globalX < 0 || globalX > 7)
                return DummyQuad;
            else if (globalY < 0 || globalY > 7)
                return DummyQuad;
            else
            {
                // Modulo 3 gives each quad in a 3x3 window its own slot, so the ring never has to
                // be shifted. For a centre of x = 4, neighbours 3, 4 and 5 map to slots 0, 1 and
                // 2. Each slot records in WorldQuadX/Y which world quad it currently holds.
                int x = globalX % 3; //reduces to the actual surface quads in the 3x3 grid
                int y = globalY % 3;
                return this.surfaceQuads[y][x];
            }
        }
        private void AddToQueue(int x, int y)
        {
            if (SurfaceQuadPrioQueuePointer < 99)
            {
                SurfaceQuadPrioQueuePointer++;
            }
            SurfaceQuadPrioQueue[SurfaceQuadPrioQueuePointer].X = x;
            SurfaceQuadPrioQueue[SurfaceQuadPrioQueuePointer].Y = y;
        }
        /// <summary>
        /// This shifts everything one slot toward the head. It does nothing harmful on an empty
        /// queue, where the pointer stays at -1.
        /// </summary>
        private void RemoveQueueElementZero()
        {
            for (int i = 0; i < SurfaceQuadPrioQueuePointer; i++)
            {
                SurfaceQuadPrioQueue[i].X = SurfaceQuadPrioQueue[i + 1].X;  //take the information one stack element deeper and write it to the current one
                SurfaceQuadPrioQueue[i].Y = SurfaceQuadPrioQueue[i + 1].Y;
            }
            if (!(SurfaceQuadPrioQueuePointer < 0))
            {
                SurfaceQuadPrioQueuePointer--;
            }

        }
        private Boolean IsSomethingInQueue()
        {
            return (SurfaceQuadPrioQueuePointer >= 0);
        }
        private void ClearQueue()
        {
            SurfaceQuadPrioQueuePointer = -1; //clears the queue by resetting the ptr

        }

        public void ResetWithShortDelay()
        {
            resetDelay = 5;
        }
        public void ResetWithDelay()
        {
            resetDelay = 45;
        }

        public void Update(ref Camera cam)
        {
            // The delay is counted in Update calls: 5 for the short reset and 45 for the long one.
            // The reset happens once, when the count reaches zero.
            if (resetDelay > 0)
            {
                resetDelay--;
                if (resetDelay <= 0)
                    Reset();
            }

            // A quad spans 1024 world units. Z is offset by 7, so for example Z = -3000 gives -2
            // and the row becomes 5. The division truncates toward zero, so positions just either
            // side of zero land in the same quad.
            xQuadGlobal = Convert.ToInt32(cam.cameraPosition.X) / 1024;
            yQuadGlobal = 7 + Convert.ToInt32(cam.cameraPosition.Z) / 1024;

            // The camera quad is checked first. If it is missing, the queue is rebuilt with it at
            // the head so it loads before any neighbour.
            Boolean CameraQuadReady = GetSurfaceQuad(xQuadGlobal, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal, GetSurfaceQuadFileIndex(xQuadGlobal, yQuadGlobal));
            if (!CameraQuadReady) //if camera surface quads is ready ------> first check it, because then we load it first, which should be the fastes
            {
                GetSurfaceQuad(xQuadGlobal, yQuadGlobal).ResetTextureAvailability();
                //First check if htere is something in the list alreay, if there is something in the list, check if its the camera quad, because if this is all ready in the queue, it does not matter, if we have 3 elements in the queue, because falls we will load a second quad, if this is needed
                Boolean isInList = false;
                // The queue is rebuilt only when the camera quad is not already at its head. This
                // keeps an in-flight load of that quad from being thrown away every frame.
                if (IsSomethingInQueue())
                {
                    if (SurfaceQuadPrioQueue[0].X == xQuadGlobal && SurfaceQuadPrioQueue[0].Y == yQuadGlobal)
                    {
                        isInList = true;
                    }
                }
                if (!isInList)
                {
                    // Clearing the queue drops earlier neighbour requests. Neighbours that are
                    // still not ready are queued again below, behind the camera quad.
                    ClearQueue();
                    AddToQueue(xQuadGlobal, yQuadGlobal);

                    Boolean tmp;
                    //add all 8 *tested*, because even if camera texture is ready, we should get the otehers ready
                    tmp = GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal, GetSurfaceQuadFileIndex(xQuadGlobal + 1, yQuadGlobal));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal + 1, yQuadGlobal);
                    }
                    tmp = GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal + 1, GetSurfaceQuadFileIndex(xQuadGlobal + 1, yQuadGlobal + 1));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal + 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal + 1, yQuadGlobal + 1);
                    }
                    tmp = GetSurfaceQuad(xQuadGlobal, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal + 1, GetSurfaceQuadFileIndex(xQuadGlobal, yQuadGlobal + 1));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal, yQuadGlobal + 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal, yQuadGlobal + 1);
                    }
                    tmp = GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal + 1, GetSurfaceQuadFileIndex(xQuadGlobal - 1, yQuadGlobal + 1));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal + 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal - 1, yQuadGlobal + 1);
                    }
                    tmp = GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal, GetSurfaceQuadFileIndex(xQuadGlobal - 1, yQuadGlobal));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal - 1, yQuadGlobal);
                    }
                    tmp = GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal - 1, GetSurfaceQuadFileIndex(xQuadGlobal - 1, yQuadGlobal - 1));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal - 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal - 1, yQuadGlobal - 1);
                    }
                    tmp = GetSurfaceQuad(xQuadGlobal, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal - 1, GetSurfaceQuadFileIndex(xQuadGlobal, yQuadGlobal - 1));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal, yQuadGlobal - 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal, yQuadGlobal - 1);
                    }
                    tmp = GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal - 1, GetSurfaceQuadFileIndex(xQuadGlobal + 1, yQuadGlobal - 1));
                    if (tmp == false)
                    {
                        GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal - 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal + 1, yQuadGlobal - 1);
                    }
                }
            }

            // With the camera quad in place, only missing neighbours are appended. IsInPrioList
            // stops the same quad from being queued twice across frames.
            if (CameraQuadReady)
            {
                Boolean tmp;
                // we must check if we need to update the other 8 surrounding textures
                tmp = GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal, GetSurfaceQuadFileIndex(xQuadGlobal + 1, yQuadGlobal));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal + 1, yQuadGlobal) == false) //check if this is in the list
                    {
                        GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal + 1, yQuadGlobal);
                    }
                }
                tmp = GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal + 1, GetSurfaceQuadFileIndex(xQuadGlobal + 1, yQuadGlobal + 1));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal + 1, yQuadGlobal + 1) == false)
                    {
                        GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal + 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal + 1, yQuadGlobal + 1);
                    }
                }
                tmp = GetSurfaceQuad(xQuadGlobal, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal + 1, GetSurfaceQuadFileIndex(xQuadGlobal, yQuadGlobal + 1));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal, yQuadGlobal + 1) == false)
                    {
                        GetSurfaceQuad(xQuadGlobal, yQuadGlobal + 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal, yQuadGlobal + 1);
                    }
                }
                tmp = GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal + 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal + 1, GetSurfaceQuadFileIndex(xQuadGlobal - 1, yQuadGlobal + 1));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal - 1, yQuadGlobal + 1) == false)
                    {
                        GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal + 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal - 1, yQuadGlobal + 1);
                    }
                }
                tmp = GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal, GetSurfaceQuadFileIndex(xQuadGlobal - 1, yQuadGlobal));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal - 1, yQuadGlobal) == false)
                    {
                        GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal - 1, yQuadGlobal);
                    }
                }
                tmp = GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal - 1, yQuadGlobal - 1, GetSurfaceQuadFileIndex(xQuadGlobal - 1, yQuadGlobal - 1));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal - 1, yQuadGlobal - 1) == false)
                    {
                        GetSurfaceQuad(xQuadGlobal - 1, yQuadGlobal - 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal - 1, yQuadGlobal - 1);
                    }
                }
                tmp = GetSurfaceQuad(xQuadGlobal, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal, yQuadGlobal - 1, GetSurfaceQuadFileIndex(xQuadGlobal, yQuadGlobal - 1));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal, yQuadGlobal - 1) == false)
                    {
                        GetSurfaceQuad(xQuadGlobal, yQuadGlobal - 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal, yQuadGlobal - 1);
                    }
                }
                tmp = GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal - 1).IsQuadReadyAtWorldQuadPos(xQuadGlobal + 1, yQuadGlobal - 1, GetSurfaceQuadFileIndex(xQuadGlobal + 1, yQuadGlobal - 1));
                if (tmp == false)
                {
                    if (IsInPrioList(xQuadGlobal + 1, yQuadGlobal - 1) == false)
                    {
                        GetSurfaceQuad(xQuadGlobal + 1, yQuadGlobal - 1).ResetTextureAvailability();
                        AddToQueue(xQuadGlobal + 1, yQuadGlobal - 1);
                    }
                }
            }

            // Each frame advances only the head entry by one state step: notReady/ready(wrong
            // quad) -> load -> loadPending -> loadingFinished -> ready. A full load therefore
            // spans several frames.
            if (IsSomethingInQueue())
            {
                SurfaceQuad tmp = GetSurfaceQuad(SurfaceQuadPrioQueue[0].X, SurfaceQuadPrioQueue[0].Y); //we try to load the first one first
                // Dummy entries at the head are removed in one go, so the next real quad can be
                // handled in the same pass.
                if (tmp.dummy == true)
                {
                    RemoveQueueElementZero(); // if first element of prio queue is dummy, remove it!
                    bool run = true;
                    while (run)
                    {
                        if (IsSomethingInQueue())
                        {
                            if (GetSurfaceQuad(SurfaceQuadPrioQueue[0].X, SurfaceQuadPrioQueue[0].Y).dummy)
                            {
                                RemoveQueueElementZero(); // if first element of prio queue is dummy, remove it!
                            }
                            else
                            {
                                run = false;
                            }
                        }
                        else
                        {
                            run = false;
                        }
                    }
                }
                else
                {
                    //Now we are a moving set
                    switch (tmp.status)
                    {
                        case SurfaceQuadStatus.ready:
                            // The ring slot still holds an older world quad. It is retargeted to
                            // the queued one and reloaded over the old texture.
                            if (tmp.WorldQuadX != SurfaceQuadPrioQueue[0].X || tmp.WorldQuadY != SurfaceQuadPrioQueue[0].Y)
                            {
                                tmp.status = SurfaceQuadStatus.load; //check if there is already a structure loaded for the wrong quad, it will have to be overwritten
                                tmp.WorldQuadX = SurfaceQuadPrioQueue[0].X;
                                tmp.WorldQuadY = SurfaceQuadPrioQueue[0].Y;
                            }
                            else
                            {
                                RemoveQueueElementZero(); //if worldquad is correct, it only has to be ready to be removed from the queue...
                            }
                            break;
                        case SurfaceQuadStatus.notReady:
                            tmp.status = SurfaceQuadStatus.load;
                            tmp.WorldQuadX = SurfaceQuadPrioQueue[0].X;
                            tmp.WorldQuadY = SurfaceQuadPrioQueue[0].Y;
                            break;
                        case SurfaceQuadStatus.load:
                            // Only one read may be outstanding, because all loads share
                            // byteBuffer. loadActive stays true until the loadingFinished step.
                            if (loadActive == false) //the loadfile worker is free to do something
                            {
                                int file = GetSurfaceQuadFileIndex(tmp.WorldQuadX, tmp.WorldQuadY);
                                // 999 is the lookup's "no entry" value. Such a quad is marked
                                // ready without a texture, so rendering falls back to the coarse
                                // base map.
                                if (file != 999)  //if there is a texture structure defined fot this quad
                                {
                                    try
                                    {
                                        Boolean bVal = false;    //we work on a shared buffer, so asynchronod preparations are neccessary
                                        try
                                        {
                                            // TryEnter does not block. If the worker holds the
                                            // buffer, nothing changes and the same step is tried
                                            // again next frame, so the game thread never waits on
                                            // disk.
                                            bVal = Monitor.TryEnter(byteBuffer);
                                            if (bVal)
                                            {
                                                // The file index (0-27) and the world quad (0-7)
                                                // both fit in a byte, so Convert.ToByte cannot
                                                // overflow here.
                                                byteBuffer[2796200] = Convert.ToByte(file); // we need to have a shared byte[] to cumiunicate with the thread, therefore we must add informations and extract the in the thread.
                                                //there are 2796200 bytes to be read (Dxt1, 2048*2048 texture with mipmaps) --> file information (1 byte) at channel 2796200 starting at 0
                                                byteBuffer[2796200 + 1] = 0;  //So this is the call, when the thread is done this will be overwritten
                                                byteBuffer[2796200 + 2] = Convert.ToByte(tmp.WorldQuadX);
                                                byteBuffer[2796200 + 3] = Convert.ToByte(tmp.WorldQuadY);
                                                fileToLoad = file; //this are kind fo the asynchronos parameters
                                                tmp.picNumber = file; //check is the loaded texture is correct and the same as the one supposed in the quaditself
                                                loadActive = true; // the read of the data from file is asynchronos, therefore there must be a blockin bool which allows arleady one laod at a time
                                                tmp.status = SurfaceQuadStatus.loadPending; //this indicate, that the loadfile has to check after finishing if the right file has been loaded
                                                tmp.TextureAvailable = false;
                                                LoadingDone = false;
                                                // The request bytes and state must be visible before
                                                // the flag that wakes the worker is raised.
                                                Thread.MemoryBarrier();
                                                LoadFileWorkerDoWork = true; //at least activate the load thread to actually do something
                                            }
                                        }
                                        finally
                                        {
                                            if (bVal)
                                            {
                                                Monitor.Exit(byteBuffer);
                                            }
                                        }
                                    }
                                    catch (SynchronizationLockException synchEx)
                                    {
                                        synchEx.Message.ToString();
                                    }
                                }
                                else // tmp has a world quad wich is outside the world
                                {
                                    tmp.TextureAvailable = false;
                                    tmp.status = SurfaceQuadStatus.ready;
                                    RemoveQueueElementZero(); //This is a dummy quad: remove from prio list and set to ready
                                }
                            }
                            else
                            {
                                // If another load is busy, the slot goes back to notReady and then
                                // to load on later frames until the worker is free.
                                tmp.status = SurfaceQuadStatus.notReady; //this is a backup, if the fileload woker is doing something else, we turn back the status of the surface quad, in the next loop it get handled again. there is no user visible sideeffect.
                                loadActive = false;
                            }
                            break;
                        case SurfaceQuadStatus.loadPending:

                            try
                            {
                                Boolean bVal = false;
                                try
                                {
                                    bVal = Monitor.TryEnter(byteBuffer);
                                    if (bVal)
                                    {
                                        // A flag of 1 means the worker has filled the buffer. The
                                        // texture is copied out while the lock is held, and only
                                        // then is the flag cleared for the next request.
                                        if (byteBuffer[2796200 + 1] == 1) //data is loaded from file to the memory, but havent been proccesd yet. Check if the loaded data is at the right place
                                        {
                                            tmp.PicNumberTest = byteBuffer[2796200];
                                            tmp.SetTexture(ref byteBuffer, test);
                                            Thread.MemoryBarrier(); //make sure that the memory barrier has fully written the texture...
                                            tmp.status = SurfaceQuadStatus.loadingFinished;
                                            byteBuffer[2796200 + 1] = 0;
                                            // The world quad comes from the reply bytes rather
                                            // than the slot, so the slot records what was actually
                                            // read.
                                            tmp.WorldQuadX = Convert.ToInt32(byteBuffer[2796200 + 2]);
                                            tmp.WorldQuadY = Convert.ToInt32(byteBuffer[2796200 + 3]);
                                            LoadFileWorkerDoWork = false;
                                        }
                                        else
                                        {
                                            // Until the data arrives, the request to the worker
                                            // stays raised.
                                            LoadFileWorkerDoWork = true;
                                        }
                                    }
                                }
                                finally
                                {
                                    if (bVal)
                                    {
                                        Monitor.Exit(byteBuffer);
                                    }
                                }
                            }
                            catch (SynchronizationLockException synchEx)
                            {
                                synchEx.Message.ToString();
                            }
                            break;
                        case SurfaceQuadStatus.loadingFinished:
                                // The shared buffer is free again from this point, whether or not
                                // the check below passes.
                                loadActive = false;
                                int tmpTextureFileIndexNumber = GetSurfaceQuadFileIndex(tmp.WorldQuadX, tmp.WorldQuadY);
                                // The file number stored at request time and the one echoed back
                                // by the worker must both match the lookup for the slot's world
                                // quad. Only then is the texture accepted as belonging to this
                                // quad.
                                if (tmp.picNumber == tmpTextureFileIndexNumber && tmp.PicNumberTest == Convert.ToByte(tmpTextureFileIndexNumber))
                                {
                                    tmp.status = SurfaceQuadStatus.ready;
                                    RemoveQueueElementZero(); //2load and img are correct, go to next surface quad in prio list, or break if this is the last
                                    tmp.TextureAvailable = true;
                                }
                                else //find data for the current quad
                                {
                                    tmp.status = SurfaceQuadStatus.notReady;
                                    // On a mismatch every slot is reset. All nine quads are then
                                    // re-requested over the following frames.
                                    ResetSurfaceQuadReadiness(); //something went wrong, so reset ALL quads 

                                }
                            
                            break;
                    }
                }
            }
        }

        public Boolean IsInPrioList(int xQuadGlobal, int yQuadGlobal)
        {
            bool tmp = false;
            // The bound is inclusive, because the pointer indexes the last used slot. An empty
            // queue (-1) matches nothing.
            for (int i = 0; i <= SurfaceQuadPrioQueuePointer && tmp == false; i++)
            {
                if (SurfaceQuadPrioQueue[i].X == xQuadGlobal && SurfaceQuadPrioQueue[i].Y == yQuadGlobal)
                {
                    tmp = true;
                }
            }
            return tmp;
        }

        public void LoadFileWorker()
        {
            // The worker is pinned to hardware thread 4 so that file reads stay off the thread
            // running Update.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 }); //the second CPU on the xbox 360; need light PPC assemly!
            while (true)
            {
                if (LoadFileWorkerDoWork)
                {
                    try
                    {
                        bool bval = false;
                        try
                        {
                            bval = Monitor.TryEnter(byteBuffer);
                            if (bval)
                            {
                                // The request flag is cleared before reading, so each request
                                // leads to exactly one read.
                                LoadFileWorkerDoWork = false;
                                LoadFile((Convert.ToInt32(byteBuffer[2796200])));
                                // The done flag and the barrier are written after the data. Update
                                // only sees 1 once the whole buffer is filled.
                                byteBuffer[2796200 + 1] = 1;
                                Thread.MemoryBarrier();
                                LoadingDone = true;
                            }
                        }
                        finally
                        {
                            if (bval)
                            {
                                Monitor.Exit(byteBuffer);
                            }
                        }
                    }
                    catch (SynchronizationLockException synchEx)
                    {
                        synchEx.Message.ToString();
                    }
                }
                // Sleep(0) yields the processor between polls of the request flag.
                Thread.Sleep(0);
            }
        }

        public void LoadFile(int fileIndex)
        {
            try
            {
                if (textureStreams[fileIndex].CanRead)
                {
                    // Every file holds a single texture starting at offset 0. The stream is
                    // rewound because the same stream is reused for each load.
                    textureStreams[fileIndex].Seek(0, SeekOrigin.Begin);
                    textureStreams[fileIndex].Read(byteBuffer, 0, 2796200);  //this will be done asynchronos, when its done, the main routine will notice this... good parallelisation potential
                }
            }
            catch (System.IO.IOException ioe)
            {
                ioe.Message.ToString();
            }
        }
        public void LoadFinished(Task task, Exception error)
        {
        }
    }
}
