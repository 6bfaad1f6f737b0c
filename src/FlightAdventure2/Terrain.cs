/*
 * Loads a grid of terrain cells and their height maps from binary files, keeps each cell's level
 * of detail current, and draws the sky, the cells and the horizon through one shared effect, plus
 * a top-down overview map. The expected order is the constructor, Init (stores the device and
 * creates the surface, sky box, horizon and map), LoadContent (loads textures and the cloned
 * effect), LoadTerrain, and only then Update and Draw, which index into the cell array that
 * loading fills. The terrain loader reads the grid dimensions from the first file's header and
 * allocates the arrays. The height loader then fills cells the terrain loader already created.
 * Drawing buckets the 16x16 cells by distance from the camera cell so they are drawn roughly front
 * to back.
 */
namespace FlightAdventure2
{
    #region Using Statements
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    #endregion

    /// <summary>
    /// Position-only vertex; SizeInBytes is 12 because the single Vector3 is three 4-byte floats,
    /// so the constant must change along with the declaration below.
    /// </summary>
    public struct TerrainVertex
    {
        public Vector3 Position;

        public const int SizeInBytes = 12;

        /// <summary>
        /// One Position element at byte offset 0 with usage index 0, matching the Position field.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
		(
			new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 )
		);
    }

    public class Terrain
    {
        /// <summary>
        /// Multiplied by 4 when copied into each loaded cell's SeaLevel, so 12.22 becomes 48.88
        /// there; the shader and camera floor use the separate literal 12.39 instead.
        /// </summary>
        public float StandardSeaLevel = 12.22f;
        /// <summary>
        /// These five values are read from the header of the first terrain file; InitCells sizes
        /// the cell grid from numberOfCellsX and numberOfCellsY.
        /// </summary>
        public int levels;
        public int numberOfCellsX;
        public int numberOfCellsY;
        public int cellWidth;
        public int quadDistance;

        /// <summary>
        /// Each file loader call adds one to currentLoadingValue and raises
        /// newLoadingValueAvailable; LoadTerrain makes eight such calls. The volatile flags let
        /// other code see progress while loading runs.
        /// </summary>
        public int currentLoadingValue = 0;
        public int maxLoadingValue = 15;
        public volatile bool newLoadingValueAvailable = false;
        public volatile bool terrainLoadingFinished = false;
        /// <summary>
        /// Advanced by UpdateTime or taken from the replay, and passed to the shader as "Time".
        /// </summary>
        public float virtualTime = 0;

        private TerrainCell[][] terrainCells;
        private Texture2D fineTexture; // used as temporal texture to assign texture a depending on availablity to the effect

        public Texture2D water;
        public Texture2D detail;
        public TextureCube sky;
        /// <summary>
        /// Computed once in Init; Update adds the camera position to it, so the sun stays at a
        /// fixed offset from the viewer.
        /// </summary>
        private Vector3 originalSunPosition;
        public Vector3 sunPosition;
        private Vector2 sunAngles; // x = vertical; y = horizontal
        public Surface surface;
        private SkyBox skyBox;
        private Horizon horizon;

        private Map map;

        /// <summary>
        /// DrawCells walks this many cells per side, independent of numberOfCellsX and
        /// numberOfCellsY.
        /// </summary>
        private int elementSideCount = 16; // the map is divided into 16x16=256 elements
        /// <summary>
        /// In a 16x16 grid the largest Manhattan distance between two cells is 15 + 15 = 30, so
        /// buckets 0 through 30 cover every cell.
        /// </summary>
        private int catCount = 30;

        /// <summary>
        /// Clear colour for the overview map, visible wherever the map geometry does not cover.
        /// </summary>
        private Color sea = new Color(26, 58, 95);
        private GraphicsDevice device;
        public Effect effect;

        /// <summary>
        /// sorting map elements for front to back rendering
        /// </summary>
        int[] catFill;
        /// <summary>
        /// catStart[q] is where bucket q begins inside catX and catY, and catFill[q] is how many
        /// entries it currently holds; catX and catY store the grid coordinates of the sorted
        /// cells.
        /// </summary>
        int[] catStart;
        int[] catX;
        int[] catY;
        /// <summary>
        /// Counts the cells taken from the buckets in one DrawCells call, whether drawn or culled;
        /// it limits the total to 180 and fine textures to the first 15.
        /// </summary>
        private int drawCounter = 0;
        /// <summary>
        /// Total length of catX and catY, grown by InitCells as it lays out the buckets.
        /// </summary>
        private int catMaxLength = 1;
        /// <summary>
        /// The disabled state is used for the sky box so it neither tests nor writes depth, leaving
        /// the terrain drawn later to cover it.
        /// </summary>
        private DepthStencilState depthBufferStateEnable;
        private DepthStencilState depthBufferStateDisable;
        private Random random;
        /// <summary>
        /// Grid coordinates of the last sub-cell read by the terrain loader.
        /// </summary>
        private int currentLoadingValueX = 0;
        private int currentLoadingValueY = 0;

        /// <summary>
        /// Overview-map positions rebuilt on every DrawMap call; temp is scratch space for swapping
        /// their X and Z.
        /// </summary>
        private Vector3 mapAircraftPosition;
        private Vector3 mapAircraftOpponentPosition;
        private float temp;

        /// <summary>
        /// Only builds the two depth states; the device and all other objects come later from Init.
        /// </summary>
        public Terrain()
        {
            depthBufferStateEnable = new DepthStencilState();
            depthBufferStateEnable.DepthBufferEnable = true;
            depthBufferStateEnable.DepthBufferWriteEnable = true;
            depthBufferStateDisable = new DepthStencilState();
            depthBufferStateDisable.DepthBufferEnable = false;
            depthBufferStateDisable.DepthBufferWriteEnable = false;
        }

        /// <summary>
        /// Must run before LoadContent and LoadTerrain, since both use the surface and device set
        /// here.
        /// </summary>
        public void Init(GraphicsDevice device)
        {
            this.device = device;
            surface = new Surface();
            surface.Init(device);

            // 25 degrees about X and 45 + 31.5 = 76.5 degrees about Y.
            sunAngles = new Vector2(MathHelper.ToRadians(25f), MathHelper.ToRadians(45 + 31.5f));
            // With XNA row vectors, the point (0, 0, -10000) is rotated about X first and then
            // about Y, placing the sun 10000 units from the origin.
            originalSunPosition = Vector3.Transform(new Vector3(0, 0, -10000), Matrix.CreateRotationX(sunAngles.X) * Matrix.CreateRotationY(sunAngles.Y));
            skyBox = new SkyBox();
            skyBox.Init(device, 3072);
            horizon = new Horizon();
            horizon.Init(device, 3072, 2048);
            map = new Map();
            map.Init(device);

            random = new Random();
        }

        // initialize new environment
        public void InitCells()
        {
            // Rows are indexed by y and columns by x; each slot stays null until the terrain
            // loader creates that cell.
            terrainCells = new TerrainCell[numberOfCellsY][];
            for (int y = 0; y < numberOfCellsY; y++)
            {
                terrainCells[y] = new TerrainCell[numberOfCellsX];
            }

            // order cells from nearest to furthest from center cell
            catFill = new int[catCount + 1];
            // Bucket 0 holds only the camera's own cell; bucket q >= 1 is given room for 4q
            // entries, the count of cells at distance q on an unbounded grid, which a bounded grid
            // can only reduce.
            catStart = new int[catCount + 1];
            catStart[0] = 0;
            catMaxLength = 1; // always needs to be greater 0
            // Trace: catStart[1] = 1, catStart[2] = 5, catStart[3] = 13, and so on; after q = 30,
            // catMaxLength = 1 + 4 * (1 + ... + 30) = 1 + 4 * 465 = 1861.
            for (int i = 1; i <= catCount; i++)
            {
                catStart[i] = catMaxLength;
                catMaxLength += i * 4;
            }
            catX = new int[catMaxLength];
            catY = new int[catMaxLength];
        }

        /// <summary>
        /// Content.Load returns a shared cached effect, so it is cloned; parameter changes made
        /// here and in Draw then stay on this copy.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            water = Content.Load<Texture2D>(@"Landscape\PoolWater");
            detail = Content.Load<Texture2D>(@"Landscape\Rauschen");

            sky = Content.Load<TextureCube>(@"Landscape\WorldCube");

            // shader
            effect = Content.Load<Effect>(@"Effects\EnvironmentShadowShader").Clone();

            // Sets the starting technique and constant lighting and sky parameters; Draw and
            // DrawMap switch techniques and set per-frame values later.
            effect.CurrentTechnique = effect.Techniques["SimpleLight"];
            effect.Parameters["MaterialColor"].SetValue(new Vector3(0.8f, 0.3f, 0.1f));
            effect.Parameters["AmbientColor"].SetValue(new Vector3(0.1f, 0.1f, 0.1f));
            effect.Parameters["SpecularColor"].SetValue(new Vector3(1, 0.9f, 0.9f));

            effect.Parameters["BrightSky"].SetValue(new Vector3(0.68f, 0.85f, 0.9f));
            effect.Parameters["DarkSky"].SetValue(new Vector3(0, 0.025f, 0.1f));
            effect.Parameters["WaterSurface"].SetValue(water);
            effect.Parameters["SurfaceTexture2_Detail"].SetValue(detail);
            effect.Parameters["SkyTexture"].SetValue(sky);

            surface.LoadContent(Content);
        }

        /// <summary>
        /// The order matters. The first terrain file must carry the header that sizes the grid. The
        /// height files write into cells the terrain files created. terrainLoadingFinished is
        /// raised only after everything else.
        /// </summary>
        public void LoadTerrain()
        {
            // load and set landscape
            LoaderSetTerrainData_File(device, "TAS129L_Tex25_0.IHD");
            LoaderSetTerrainData_File(device, "TAS129L_Tex25_1.IHD");
            LoaderSetTerrainData_File(device, "TAS129L_Tex25_2.IHD");
            LoaderSetTerrainData_File(device, "TAS129L_Tex25_3.IHD");
            LoaderSetTerrainData_File(device, "TAS129L_Tex25_4.IHD");

            // load and set height values
            int cellX = 0;
            // The same cursor is passed by ref to every height file, so each file continues
            // filling cells in row-major order where the previous one stopped.
            int cellY = 0;
            LoaderSetHeightData_File(ref cellX, ref cellY, "TASH_0.IHD");
            LoaderSetHeightData_File(ref cellX, ref cellY, "TASH_1.IHD");
            LoaderSetHeightData_File(ref cellX, ref cellY, "TASH_2.IHD");

            terrainLoadingFinished = true;
        }

        /// <summary>
        /// Layout read: an int32 sub-cell count and a bool header flag; if the flag is set, five
        /// int32 header values follow. Each sub-cell then has int32 x and y coordinates and its
        /// data, which TerrainCell.LoadData reads from the same reader. BinaryReader reads
        /// little-endian values.
        /// </summary>
        private void LoaderSetTerrainData_File(GraphicsDevice device, string filename)
        {
            string path = @"TerrainData\" + filename;

            System.IO.Stream stream = TitleContainer.OpenStream(path);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

                int subCount = reader.ReadInt32();

                bool isFirstSub = reader.ReadBoolean();
                if (isFirstSub)
                {
                    levels = reader.ReadInt32();
                    numberOfCellsX = reader.ReadInt32();
                    numberOfCellsY = reader.ReadInt32();
                    cellWidth = reader.ReadInt32();
                    quadDistance = reader.ReadInt32();

                    // Recreates the whole grid; a header appearing in a later file would therefore
                    // drop the cells loaded before it.
                    InitCells();
                }
                
                // reconstruct terrain
                TerrainVertex[] terrainVertices = new TerrainVertex[18189];
                byte[] indexBytes = new byte[582048];

                for (int i = 0; i < subCount; i++)
                {
                    int subX = reader.ReadInt32();
                    int subY = reader.ReadInt32();

                    terrainCells[subY][subX] = new TerrainCell();
                    terrainCells[subY][subX].LoadData(device, ref reader, ref terrainVertices, ref indexBytes);
                    // The cell's SeaLevel is set after LoadData returns, so it replaces whatever
                    // LoadData left there.
                    terrainCells[subY][subX].SeaLevel = this.StandardSeaLevel * 4f;

                    currentLoadingValueX = subX;
                    currentLoadingValueY = subY;
                }

                // The flag is only raised here; it is up to whatever observes the progress to
                // clear it.
                currentLoadingValue++;
                newLoadingValueAvailable = true;

                stream.Close();
        }

        /// <summary>
        /// Layout read: an int32 cell count, then for each cell an int32 value count followed by
        /// that many 4-byte floats. Each cell's floats become a new heightMapBuffer at the cursor
        /// cell. The target cell must already exist, or the assignment dereferences null.
        /// </summary>
        private void LoaderSetHeightData_File(ref int cellX, ref int cellY, string filename)
        {
            string path = @"TerrainData\" + filename;

            System.IO.Stream streamH = TitleContainer.OpenStream(path);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(streamH);

                int cellCount = reader.ReadInt32();

                // reconstruct terrain
                byte[] source = new byte[129 * 129 * 4];
                // Four-byte scratch buffer that ConvertBytes refills for every float.
                byte[] target = new byte[4];
                for (int i = 0; i < cellCount; i++)
                {
                    // get number of values in current cell
                    int valuesCount = reader.ReadInt32();

                    // read all heights from current cell
                    int index = 0;
                    // valuesCount values of 4 bytes each; index steps through them 4 at a time.
                    source = reader.ReadBytes(valuesCount * 4);
                    terrainCells[cellY][cellX].heightMapBuffer = new float[valuesCount];

                    for (int j = 0; j < valuesCount; j++)
                    {
                        // The bytes are reordered for the host so BitConverter.ToSingle reads the
                        // same value on little- and big-endian machines.
                        ConvertBytes(ref source, index, ref target);
                        terrainCells[cellY][cellX].heightMapBuffer[j] = BitConverter.ToSingle(target, 0);
                        index += 4;
                    }

                    // Row-major advance: with 16 cells per row, after (15, 0) the cursor wraps to
                    // (0, 1).
                    cellX++;
                    if (cellX == numberOfCellsX)
                    {
                        cellX = 0;
                        cellY++;
                    }
                }

                currentLoadingValue++;
                newLoadingValueAvailable = true;

                streamH.Close();
        }

        /// <summary>
        /// Level of detail is recomputed first, from the current camera. During a replay the clock
        /// comes from the replay, so the time-driven shader effects follow the recording.
        /// </summary>
        public void Update(ref Camera cam, AircraftObject aircraft)
        {
            CalculateLODValues(ref cam);

            sunPosition = originalSunPosition + cam.cameraPosition;
            skyBox.SetPosition(cam.cameraPosition);
            if (!aircraft.replay.replayActive)
                UpdateTime();
            else
                virtualTime = aircraft.replay.GetWaterTimer();

            surface.Update(ref cam);
        }

        /// <summary>
        /// Adds 0.1 per call; the limit 10000 * pi is about 31415.9, so the wrap to 0 comes after
        /// roughly 314,159 calls.
        /// </summary>
        public void UpdateTime()
        {
            virtualTime += 0.1f;

            // reset after 10000 PI :)
            if (virtualTime >= 10000 * 3.1415926535897932384626433832795)
            {
                virtualTime = 0;
            }
        }

        /// <summary>
        /// The file bytes are treated as little-endian: on a little-endian host they are copied
        /// unchanged, and on a big-endian host b0 b1 b2 b3 becomes b3 b2 b1 b0.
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

        // every cell gets level according to height and distance
        public void CalculateLODValues(ref Camera cam)
        {
            // Visits cells row by row; each cell computes its own level from the camera, and
            // SetCellLevel passes it on to the neighbours.
            for (int y = 0; y < numberOfCellsY; y++)
            {
                for (int x = 0; x < numberOfCellsX; x++)
                {
                    SetCellLevel(x, y, terrainCells[y][x].CalcVisibilityLevel(ref cam));
                }
            }
        }

        /// <summary>
        /// Floors the result at 12.39, the same value Draw gives the shader as SeaLevel, so the
        /// camera stays above that level where the ground is lower or GetHeight returns 0.
        /// </summary>
        public float GetCameraHeight(float x, float y)
        {
            return Math.Max(12.39f, GetHeight(x, y));
        }

        /// <summary>
        /// Accepts only 0 &lt; x &lt; 8192 and -8192 &lt; y &lt; 0 and shifts y up by 8192. The
        /// cell index is the coordinate minus its remainder, divided by 512. Example: x = 1000, y =
        /// -7000 gives y = 1192, rX = 488, rY = 168, cell (1, 2). Outside the range it returns 0,
        /// and inside it returns the cell height lowered by 0.003.
        /// </summary>
        public float GetHeight(float x, float y)
        {
            if (x > 0 && x < 512 * 16 && y < 0 && y > -512 * 16)
            {
                y += 512 * 16;

                float rX = x % 512;
                float rY = y % 512;

                int cellX = Convert.ToInt32((x - rX) / 512);
                int cellY = Convert.ToInt32((y - rY) / 512);

                if (cellX >= 0 && cellX <= 15 && cellY >= 0 && cellY <= 15)
                {
                    return terrainCells[cellY][cellX].GetHeight(rX, rY) - 0.003f; // -0.003f for water coastlines
                }
                else return 0.0f;
            }
            else return 0.0f;
        }

        /// <summary>
        /// Uses the same mapping as GetHeight but without its coordinate range test, relying only
        /// on the 0 to 15 cell index check; outside that it returns straight up.
        /// </summary>
        public Vector3 GetNormal(float x, float y)
        {
            y += 512 * 16;

            float rX = x % 512;
            float rY = y % 512;

            int cellX = Convert.ToInt32((x - rX) / 512);
            int cellY = Convert.ToInt32((y - rY) / 512);

            if (cellX >= 0 && cellX <= 15 && cellY >= 0 && cellY <= 15)
            {
                return terrainCells[cellY][cellX].GetNormal(rX, rY);
            }
            else return Vector3.UnitY;
        }

        // cells set the number of loaded neighbour cells depending on their level:
        // different plateau sizes
        private void SetCellLevel(int x, int y, int newLevel)
        {
            // Sides are numbered 0 toward y - 1, 1 toward x + 1, 2 toward y + 1 and 3 toward x -
            // 1. Each neighbour is told this cell's level on its side facing this cell. On the
            // grid border, the cell's own outer side gets its own level instead.
            terrainCells[y][x].SwitchLevel(newLevel);

            if (y > 0)
                terrainCells[y - 1][x].SetNeighbourLevel(2, newLevel);
            else
                terrainCells[y][x].SetNeighbourLevel(0, newLevel);

            if (x < numberOfCellsX - 1)
                terrainCells[y][x + 1].SetNeighbourLevel(3, newLevel);
            else
                terrainCells[y][x].SetNeighbourLevel(1, newLevel);

            if (y < numberOfCellsY - 1)
                terrainCells[y + 1][x].SetNeighbourLevel(0, newLevel);
            else
                terrainCells[y][x].SetNeighbourLevel(2, newLevel);

            if (x > 0)
                terrainCells[y][x - 1].SetNeighbourLevel(1, newLevel);
            else
                terrainCells[y][x].SetNeighbourLevel(3, newLevel);
        }

        /// <summary>
        /// Drawing function for normal camera
        /// </summary>
        /// <param name="cam">viewing camera</param>
        /// <param name="rasterizer">solid or wireframe</param>
        /// <param name="skyOnly">not evaluated</param>
        /// <param name="shadowCamera1">viewing camera for near shadow</param>
        /// <param name="shadowTexture1">shadow depth map</param>
        public void Draw(ref Camera cam, RasterizerState rasterizer, bool skyOnly, Camera shadowCamera1, Texture2D shadowTexture1)
        {
            // Calls the full overload without a second shadow; the null camera and texture are not
            // read, because those parameters are set only when useSecondShadow is true.
            Draw(ref cam, rasterizer, skyOnly, false, shadowCamera1, null, shadowTexture1, null);
        }

        /// <summary>
        ///  Drawing function for the overview map with the aircraft positions
        /// </summary>
        /// <param name="mapCam">camera looking down on the map</param>
        /// <param name="aircraft">own aircraft</param>
        /// <param name="opponentAircraft">opponent aircraft</param>
        /// <param name="showOpponent">flag to show the opponent on the map</param>
        /// <param name="isDemoVersion">flag for the demo version</param>
        /// <param name="instruments">instrument texture</param>
        public void DrawMap(Camera mapCam, AircraftObject aircraft, AircraftObject opponentAircraft, bool showOpponent, bool isDemoVersion, Texture2D instruments)
        {
            // World to map space: Y is fixed at 5, Z is negated and halved, and X is halved and
            // shifted by -2048; then X and Z are swapped. Example: (4096, 100, -2048) becomes Z =
            // 1024 and X = 0, and after the swap (1024, 5, 0).
            mapAircraftPosition = aircraft.position;
            mapAircraftPosition.Y = 5;
            mapAircraftPosition.Z = -mapAircraftPosition.Z;
            mapAircraftPosition.Z /= 2;
            mapAircraftPosition.X /= 2;
            mapAircraftPosition.X -= 512 * 4;
            temp = mapAircraftPosition.X;
            mapAircraftPosition.X = mapAircraftPosition.Z;
            mapAircraftPosition.Z = temp;

            mapAircraftOpponentPosition = opponentAircraft.position;
            mapAircraftOpponentPosition.Y = 5;
            mapAircraftOpponentPosition.Z = -mapAircraftOpponentPosition.Z;
            mapAircraftOpponentPosition.Z /= 2;
            mapAircraftOpponentPosition.X /= 2;
            mapAircraftOpponentPosition.X -= 512 * 4;
            temp = mapAircraftOpponentPosition.X;
            mapAircraftOpponentPosition.X = mapAircraftOpponentPosition.Z;
            mapAircraftOpponentPosition.Z = temp;

            // Cleared first so that anything the map geometry leaves uncovered shows the sea
            // colour.
            device.Clear(sea);

            // SurfaceTexture2 is cleared for the map, so only the coarse texture and the
            // instruments texture feed this technique.
            effect.CurrentTechnique = effect.Techniques["Map"];
            effect.Parameters["ModelViewProj"].SetValue(mapCam.cameraViewMatrix * mapCam.cameraProjectionMatrix);
            effect.Parameters["Model"].SetValue(Matrix.Identity);
            effect.Parameters["AircraftPosition"].SetValue(mapAircraftPosition);
            effect.Parameters["AircraftOpponentPosition"].SetValue(mapAircraftOpponentPosition);
            effect.Parameters["showOpponent"].SetValue(showOpponent);
            effect.Parameters["SurfaceTexture2"].SetValue((Texture)null);
            effect.Parameters["SurfaceTexture3"].SetValue(surface.GetCoarseTexture(10, 10));
            effect.Parameters["TexCorrection"].SetValue(new Vector4(0, 0, 0, 0));
            effect.Parameters["Time"].SetValue(this.virtualTime);
            effect.Parameters["demo"].SetValue(isDemoVersion);
            effect.Parameters["SurfaceTexture4"].SetValue(instruments);
            // The map is drawn four times, with TexCorrection offsets (0, 0), (2048, 0), (2048,
            // -2048) and (0, -2048) and a different coarse texture each time. Apply runs before
            // each draw so that pass's parameters are committed.
            effect.CurrentTechnique.Passes[0].Apply();
            map.Draw(mapCam);
            effect.Parameters["SurfaceTexture3"].SetValue(surface.GetCoarseTexture(10, 2));
            effect.Parameters["TexCorrection"].SetValue(new Vector4(2048, 0, 0, 0));
            effect.CurrentTechnique.Passes[0].Apply();
            map.Draw(mapCam);
            effect.Parameters["SurfaceTexture3"].SetValue(surface.GetCoarseTexture(2, 2));
            effect.Parameters["TexCorrection"].SetValue(new Vector4(2048, 0, -2048, 0));
            effect.CurrentTechnique.Passes[0].Apply();
            map.Draw(mapCam);
            effect.Parameters["SurfaceTexture3"].SetValue(surface.GetCoarseTexture(2, 10));
            effect.Parameters["TexCorrection"].SetValue(new Vector4(0, 0, -2048, 0));
            effect.CurrentTechnique.Passes[0].Apply();
            map.Draw(mapCam);
        }

        /// <summary>
        /// Drawing function for all drawing functions
        /// </summary>
        /// <param name="cam">viewing camera</param>
        /// <param name="rasterizer">solid or wireframe</param>
        /// <param name="skyOnly">not evaluated</param>
        /// <param name="useSecondShadow">flag for second shadow (in combination with larger viewing distance)</param>
        /// <param name="shadowCamera1">viewing camera for near shadow</param>
        /// <param name="shadowCamera2">viewing camera for far shadow</param>
        /// <param name="shadowTexture1">shadow depth map 1</param>
        /// <param name="shadowTexture2">shadow depth map 2</param>
        public void Draw(ref Camera cam, RasterizerState rasterizer, bool skyOnly, bool useSecondShadow, Camera shadowCamera1, Camera shadowCamera2, Texture2D shadowTexture1, Texture2D shadowTexture2)
        {
            // The sky is drawn only in solid fill mode, so wireframe shows the terrain alone.
            if (rasterizer.FillMode == FillMode.Solid)
            {
                // Draw skyBox
                Matrix world1 = Matrix.CreateTranslation(skyBox.position);

                // The sky is drawn with depth off, so it writes no depth and the terrain drawn
                // later covers it.
                device.DepthStencilState = depthBufferStateDisable;

                // surface shader (or sky shader)
                effect.CurrentTechnique = effect.Techniques["Sky"];
                // Sky is translated to the sky box position, which Update keeps at the camera.
                effect.Parameters["SkyTexture"].SetValue(sky);
                effect.Parameters["ModelViewProj"].SetValue(world1 * cam.cameraViewMatrix * cam.cameraProjectionMatrix);
                effect.Parameters["Model"].SetValue(world1);
                effect.CurrentTechnique.Passes[0].Apply();
                skyBox.Draw();
            }

            // Opaque blending, default depth and the caller's rasterizer are restored after the
            // sky, and they also apply when the sky was skipped.
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = rasterizer;

            // surface shader (or terrain shader)
            bool usePixelFog = true;
            // Fixed per call: pixel fog is always on and textureAvailable is always false.
            bool useTexture = false;
            effect.CurrentTechnique = effect.Techniques["SimpleLight"];
            effect.Parameters["ModelViewProj"].SetValue(cam.cameraViewMatrix * cam.cameraProjectionMatrix);
            effect.Parameters["Model"].SetValue(Matrix.Identity);
            effect.Parameters["CamPosition"].SetValue(new Vector4(cam.cameraPosition.X, cam.cameraPosition.Y, cam.cameraPosition.Z, 0));
            effect.Parameters["Time"].SetValue(virtualTime);
            // The second shadow's matrix and texture are set only when it is used, so a null
            // second camera or texture is allowed otherwise.
            effect.Parameters["LightViewProj1"].SetValue(shadowCamera1.cameraViewMatrix * shadowCamera1.cameraProjectionMatrix);
            effect.Parameters["useSecondShadow"].SetValue(useSecondShadow);

            if (useSecondShadow)
                effect.Parameters["LightViewProj2"].SetValue(shadowCamera2.cameraViewMatrix * shadowCamera2.cameraProjectionMatrix);

            effect.Parameters["ShadowTexture1"].SetValue(shadowTexture1);

            if (useSecondShadow)
                effect.Parameters["ShadowTexture2"].SetValue(shadowTexture2);

            effect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0));
            // The shader gets 12.39 as its sea level, not the per-cell SeaLevel set during
            // loading.
            effect.Parameters["SeaLevel"].SetValue(12.39f);
            effect.Parameters["usePixelFog"].SetValue(usePixelFog);
            effect.Parameters["textureAvailable"].SetValue(useTexture);

            // draw from near to far
            DrawCells(cam.cameraPosition.X, cam.cameraPosition.Z);

            // The horizon is drawn after all cells, with whatever effect state DrawCells applied
            // last.
            horizon.Draw();
        }

        /// <summary>
        /// Finds the camera's cell the same way GetHeight does, clamped to 0 to 15 so a camera
        /// outside the grid sorts from the nearest edge cell. Each of the 256 cells goes into the
        /// bucket for its Manhattan distance from that cell. Buckets are then read from nearest to
        /// farthest. Example: with the camera in cell (3, 5), cell (0, 0) lands in bucket 8 and
        /// cell (15, 15) in bucket 22.
        /// </summary>
        private void DrawCells(float xPosition, float zPosition)
        {
            drawCounter = 0;
            int x = 0;
            int y = 0;
            zPosition += 512 * 16;
           
            float rX = xPosition % 512;
            float rY = zPosition % 512;

            int cellX = Convert.ToInt32((xPosition - rX) / 512);
            int cellY = Convert.ToInt32((zPosition - rY) / 512);
            if (cellX < 0) cellX = 0; else if (cellX > 15) cellX = 15;
            if (cellY < 0) cellY = 0; else if (cellY > 15) cellY = 15;

            for (int j = 0; j < elementSideCount; j++)
            {
                for (int i = 0; i < elementSideCount; i++)
                {
                    // quality ranges from 0 to 30, which matches the catCount + 1 buckets, and
                    // each bucket's capacity of 4 * quality is not exceeded on a bounded grid.
                    int quality = Math.Abs(i - cellX) + Math.Abs(j - cellY);
                    int pos = catStart[quality] + catFill[quality];
                    catX[pos] = i;
                    catY[pos] = j;
                    catFill[quality]++;
                }
            }

            int counter = 0;
            for (int i = 0; i <= catCount; i++)
            {
                for (int j = 0; j < catFill[i]; j++)
                {
                    int pos = catStart[i] + j;
                    x = catX[pos];
                    y = catY[pos];
                    // At most 180 cells are taken from the buckets, counting culled ones, but the
                    // loop still runs to the end so every bucket's fill is reset.
                    if (drawCounter < 180)
                    {
                        drawCounter++;
                        if (terrainCells[y][x].cellInRange && terrainCells[y][x].cellInSight)
                        {
                            // counter counts only the cells actually drawn; the else branch below
                            // relies on it staying 0 until the first draw.
                            counter++;

                            fineTexture = null;
                            float offsetX = 0;
                            float offsetY = 0;
                            // only for the first 15 cells:
                            if (drawCounter < 16) // maxActiveSurface
                            {
                                // drawCounter has already been incremented, so this covers values
                                // 1 to 15. Later cells keep fineTexture null and offsets of zero.
                                fineTexture = surface.GetFineTexture(x, y);
                                effect.Parameters["SurfaceTexture2"].SetValue(fineTexture);
                                surface.GetFineTextureOffsets(x, y, out offsetX, out offsetY);
                            }
                            // x / 2 and x / 8 in the TexCorrection vector are integer divisions:
                            // for x = 7 they give 3 and 0, to which the fine-texture offset is
                            // added.
                            effect.Parameters["SurfaceTexture3"].SetValue(surface.GetCoarseTexture(x, y));
                            // shifted surface textures
                            effect.Parameters["TexCorrection"].SetValue(new Vector4(x / 2 + offsetX, y / 2 + offsetY, x / 8, y / 8));
                            
                            // The terrain texture is switched on only for cells that received a
                            // fine texture.
                            if (fineTexture == null)
                            {
                                effect.Parameters["useTerrainTexture"].SetValue(false);
                            }
                            else
                            {
                                effect.Parameters["useTerrainTexture"].SetValue(true);
                            }

                            effect.CurrentTechnique.Passes[0].Apply();

                            terrainCells[y][x].Draw(device);
                        }
                        else if (counter == 0)
                        {
                            // draw seamless terrain over whole distance
                            effect.Parameters["TexCorrection"].SetValue(new Vector4(x / 2, y / 2, x / 8, y / 8));
                            // Runs only for culled cells met before any cell has been drawn; it
                            // commits this cell's coarse offsets with the terrain texture off.
                            effect.Parameters["useTerrainTexture"].SetValue(false);
                            effect.CurrentTechnique.Passes[0].Apply();
                        }
                    }
                }
                // Emptied after reading so the next call starts from empty buckets; without this,
                // positions would run past each bucket's capacity.
                catFill[i] = 0;
            }
        }
    }
}
