/*
 * Shows the game's menu pages as textures on the sides of a 3D box and turns between them with a
 * spring-damped camera. Init builds three 680 by 500 quads around the Y axis. LoadContent then
 * creates every UIPage and wires each one to shared game objects through public fields; Init must
 * run first because LoadContent hands its device and SpriteBatch to the pages. Start,
 * StartWithPage, End and page requests from the current page put the cube into a preparation
 * state, which the state machine at the end of Update consumes: it renders the page being left and
 * the page being entered into two render targets, sets the box angle to plus or minus 90 degrees,
 * and lets the spring turn it back to 0. Draw shows the old page on a side quad and the new page
 * on the front quad. Update returns one reused MenuResult whose flags are cleared at the start of
 * every call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FlightAdventure2
{
    public class MenuCube
    {
        /// <summary>
        /// The three Preparation states are transient. Update's state machine turns each into its
        /// animating state (RotationLeft, RotationRight or ShuttingDown) during the same Update
        /// call in which it handles them, after rendering the page textures. Center means no turn
        /// is in progress, and Off means the menu is inactive.
        /// </summary>
        public enum MenuState { RotationLeftPreparation, RotationLeft, RotationRightPreparation, RotationRight, Center, ShuttingDownPreparation, ShuttingDown, Off }
               
        /// <summary>
        /// The page that receives input each Update. It is rendered into renderTargetMenu2, which
        /// Draw always puts on the front quad. It is null until Start or StartWithPage runs.
        /// </summary>
        private UIPage currentUI;
        /// <summary>
        /// The page being turned away from. Preparation states render it into renderTargetMenu1,
        /// which Draw shows on a side quad while the box turns.
        /// </summary>
        private UIPage previousUI;

        /// <summary>
        /// Filled by LoadContent and passed to the current page's Update, which chooses its next
        /// page from it.
        /// </summary>
        public UIPageContainer pageContainer;
                    
        /// <summary>
        /// Copied onto whichever page is current at every Update.
        /// </summary>
        public bool testingEnabled = false;
        /// <summary>
        /// Starts Off, so IsActive is false until Start or StartWithPage is called.
        /// </summary>
        private MenuState state = MenuState.Off;
        private GraphicsDevice device = null;
        /// <summary>
        /// A clone of the loaded shader set to its "Menu" technique. Draw sets its matrices,
        /// texture and visibility every frame.
        /// </summary>
        public Effect effect;
        private Texture2D titleTexture; 
        private Texture2D menuTexture;
        /// <summary>
        /// Both targets are 680 by 500 texels, matching the 680 by 500 unit quads built in Init.
        /// Target 1 holds the page being left and target 2 holds the current page.
        /// </summary>
        private RenderTarget2D renderTargetMenu1, renderTargetMenu2;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        /// <summary>
        /// Set by Init to 4 and 6 times the segment count.
        /// </summary>
        public int NumberVertices;
        public int NumberIndices;
        /// <summary>
        /// Draw overwrites Y with CamActualH every frame. X and Z keep whatever value this public
        /// field holds.
        /// </summary>
        public Vector3 position = Vector3.Zero;
        private VertexBuffer vertexbuffer;
        private IndexBuffer indexBuffer;
        private Matrix cameraProjectionMatrix;
        private Matrix cameraViewMatrix;
        /// <summary>
        /// Update applies these each call: acceleration is the distance to the target times
        /// camSpringForce, and speed is multiplied by camDamping after the acceleration is added. A
        /// larger camDamping keeps more speed, so the motion is faster. Start resets both values,
        /// and End picks one of two pairs.
        /// </summary>
        private float camSpringForce = 0.25f;
        private float camDamping = 0.3f;
        /// <summary>
        /// Each axis has its own acceleration, speed, actual and desired value. X and Y are
        /// rotation angles in degrees, D is the camera's Z position, and H is the height written
        /// into position.Y. Draw reads the actual X, Y, D and H values.
        /// </summary>
        private float CamAccelerationX = 0;
        private float CamSpeedX = 0;
        public float CamActualX = 0;
        public float CamDesiredX = 0;
        private float CamAccelerationY = 0;
        private float CamSpeedY = 0;
        public float CamActualY = 0;
        public float CamDesiredY = 0;
        private float CamAccelerationZ = 0;
        private float CamSpeedZ = 0;
        public float CamActualZ = 0;
        public float CamDesiredZ = 0;
        private float CamAccelerationD = 0;
        private float CamSpeedD = 0;
        public float CamActualD = 0;
        public float CamDesiredD = 0;
        private float CamAccelerationH = 0;
        private float CamSpeedH = 0;
        public float CamActualH = 0;
        public float CamDesiredH = 0;
        /// <summary>
        /// Source rectangles in the menu texture atlas for the button icons, the selection arrows,
        /// the digital pad and the bumpers.
        /// </summary>
        private Rectangle A = new Rectangle(81, 890, 78, 80);
        private Rectangle B = new Rectangle(241, 890, 78, 80);
        private Rectangle X = new Rectangle(1, 890, 78, 80);
        private Rectangle Y = new Rectangle(161, 890, 78, 80);
        private Rectangle ReplayArrowGreen = new Rectangle(235, 724, 50, 46);
        private Rectangle ReplayArrowRed = new Rectangle(235, 771, 50, 46);
        private Rectangle DigitalPad = new Rectangle(677, 921, 95, 95);
        private Rectangle LeftBumper = new Rectangle(785, 846, 112, 48);
        private Rectangle RightBumper = new Rectangle(674, 846, 112, 48);
        /// <summary>
        /// Y positions for menu rows, 50 pixels apart. The draw helpers put a title at the top and
        /// item i on row i + 1.
        /// </summary>
        private int[] mainMenuYs = { 40, 90, 140, 190, 240, 290, 340, 390, 440 };
        /// <summary>
        /// Destination rectangles for the A and B icons in the bottom row of the 680 by 500 page.
        /// </summary>
        private Rectangle AMainMenuSelectDest = new Rectangle(160, 465, 26, 26);
        private Rectangle BMainMenuBackDest = new Rectangle(400, 465, 26, 26);
        /// <summary>
        /// Copied onto the current page at the start of every Update.
        /// </summary>
        public float xCorr = 0;
        public float yCorr = 0;
        public float zCorr = 0;
        /// <summary>
        /// Left thumbstick axes read by PrepareGamepadState.
        /// </summary>
        private float stickInputHorizontal = 0.0f;
        private float stickInputVertical = 0.0f;
        /// <summary>
        /// Auto-repeat countdowns, one for each stick direction, used by PrepareGamepadState.
        /// </summary>
        private int stickInputUp = 0;
        private int stickInputDown = 0;
        private int stickInputLeft = 0;
        private int stickInputRight = 0;

        /// <summary>
        /// This single instance is returned by every Update call, so a caller that keeps a
        /// reference sees its flags change on the next Update.
        /// </summary>
        private MenuResult result = new MenuResult();

        /// <summary>
        /// Nothing is set up here. Init and then LoadContent must run before Start or Update.
        /// </summary>
        public MenuCube()
        {
        }

        /// <summary>
        /// Returns null until Start or StartWithPage has set a page.
        /// </summary>
        public UIPage GetCurrentPage()
        {
            return currentUI;
        }

        /// <summary>
        /// Asks the current page whether instruments may be shown, so it needs a current page to be
        /// set.
        /// </summary>
        public bool InstrumentsVisible()
        {
            return currentUI.AllowInstruments();
        }

        /// <summary>
        /// Stores the device and creates the SpriteBatch that LoadContent later shares with every
        /// page. It also builds the static geometry: three quads sharing one shape and rotated 0,
        /// +90 and -90 degrees about Y.
        /// </summary>
        public void Init(GraphicsDevice Device)
        {
            device = Device;
            spriteBatch = new SpriteBatch(device);
            // Uses a 45 degree field of view, the viewport aspect ratio at the time of this call,
            // and near and far planes of 1 and 4000. The camera distances used here, from -1200 to
            // -2000, fall inside that range.
            cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), device.Viewport.AspectRatio, 1.0f, 4000.0f);
            
            // The arrays are sized for eight segments of 4 vertices and 6 indices, which gives 32
            // and 48. The blocks below fill segments 0, 1 and 2, and these are the ranges that
            // Draw reads.
            int NumberSegments = 8;
            NumberVertices = 4*NumberSegments;
            VertexPositionNormalTexture[] Vertices = new VertexPositionNormalTexture[NumberVertices];
            NumberIndices = 6 * NumberSegments;
            int[] Indices = new int[NumberIndices];

            //Z
            int Vi = 0;
            // Front quad at z = -340, spanning x from -340 to 340 and y from -250 to 250. The
            // camera sits on the negative Z side looking toward +Z, so screen right is world -X.
            // For that reason u is 1 at x = -340 and 0 at x = 340, which keeps the page from
            // appearing mirrored. v is 0 at the top edge, y = 250.
            Vertices[Vi * 4] = new VertexPositionNormalTexture(new Vector3(-340, -250, -340), new Vector3(0, 0, -1), new Vector2(1, 1));
            Vertices[Vi * 4 + 1] = new VertexPositionNormalTexture(new Vector3(-340, 250, -340), new Vector3(0, 0, -1), new Vector2(1, 0));
            Vertices[Vi * 4 + 2] = new VertexPositionNormalTexture(new Vector3(340, 250, -340), new Vector3(0, 0, -1), new Vector2(0, 0));
            Vertices[Vi * 4 + 3] = new VertexPositionNormalTexture(new Vector3(340, -250, -340), new Vector3(0, 0, -1), new Vector2(0, 1));

            // Two triangles, (0,1,2) and (2,3,0). Seen from the camera they wind counterclockwise,
            // so the CullClockwise state set in Draw keeps the page sides and drops faces seen
            // from behind. Reordering these indices would hide the quad.
            Indices[Vi * 6] = Vi * 4;
            Indices[Vi * 6 + 1] = Vi * 4 + 1;
            Indices[Vi * 6 + 2] = Vi * 4 + 2;
            Indices[Vi * 6 + 3] = Vi * 4 + 2;
            Indices[Vi * 6 + 4] = Vi * 4 + 3;
            Indices[Vi * 6 + 5] = Vi * 4;

            //Right
            Vi = 1;
            // The front quad's corners and normal turned +90 degrees about Y. When Draw's world
            // rotation is -90 degrees, this quad faces the camera exactly as the front quad does
            // at 0. RotationRight and ShuttingDown start from that angle.
            Vertices[Vi * 4] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(-340, -250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                new Vector2(1, 1));
            Vertices[Vi * 4 + 1] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(-340, 250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                new Vector2(1, 0));
            Vertices[Vi * 4 + 2] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(340, 250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                new Vector2(0, 0));
            Vertices[Vi * 4 + 3] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(340, -250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(90))), 
                new Vector2(0, 1));

            // Same winding as the front quad, offset to vertices 4 to 7 and indices 6 to 11.
            Indices[Vi * 6] = Vi * 4;
            Indices[Vi * 6 + 1] = Vi * 4 + 1;
            Indices[Vi * 6 + 2] = Vi * 4 + 2;
            Indices[Vi * 6 + 3] = Vi * 4 + 2;
            Indices[Vi * 6 + 4] = Vi * 4 + 3;
            Indices[Vi * 6 + 5] = Vi * 4;

            //Left
            Vi = 2;

            // The front quad turned -90 degrees about Y. It faces the camera when the world
            // rotation is +90 degrees, the starting angle of RotationLeft. It uses vertices 8 to
            // 11 and indices 12 to 17.
            Vertices[Vi * 4] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(-340, -250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(-90))), 
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(-90))), 
                new Vector2(1, 1));

            Vertices[Vi * 4 + 1] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(-340, 250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(-90))), 
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(-90))), 
                new Vector2(1, 0));

            Vertices[Vi * 4 + 2] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(340, 250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(-90))),
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(-90))), 
                new Vector2(0, 0));

            Vertices[Vi * 4 + 3] = new VertexPositionNormalTexture(
                Vector3.Transform(new Vector3(340, -250, -340), Matrix.CreateRotationY(MathHelper.ToRadians(-90))), 
                Vector3.Transform(new Vector3(0, 0, -1), Matrix.CreateRotationY(MathHelper.ToRadians(-90))), 
                new Vector2(0, 1));

            Indices[Vi * 6]   = Vi * 4;
            Indices[Vi * 6 + 1] = Vi * 4 + 1;
            Indices[Vi * 6 + 2] = Vi * 4 + 2;
            Indices[Vi * 6 + 3] = Vi * 4 + 2;
            Indices[Vi * 6 + 4] = Vi * 4 + 3;
            Indices[Vi * 6 + 5] = Vi * 4;

            //Prepare vertex and indexbuffer
            vertexbuffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, Vertices.Length, BufferUsage.WriteOnly);
            // The buffers are created WriteOnly and filled once. Nothing in this class changes the
            // geometry afterward.
            vertexbuffer.SetData(Vertices, 0, Vertices.Length);

            // Uses 32-bit indices to match the int array.
            indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, NumberIndices, BufferUsage.WriteOnly);
            indexBuffer.SetData(Indices);
        }

        /// <summary>
        /// Needs Init to have run, since it uses device for the render targets and hands
        /// spriteBatch to every page. It creates all pages in pageContainer, each drawing with the
        /// same SpriteBatch and font, and assigns only the shared game objects each page uses.
        /// </summary>
        public void LoadContent(ContentManager Content, Texture2D title, Texture2D menu, SpriteFont font, UserSettings settings, AircraftObject aircraft, Multiplayer multiplayerObject, GuideInteraction guide, AircraftObject opponentAircraft, Camera camera, HUD hud, Racing race, Pylons pylons, PictureShow pictureShow, VDAudioMusic audioMusic, VDAudioFX audioFX, VDAudioAircraft audioAircraft, Terrain terrain, Testing test)
        {
            // ContentManager returns the same cached Effect for repeated loads of one asset.
            // Cloning gives the menu its own copy, so setting the technique and parameters here
            // does not affect other users of this shader.
            Effect tempEffect = Content.Load<Effect>("Effects\\AircraftShader");
            effect = tempEffect.Clone();
            effect.CurrentTechnique = effect.Techniques["Menu"];

            // Both targets are color-only with no depth buffer. DrawMenu renders pages into them
            // with a SpriteBatch.
            this.renderTargetMenu1 = new RenderTarget2D(device, 680, 500, false, SurfaceFormat.Color, DepthFormat.None);
            this.renderTargetMenu2 = new RenderTarget2D(device, 680, 500, false, SurfaceFormat.Color, DepthFormat.None);

            this.titleTexture = title;
            this.menuTexture = menu;
            this.spriteFont = font;
                        
            //Menu State Objects
            pageContainer = new UIPageContainer();

            //Init
            pageContainer.UIPageTitle = new UIPageTitlePicture();
            // The title page is the only page given the title texture; every other page uses the
            // menu atlas. StartWithPage turns away from this page, and the shutdown sequence turns
            // back to it.
            pageContainer.UIPageTitle.Init(device, spriteBatch, titleTexture, spriteFont);

            // The page that Start opens with.
            pageContainer.UIPageMain = new UIPageMainMenu();
            pageContainer.UIPageMain.Init(device, spriteBatch, menuTexture, spriteFont);            
            pageContainer.UIPageMain.race = race;
            pageContainer.UIPageMain.guideObject = guide;

            pageContainer.UIPageInstructionsOptionsMenu = new UIPageInstructionsOptionsMenu();
            pageContainer.UIPageInstructionsOptionsMenu.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageInstructionsOptionsMenu.guide = guide;

            pageContainer.UIPageSalesMenu = new UIPageSalesMenu();
            pageContainer.UIPageSalesMenu.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageSalesMenu.guide = guide;
            pageContainer.UIPageSalesMenu.settings = settings;
            pageContainer.UIPageSalesMenu.camera = camera;
            pageContainer.UIPageSalesMenu.aircraft = aircraft;

            pageContainer.UIPageCredits = new UIPageCredits();
            pageContainer.UIPageCredits.Init(device, spriteBatch, menuTexture, spriteFont);

            pageContainer.UIPageTips = new UIPageTips();
            pageContainer.UIPageTips.Init(device, spriteBatch, menuTexture, spriteFont);

            pageContainer.UIPageInstructions = new UIPageInstructions();
            pageContainer.UIPageInstructions.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageInstructions.pictureShow = pictureShow;

            pageContainer.UIPageInstructionsCredits = new UIPageInstructionsCredits();
            pageContainer.UIPageInstructionsCredits.Init(device, spriteBatch, menuTexture, spriteFont);

            pageContainer.UIPageMissingPartsInfo = new UIPageMissingPartsInfo();
            pageContainer.UIPageMissingPartsInfo.Init(device, spriteBatch, menuTexture, spriteFont);

            pageContainer.UIPageOptionsMenu = new UIPageOptionsMenu();
            pageContainer.UIPageOptionsMenu.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageOptionsMenu.settings = settings;
            pageContainer.UIPageOptionsMenu.pylons = pylons;
            pageContainer.UIPageOptionsMenu.guide = guide;
            pageContainer.UIPageOptionsMenu.multiplayer = multiplayerObject;

            pageContainer.UIPageAircraft = new UIPageAircraftMenu();
            pageContainer.UIPageAircraft.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageAircraft.settings = settings;
            pageContainer.UIPageAircraft.camera = camera;            
            pageContainer.UIPageAircraft.hud = hud;

            pageContainer.UIPageAircraftMenuSeat = new UIPageAircraftMenuSeat();
            pageContainer.UIPageAircraftMenuSeat.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageAircraftMenuSeat.settings = settings;
            pageContainer.UIPageAircraftMenuSeat.aircraft = aircraft;
            pageContainer.UIPageAircraftMenuSeat.camera = camera;

            pageContainer.UIPageAircraftMenuVisibility = new UIPageAircraftMenuVisibility();
            pageContainer.UIPageAircraftMenuVisibility.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageAircraftMenuVisibility.settings = settings;

            pageContainer.UIPageSoundMenu = new UIPageSoundMenu();
            pageContainer.UIPageSoundMenu.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageSoundMenu.settings = settings;
            pageContainer.UIPageSoundMenu.audioMusic = audioMusic;

            pageContainer.UIPageSoundMenuEffects = new UIPageSoundMenuEffects();
            pageContainer.UIPageSoundMenuEffects.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageSoundMenuEffects.settings = settings;
            pageContainer.UIPageSoundMenuEffects.audioAircraft = audioAircraft;
            pageContainer.UIPageSoundMenuEffects.audioFX = audioFX;

            pageContainer.UIPageSoundMenuMusic = new UIPageSoundMenuMusic();
            pageContainer.UIPageSoundMenuMusic.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageSoundMenuMusic.settings = settings;
            pageContainer.UIPageSoundMenuMusic.music = audioMusic;

            pageContainer.UIPageReplayMenu = new UIPageReplayMenu();
            pageContainer.UIPageReplayMenu.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageReplayMenu.settings = settings;
            pageContainer.UIPageReplayMenu.guideObject = guide;
            pageContainer.UIPageReplayMenu.aircraft = aircraft;

            pageContainer.UIPageReplayMenuSave = new UIPageReplayMenuSave();
            pageContainer.UIPageReplayMenuSave.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageReplayMenuSave.settings = settings;
            pageContainer.UIPageReplayMenuSave.aircraft = aircraft;
            pageContainer.UIPageReplayMenuSave.guideObject = guide;

            pageContainer.UIPageReplayMenuLoad = new UIPageReplayMenuLoad();
            pageContainer.UIPageReplayMenuLoad.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageReplayMenuLoad.settings = settings;
            pageContainer.UIPageReplayMenuLoad.aircraft = aircraft;
            pageContainer.UIPageReplayMenuLoad.guideObject = guide;

            pageContainer.UIPageReplayMenuReplayRegion = new UIPageReplayMenuReplayRegion();
            pageContainer.UIPageReplayMenuReplayRegion.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageReplayMenuReplayRegion.settings = settings;
            pageContainer.UIPageReplayMenuReplayRegion.aircraft = aircraft;
            pageContainer.UIPageReplayMenuReplayRegion.camera = camera;

            pageContainer.UIPageRacingMenu = new UIPageRacingMenu();
            pageContainer.UIPageRacingMenu.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMenu.settings = settings;
            pageContainer.UIPageRacingMenu.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMenu.racing = race;
            pageContainer.UIPageRacingMenu.guideObject = guide;
            pageContainer.UIPageRacingMenu.terrain = terrain;
            pageContainer.UIPageRacingMenu.camera = camera;

            pageContainer.UIPageRacingMultiplayerLobbyStart = new UIPageRacingMultiplayerLobbyStart();
            pageContainer.UIPageRacingMultiplayerLobbyStart.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMultiplayerLobbyStart.settings = settings;
            pageContainer.UIPageRacingMultiplayerLobbyStart.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMultiplayerLobbyStart.racing = race;

            pageContainer.UIPageRacingMenuSelectTrack = new UIPageRacingMenuSelectTrack();
            pageContainer.UIPageRacingMenuSelectTrack.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMenuSelectTrack.settings = settings;
            pageContainer.UIPageRacingMenuSelectTrack.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMenuSelectTrack.racing = race;
            pageContainer.UIPageRacingMenuSelectTrack.pylons = pylons;
            pageContainer.UIPageRacingMenuSelectTrack.terrain = terrain;
            pageContainer.UIPageRacingMenuSelectTrack.camera = camera;
            pageContainer.UIPageRacingMenuSelectTrack.guide = guide;

            pageContainer.UIPageRacingMenuGhost = new UIPageRacingMenuGhost();
            pageContainer.UIPageRacingMenuGhost.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMenuGhost.settings = settings;
            pageContainer.UIPageRacingMenuGhost.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMenuGhost.racing = race;
            pageContainer.UIPageRacingMenuGhost.guide = guide;
            pageContainer.UIPageRacingMenuGhost.opponentAircraft = opponentAircraft;

            pageContainer.UIPageRacingMenuGhostOptions = new UIPageRacingMenuGhostOptions();
            pageContainer.UIPageRacingMenuGhostOptions.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMenuGhostOptions.settings = settings;
            pageContainer.UIPageRacingMenuGhostOptions.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMenuGhostOptions.racing = race;
            pageContainer.UIPageRacingMenuGhostOptions.guide = guide;
            pageContainer.UIPageRacingMenuGhostOptions.opponentAircraft = opponentAircraft;

            pageContainer.UIPageRacingMenuEndRace = new UIPageRacingMenuEndRace();
            pageContainer.UIPageRacingMenuEndRace.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMenuEndRace.settings = settings;
            pageContainer.UIPageRacingMenuEndRace.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMenuEndRace.racing = race;
            pageContainer.UIPageRacingMenuEndRace.guide = guide;
            pageContainer.UIPageRacingMenuEndRace.aircraft = aircraft;
            pageContainer.UIPageRacingMenuEndRace.opponentAircraft = opponentAircraft;

            pageContainer.UIPageRacingMenuEndRaceGhostOptions = new UIPageRacingMenuEndRaceGhostOptions();
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.settings = settings;
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.racing = race;
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.guide = guide;
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.aircraft = aircraft;
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.opponentAircraft = opponentAircraft;

            pageContainer.UIPageRacingMenuEndRaceReplayOptions = new UIPageRacingMenuEndRaceReplayOptions();
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.settings = settings;
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.multiplayer = multiplayerObject;
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.racing = race;
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.guide = guide;
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.aircraft = aircraft;
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.opponentAircraft = opponentAircraft;

            pageContainer.UIPageMultiplayer = new UIPageMultiplayer();
            pageContainer.UIPageMultiplayer.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageMultiplayer.multiplayerObject = multiplayerObject;
            pageContainer.UIPageMultiplayer.guideObject = guide;
            pageContainer.UIPageMultiplayer.aircraft = aircraft;
            pageContainer.UIPageMultiplayer.opponentAircraft = opponentAircraft;
            pageContainer.UIPageMultiplayer.camera = camera;

            pageContainer.UIPageTesting = new UIPageTesting();
            pageContainer.UIPageTesting.Init(device, spriteBatch, menuTexture, spriteFont);
            pageContainer.UIPageTesting.test = test;
        }

        /// <summary>
        /// Puts the selection index of the main, racing and multiplayer pages back to 0. It needs
        /// LoadContent to have created those pages first.
        /// </summary>
        public void ResetMenuPointers()
        {
            pageContainer.UIPageMain.settingsMenuSelectionIndex = 0;

            pageContainer.UIPageRacingMenu.settingsMenuRacingIndex = 0;
            pageContainer.UIPageRacingMultiplayerLobbyStart.settingsMenuRacingIndex = 0;
            pageContainer.UIPageRacingMenuSelectTrack.settingsMenuRacingIndex = 0;
            pageContainer.UIPageRacingMenuGhost.settingsMenuRacingIndex = 0;
            pageContainer.UIPageRacingMenuGhostOptions.settingsMenuRacingIndex = 0;
            pageContainer.UIPageRacingMenuEndRace.settingsMenuRacingIndex = 0;
            pageContainer.UIPageRacingMenuEndRaceGhostOptions.settingsMenuRacingIndex = 0;
            pageContainer.UIPageRacingMenuEndRaceReplayOptions.settingsMenuRacingIndex = 0;

            pageContainer.UIPageMultiplayer.Index = 0;
        }

        /// <summary>
        /// Pre-draw the menu to a render target. Must be called outside any other renderpass or you get a Exception.
        /// </summary>
        public void PrepareMenuTextures(UserSettings settings)
        {
            // Decides which pages to render for the current state. Preparation states render both
            // the page being left (target 1) and the current page (target 2). RotationLeft,
            // RotationRight and Center re-render only the current page, since target 1 still holds
            // the snapshot taken when the turn began. ShuttingDown and Off render nothing.
            switch (state)
            {
                case MenuState.RotationLeftPreparation:
                    DrawMenu(previousUI, renderTargetMenu1, settings);
                    DrawMenu(currentUI, renderTargetMenu2, settings);
                    break;
                case MenuState.RotationLeft:
                    DrawMenu(currentUI, renderTargetMenu2, settings);
                    break;
                case MenuState.RotationRightPreparation:
                    DrawMenu(previousUI, renderTargetMenu1, settings);
                    DrawMenu(currentUI, renderTargetMenu2, settings);
                    break;
                case MenuState.RotationRight:
                    DrawMenu(currentUI, renderTargetMenu2, settings);
                    break;
                case MenuState.Center:
                    DrawMenu(currentUI, renderTargetMenu2, settings);
                    break;
                case MenuState.ShuttingDownPreparation:
                    DrawMenu(previousUI, renderTargetMenu1, settings);
                    DrawMenu(currentUI, renderTargetMenu2, settings);
                    break;                
            }
        }

        /// <summary>
        /// Renders one page into a render target. The page's Draw runs inside this Begin/End on the
        /// shared SpriteBatch, sorted by texture and blended as non-premultiplied alpha.
        /// </summary>
        private void DrawMenu(UIPage screen, RenderTarget2D target, UserSettings settings)
        {
            // The instructions page is never rendered here, so the target keeps whatever it last
            // held.
            if (screen is UIPageInstructions)
            {
                return;
            }

            // Setting the target back to null afterward returns rendering to the back buffer. This
            // is why PrepareMenuTextures must not run in the middle of another render pass.
            device.SetRenderTarget(target);
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
            screen.Draw();
            spriteBatch.End();
            device.SetRenderTarget(null);
        }

        /// <summary>
        /// The first call stretches a 50 by 50 atlas patch over the whole 680 by 500 page. The
        /// second draws a 234 by 98 piece at x = 446, so its right edge lands on 446 + 234 = 680,
        /// the page's right side. Both calls must be made between SpriteBatch Begin and End.
        /// </summary>
        private void DrawMainBackground()
        {
            spriteBatch.Draw(menuTexture, new Rectangle(0, 0, 680, 500), new Rectangle(770, 555, 50, 50), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 1.0f);
            spriteBatch.Draw(menuTexture, new Rectangle(446, 0, 234, 98), new Rectangle(769, 674, 234, 98), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 1.0f);        
        }

        /// <summary>
        /// Draws the main menu title at (10, 10) and seven items at x = 200 on rows 1 to 7. Then it
        /// draws the green arrow 35 pixels left of the items, 4 pixels below the selected row. For
        /// example, selection index 0 puts the arrow at (165, 94) beside "Multiplayer". The index
        /// must stay within 0 to 7 so that index + 1 remains inside mainMenuYs.
        /// </summary>
        private void DrawMainText(UserSettings settings)
        {
            spriteBatch.DrawString(spriteFont, "Main Menu", new Vector2(10f, 10f), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            int LeftCenter = 200;
            spriteBatch.DrawString(spriteFont, "Multiplayer", new Vector2(LeftCenter, mainMenuYs[1]), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Airplane Menu", new Vector2(LeftCenter, mainMenuYs[2]), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Graphics Menu", new Vector2(LeftCenter, mainMenuYs[3]), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Sound Menu", new Vector2(LeftCenter, mainMenuYs[4]), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Racing", new Vector2(LeftCenter, mainMenuYs[5]), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Reset Flight", new Vector2(LeftCenter, mainMenuYs[6]), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Exit Game", new Vector2(LeftCenter, mainMenuYs[7]), Color.White, 
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            Rectangle arrowDestination = new Rectangle(LeftCenter - 35, mainMenuYs[settings.settingsMenuSelectionIndex + 1]+4, 30, 30);
            spriteBatch.Draw(menuTexture, arrowDestination, ReplayArrowGreen, Color.White, 
                0, new Vector2(0, 0), SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Same layout as the main menu with items at x = 100. Three of the rows append the current
        /// value taken from settings, and the arrow follows settingsMenuPlaneSectionIndex.
        /// </summary>
        private void DrawAirplaneText(UserSettings settings)
        {
            spriteBatch.DrawString(spriteFont, "Airplane Menu", new Vector2(10f, 10f), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            int LeftCenter = 100;
            spriteBatch.DrawString(spriteFont, "Adjust Seat", new Vector2(LeftCenter, mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Starting Position: " + settings.GetPlaneStartPosition(), new Vector2(LeftCenter, mainMenuYs[2]), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Instrument Size: " + settings.GetInstrumentDisplay(), new Vector2(LeftCenter, mainMenuYs[3]), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Controller Rumble: " + settings.GetRumbleStatus(), new Vector2(LeftCenter, mainMenuYs[4]), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Set Aircraft Visibility", new Vector2(LeftCenter, mainMenuYs[5]), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            Rectangle arrowDestination = new Rectangle(LeftCenter - 35, mainMenuYs[settings.settingsMenuPlaneSectionIndex + 1]+4, 30, 30);
            spriteBatch.Draw(menuTexture, arrowDestination, ReplayArrowGreen, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Draws two items at x = 200 with the arrow on the row chosen by
        /// settingsMenuPlaneSectionIndex + 1.
        /// </summary>
        private void DrawMultiplayerText(UserSettings settings)
        {
            spriteBatch.DrawString(spriteFont, "Online Multiplayer", new Vector2(10f, 10f), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            int LeftCenter = 200;
            spriteBatch.DrawString(spriteFont, "Start new online game", new Vector2(LeftCenter, mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Join online game", new Vector2(LeftCenter, mainMenuYs[2]), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.0f);
            Rectangle arrowDestination = new Rectangle(LeftCenter - 35, mainMenuYs[settings.settingsMenuPlaneSectionIndex + 1]+4, 30, 30);
            spriteBatch.Draw(menuTexture, arrowDestination, ReplayArrowGreen, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.0f);
        }
        
        /// <summary>
        /// Labels the six camera directions around the digital pad icon at (295, 320). The bumper
        /// icons go at the lower left and lower right under "Front" and "Back".
        /// </summary>
        private void DrawSetHeadPositionText()
        {
            spriteBatch.DrawString(spriteFont, "Up", new Vector2(325, 275), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.0f);
            spriteBatch.DrawString(spriteFont, "Down", new Vector2(300, 410), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.0f);
            spriteBatch.DrawString(spriteFont, "Left", new Vector2(230, 345), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.0f);
            spriteBatch.DrawString(spriteFont, "Right", new Vector2(397, 345), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None,
                0.0f);
            spriteBatch.DrawString(spriteFont, "Front", new Vector2(55, 355), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.0f);
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(575, 355), Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.0f);

            //Buttons and axis
            spriteBatch.Draw(menuTexture, new Vector2(295, 320), DigitalPad, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 
                0.0f);
            spriteBatch.Draw(menuTexture, new Vector2(40, 400), LeftBumper, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, 
                0.0f);
            spriteBatch.Draw(menuTexture, new Vector2(550, 400), RightBumper, Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None,
                0.0f);
        }
        
        /// <summary>
        /// Each label is drawn 40 pixels right of its icon and 6 pixels higher. For example,
        /// "Select" goes at (200, 459) beside the A icon at (160, 465), and "Back" at (440, 459)
        /// beside the B icon at (400, 465).
        /// </summary>
        private void DrawSelectAndBack()
        {
            spriteBatch.DrawString(spriteFont, "Select", new Vector2(AMainMenuSelectDest.Left + 40, AMainMenuSelectDest.Top - 6), 
                Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.5f);
            spriteBatch.Draw(menuTexture, AMainMenuSelectDest, A, Color.White, 
                0, new Vector2(0, 0), SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left + 40, BMainMenuBackDest.Top - 6), 
                Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.5f);
            spriteBatch.Draw(menuTexture, BMainMenuBackDest, B, Color.White, 
                0, new Vector2(0, 0), SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Each label is placed 35 pixels right of its icon and 8 pixels higher. For example, "Set"
        /// is at 195 beside the A icon at 160, "Cancel" at 400 - 75 = 325 beside the B icon at 290,
        /// and "Reset" at 470 beside the Y icon at 435.
        /// </summary>
        private void DrawSetAndCancelAndReset()
        {
            spriteBatch.DrawString(spriteFont, "Set", new Vector2(AMainMenuSelectDest.Left + 35, AMainMenuSelectDest.Top - 8), 
                Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.5f);
            spriteBatch.Draw(menuTexture, new Rectangle(160, 465, 26, 26), A, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.0f);

            spriteBatch.DrawString(spriteFont, "Cancel", new Vector2(BMainMenuBackDest.Left - 75, BMainMenuBackDest.Top - 8), 
                Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.5f);
            spriteBatch.Draw(menuTexture, new Rectangle(290, 465, 26, 26), B, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.0f);

            spriteBatch.DrawString(spriteFont, "Reset", new Vector2(BMainMenuBackDest.Left + 70, BMainMenuBackDest.Top - 8), 
                Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 
                0.5f);
            spriteBatch.Draw(menuTexture, new Rectangle(435, 465, 26, 26), Y, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.0f);
        }
                
        /// <summary>
        /// Opens the menu on the main page.
        /// </summary>
        public void Start()
        {
            StartWithPage(pageContainer.UIPageMain);            
        }

        /// <summary>
        /// Puts the camera back to its starting values and queues a left turn from the title page
        /// to the given page. Textures are rendered on the next Update, when the state machine
        /// handles RotationLeftPreparation.
        /// </summary>
        public void StartWithPage(UIPage page)
        {
            CamActualX = 0;
            CamDesiredX = 0;
            CamActualY = 0;
            CamDesiredY = 0;
            // The camera starts at -2000 and springs to -1200, so Draw's visibility factor rises
            // from (−2000 + 2000) / 800 = 0 toward (−1200 + 2000) / 800 = 1 and the menu fades in
            // as it approaches.
            CamActualD = -2000;
            CamDesiredD = -1200;
            CamActualH = 0;
            CamDesiredH = 0;            
            state = MenuState.RotationLeftPreparation;
            
            currentUI = page;
            previousUI = pageContainer.UIPageTitle;
            // These values override any pair that End set earlier.
            camSpringForce = 0.25f;
            camDamping = 0.3f;
        }

        /// <summary>
        /// Switches the menu off at once, with no shutdown turn or fade.
        /// </summary>
        public void EndDirect()
        {
            state = MenuState.Off;
        }

        /// <summary>
        /// Queues the animated shutdown. Repeated calls while already shutting down are ignored, so
        /// the chosen spring values and the pages captured for the animation stay as they were. The
        /// fast pair, 0.3 and 0.5, keeps more speed per step than the slow pair, 0.25 and 0.4, so
        /// the turn and fade finish sooner.
        /// </summary>
        public void End(UserSettings settings, bool fast)
        {
            if (state != MenuState.ShuttingDownPreparation && state != MenuState.ShuttingDown)
            {
                //Preparation for shutdown. Prepare menu textures.
                state = MenuState.ShuttingDownPreparation;
                if (fast)
                {
                    camSpringForce = 0.3f;
                    camDamping = 0.5f;
                }
                else
                {
                    camSpringForce = 0.25f;
                    camDamping = 0.4f;
                }
            }
        }

        /// <summary>
        /// Does the same page switch that Update makes for a nextPageRequest, without checking that
        /// flag: the current page becomes the previous one, its turnLeft picks the direction, and
        /// its nextUIPage becomes current. The turn starts on the next Update.
        /// </summary>
        public void DoDirectPageSwitch()
        {
            previousUI = currentUI;
            if (currentUI.turnLeft)
            {
                state = MenuState.RotationLeftPreparation;
            }
            else
            {
                state = MenuState.RotationRightPreparation;
            }
            currentUI = currentUI.nextUIPage;
        }

        /// <summary>
        /// Runs one menu step, updating the current page and turning its flags into MenuResult
        /// flags. The order matters: the result is cleared first, then the camera spring advances,
        /// then the page updates, then page changes are applied, and finally the state machine
        /// renders textures and advances the animation. The spring moves by a fixed amount per
        /// call, since gameTime is only passed on to the page.
        /// </summary>
        public MenuResult Update(GameTime gameTime, UserSettings settings, FAGamePadState gamepad, Camera camera, AircraftObject aircraft, GuideInteraction guideInteraction, bool isDemoVersion)
        {
            currentUI.xCorr = xCorr;
            currentUI.yCorr = yCorr;
            currentUI.zCorr = zCorr;
            // Clears every flag in result before the page can set new ones, and marks single-step
            // stick directions on gamepad before it is passed to the page's Update.
            PrepareGamepadState(gamepad);

            // Spring step for each axis. For example, on the first Update after Start, D has a gap
            // of 800: acceleration is 800 × 0.25 = 200, speed becomes 200 × 0.3 = 60, and D moves
            // from -2000 to -1940. On the next call the gap is 740, so speed becomes (60 + 185) ×
            // 0.3 = 73.5.
            CamAccelerationX = (CamDesiredX - CamActualX) * camSpringForce;
            CamAccelerationY = (CamDesiredY - CamActualY) * camSpringForce;
            CamAccelerationZ = (CamDesiredZ - CamActualZ) * camSpringForce;
            CamAccelerationD = (CamDesiredD - CamActualD) * camSpringForce;
            CamAccelerationH = (CamDesiredH - CamActualH) * camSpringForce;
            CamSpeedX += CamAccelerationX;
            CamSpeedY += CamAccelerationY;
            CamSpeedZ += CamAccelerationZ;
            CamSpeedD += CamAccelerationD;
            CamSpeedH += CamAccelerationH;
            CamSpeedX *= camDamping;
            CamSpeedY *= camDamping;
            CamSpeedZ *= camDamping;
            CamSpeedD *= camDamping;
            CamSpeedH *= camDamping;
            CamActualX += CamSpeedX;
            CamActualY += CamSpeedY;
            CamActualZ += CamSpeedZ;
            CamActualD += CamSpeedD;
            CamActualH += CamSpeedH;

            currentUI.testingEnabled = testingEnabled;
            currentUI.isDemoVersion = isDemoVersion;

            //Call before changing the pointers.
            currentUI.Update(gameTime, gamepad, pageContainer);
            // Read from the page that just updated, before currentUI may be replaced below. The
            // redraw then covers the page that asked for it.
            bool redrawRequired = currentUI.redrawRequired;

            // Each page flag is copied into the cleared result, so a flag is true only in the
            // MenuResult of the Update in which the page raised it.
            if (currentUI.goToMarketplace)
            {
                result.GoToMarketplace = true;
            }

            if (currentUI.resetFlight == true)
            {                
                result.resetFlight = true;
            }

            if (currentUI.resetBothAircraft == true)
            {
                result.resetBothAircraft = true;
            }

            // Starting a replay or a race switches the menu off at once through EndDirect, with no
            // closing animation.
            if (currentUI.startReplay)
            {
                result.StartReplay = true;
                EndDirect();
            }

            if (currentUI.startRace)
            {
                result.StartRace = true;
                EndDirect();
            }

            // Leaving racing uses the fast animated shutdown. End sets ShuttingDownPreparation,
            // which the state machine below handles during this same call.
            if (currentUI.exitRace)
            {
                result.ExitRacingMode = true;
                End(settings, true);
            }
            
            if (currentUI.exitMenus == true)
            {
                result.exitMenus = true;
            }

            // Closing the page takes priority over exiting the game and over any page change, so
            // neither of those is handled in the same Update.
            if (currentUI.closeUI == true)
            {
                state = MenuState.ShuttingDownPreparation;
            }            
            else if (currentUI.exitGame == true)
            {
                result.exitGame = true;
            }
            else
            {
                //Pointers change here!
                if (currentUI.nextPageRequest)
                {                    
                    // Page switch: the page just left is kept as previousUI for the side quad, and
                    // turnLeft picks which preparation state is queued. The state machine below
                    // then renders both pages and starts the turn during this same call.
                    previousUI = currentUI;
                    if (currentUI.turnLeft)
                    {
                        state = MenuState.RotationLeftPreparation;
                    }
                    else
                    {
                        state = MenuState.RotationRightPreparation;
                    }
                    currentUI = currentUI.nextUIPage;
                }

                //Update menu texture only if a redraw is requested.
                if (redrawRequired)
                {
                    // Re-renders according to the state as it stands now. Right after a page
                    // switch that is a preparation state, so both pages are drawn here and again
                    // by the state machine.
                    PrepareMenuTextures(settings);
                }                
            }
           
            //State Machine
            switch (state)
            {
                case MenuState.Center:
                    break;
                // Turns from the page being closed to the title page. The closing page becomes
                // previousUI for target 1, and the title page is rendered into target 2.
                case MenuState.ShuttingDownPreparation:
                    previousUI = currentUI;
                    currentUI = pageContainer.UIPageTitle;
                    PrepareMenuTextures(settings);
                    // At -90 degrees the +90 side quad, which shows the closing page, faces the
                    // camera. The spring turns the box to 0 to bring the title page forward while
                    // D recedes to -2000, and Draw's visibility falls back to 0.
                    CamActualY = -90;
                    CamDesiredY = 0;
                    CamDesiredD = -2000;
                    state = MenuState.ShuttingDown;
                    break;
                case MenuState.ShuttingDown:
                    // The menu switches Off once the angle is within 2 degrees of its target. The
                    // distance fade may still be short of -2000 at that moment.
                    if (Math.Abs(CamActualY - CamDesiredY) < 2)
                    {
                        state = MenuState.Off;
                    }
                    break;
                // Renders both pages, then starts the box at +90 degrees, where the -90 side quad
                // (the previous page) faces the camera, and lets the spring turn it to 0. For
                // example, the first step moves 90 to 90 - 6.75 = 83.25 with the default spring
                // values.
                case MenuState.RotationLeftPreparation:
                    PrepareMenuTextures(settings);                    
                    CamActualY = 90;
                    CamDesiredY = 0;
                    state = MenuState.RotationLeft;
                    break;
                case MenuState.RotationLeft:
                    // The turn counts as finished within 1 degree, and the spring keeps closing
                    // the remaining gap while in Center.
                    if (Math.Abs(CamActualY - CamDesiredY) < 1)
                    {
                        state = MenuState.Center;
                    }
                    break;
                case MenuState.RotationRightPreparation:
                    PrepareMenuTextures(settings);
                    // Mirror of the left turn: starting at -90 degrees shows the +90 side quad
                    // with the previous page.
                    CamActualY = -90;
                    CamDesiredY = 0;
                    state = MenuState.RotationRight;
                    break;
                case MenuState.RotationRight:
                    if (Math.Abs(CamActualY - CamDesiredY) < 1)
                    {
                        state = MenuState.Center;
                    }
                    break;
                case MenuState.Off:
                    break;                
            }

            // The same MenuResult instance is returned on every call.
            return result;
        }

        /// <summary>
        /// Clears all MenuResult flags for this step, including several that this class never sets.
        /// It then turns the left stick into single-step direction flags with auto-repeat. It only
        /// ever sets flags to true on gamePadState and never clears them.
        /// </summary>
        public void PrepareGamepadState(FAGamePadState gamePadState)
        {
            result.StartRace = false;
            result.StartReplay = false;
            result.ExitRacingMode = false;
            result.resetFlight = false;
            result.resetBothAircraft = false;
            result.exitGame = false;
            result.exitMenus = false;
            result.EnterRacingMode = false;
            result.SetInstruments = false;
            result.CreateMultiplayerSession = false;
            result.JoinMultiplayerSession = false;
            result.GoToMarketplace = false;

            // Only the left thumbstick is read. A direction counts while its axis is beyond ±0.2.
            stickInputHorizontal = gamePadState.State.ThumbSticks.Left.X;
            stickInputVertical = gamePadState.State.ThumbSticks.Left.Y;

            // While a direction is held, its flag fires when the counter is 0, and the counter is
            // then reloaded to 4 and counted down once per call. The flag therefore fires on calls
            // 1, 6, 11 and so on, once every five Updates.
            const int stickInputMaxCount = 4;

            if (stickInputHorizontal > 0.2f)
            {
                if (stickInputRight == 0)
                {
                    gamePadState.rightSingle = true;
                    stickInputRight = stickInputMaxCount;
                }
                else
                {
                    stickInputRight = stickInputRight - 1;
                }
            }

            if (stickInputHorizontal < -0.2f)
            {
                if (stickInputLeft == 0)
                {
                    gamePadState.leftSingle = true;
                    stickInputLeft = stickInputMaxCount;
                }
                else
                {
                    stickInputLeft = stickInputLeft - 1;
                }
            }

            if (stickInputVertical > 0.2f)
            {
                if (stickInputUp == 0)
                {
                    gamePadState.upSingle = true;
                    stickInputUp = stickInputMaxCount;
                }
                else
                {
                    stickInputUp = stickInputUp - 1;
                }
            }

            if (stickInputVertical < -0.2f)
            {
                if (stickInputDown == 0)
                {
                    gamePadState.downSingle = true;
                    stickInputDown = stickInputMaxCount;
                }
                else
                {
                    stickInputDown = stickInputDown - 1;
                }
            }
        }

        /// <summary>
        /// IsOff and IsActive are always each other's opposite.
        /// </summary>
        public bool IsOff()
        {
            return (state == MenuState.Off);
        }
        public bool IsActive()
        {
            return (state != MenuState.Off);
        }

        /// <summary>
        /// Draws the current page straight to whatever target and state the caller has set, without
        /// using the render targets or the box geometry.
        /// </summary>
        public void DrawDirect()
        {
            currentUI.Draw();
        }

        /// <summary>
        /// Draws the box with the page textures that Update last rendered. The camera is at (0, 0,
        /// CamActualD) looking at the origin, and the box is turned by CamActualY about Y, then
        /// CamActualX about X, then moved by position. Draw does not check state, so while Off it
        /// still draws the front quad, faded by the current distance.
        /// </summary>
        public void Draw()
        {            
            cameraViewMatrix = Matrix.CreateLookAt(new Vector3(0, 0.0f, CamActualD),
                                                   Vector3.Zero,
                                                   Vector3.UnitY);
                        
            position.Y = CamActualH;
            // Row-vector order: the Y rotation is applied first, then the X tilt, then the
            // translation. Because the rotations come before the translation, the box turns about
            // its own center rather than about the offset position.
            Matrix worldMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(CamActualY)) * 
                                 Matrix.CreateRotationX(MathHelper.ToRadians(CamActualX)) * 
                Matrix.CreateTranslation(position);
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.Default;
            // Must agree with the counterclockwise winding built in Init, or the page quads
            // disappear.
            device.RasterizerState = RasterizerState.CullClockwise;
            effect.CurrentTechnique = effect.Techniques["Menu"];
            effect.Parameters["ModelViewProj"].SetValue(worldMatrix * cameraViewMatrix * cameraProjectionMatrix);
            effect.Parameters["Model"].SetValue(worldMatrix);

            effect.Parameters["SpriteTexture"].SetValue(renderTargetMenu1);
            // Maps the camera distance to the shader's fade: -2000 gives 0, -1600 gives 0.5, and
            // -1200 gives 1.
            effect.Parameters["Visibility"].SetValue((CamActualD+2000)/800.0f);
            // Apply must run after each SpriteTexture change for the new texture to reach the draw
            // call that follows.
            effect.CurrentTechnique.Passes[0].Apply();
            device.SetVertexBuffer(vertexbuffer);
            device.Indices = indexBuffer;

            // During a left turn, draws the quad built at -90 degrees (base vertex 0, vertices 8
            // to 11, indices from 12, 2 triangles) with the previous page.
            if (state == MenuState.RotationLeft)
            {                
                effect.Parameters["SpriteTexture"].SetValue(renderTargetMenu1);
                effect.CurrentTechnique.Passes[0].Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 8, 4, 12, 2);
            }

            // During a right turn or shutdown, draws the quad built at +90 degrees (vertices 4 to
            // 7, indices from 6) with the page being left.
            if (state == MenuState.RotationRight || state == MenuState.ShuttingDown)
            {                
                effect.Parameters["SpriteTexture"].SetValue(renderTargetMenu1);
                effect.CurrentTechnique.Passes[0].Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 4, 4, 6, 2);
            }

            // The front quad (vertices 0 to 3, indices from 0) always shows the current page. The
            // default depth test sorts it against the side quad drawn just before.
            effect.Parameters["SpriteTexture"].SetValue(renderTargetMenu2);
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);            
        }
    
    }
}
