/*
 * Builds the flight game's objects and loads their assets before the first frame. The constructor
 * sets up the window, multisampling, a fixed 30 Hz update rate and the audio engine. Initialize
 * creates each subsystem, passing along the graphics device and the shared objects (terrain, hud,
 * settings, guideInteraction) that later subsystems depend on. Its final base.Initialize call
 * makes the framework run LoadContent, which loads models, textures and collision data, puts the
 * player's aircraft at its start position and switches the game status to the start screen.
 * LoadContent then hands the menu cube and the test harness references to nearly every subsystem.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using System.Threading;
using ObroNex;

namespace FlightAdventure2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class FAGame : Game
    {
        GuideInteraction guideInteraction;
        PictureShow pictureShow;
        /// <summary>
        /// Created in Initialize and shared by reference with the main camera, the menu cube and
        /// the opponent's physics reset.
        /// </summary>
        UserSettings settings;        

        bool reconnectRequest = false;

        //Demo macro
        bool isDemoVersion = false;
        /// <summary>
        /// Starts Off; the trial-related fields here begin in their inactive state.
        /// </summary>
        SalesScreenTriggerStatus SalesScreenTrigger = SalesScreenTriggerStatus.Off;
        TimeSpan trialTime = new TimeSpan();

        /// <summary>
        /// Constructed here, but it only receives its references in LoadContent, after racing,
        /// multiplayer and the menu cube exist.
        /// </summary>
        Testing test = new Testing();
        /// <summary>
        /// This bool is copied into guideInteraction, mapCamera, menuCube and both replays during
        /// start-up, so changing it later does not reach those copies.
        /// </summary>
        bool testingEnabled = false;
        int testTicker = 0;

        HUD hud;
        StatusMessage statusMessage;
        MenuCube menuCube;  

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Texture2D ScreenItems;
        AudioEngine audioEngine;
        /// <summary>
        /// The audio managers are constructed with the field initializers but stay unusable until
        /// Initialize passes them the audio engine.
        /// </summary>
        VDAudioAircraft vDAudio = new VDAudioAircraft();
        VDAudioAircraft vDAudioOpp = new VDAudioAircraft();
        VDAudioMusic vDAudioMusic = new VDAudioMusic();
        VDAudioFX vDAudioFX = new VDAudioFX();
        AudioEmitter AC1Emitter = new AudioEmitter();
        AudioEmitter AC2Emitter = new AudioEmitter();
        AudioListener Listener = new AudioListener();
        Vector3 AC1Velocity_wd = new Vector3();
        
        GameState gameStatus;
        FAGamePadState FAGamePad;
        
        Terrain terrain;
        Camera SunCamera1;
        Camera SunCamera2;
        Camera camera;
        Camera mapCamera;
        VectorAirport airport;
        Tower tower;
        Hangar hangar1;
        Hangar hangar2;
        Hangar hangar3;
        Trees trees;
        Pylons pylons;

        //Attention Director
        Vector3 adfTarget;

        AircraftObject aircraft;
        AircraftObject aircraftOpponent;
        AircraftModel aircraftModel;
        ObroNex.DamageModel damageModel;
        float previousPowerSetting = 0;
        float previousPowerSettingOpp = 0;

        RenderTarget2D renderTargetShadow1;
        RenderTarget2D renderTargetShadow2;

        CollisionObject P51CollisionObject;
        CollisionObject P51OpponentCollisionObject;
        CollisionObject PylonCollisionObject;
        CollisionObject PylonGoalCollisionObject;

        Sphere sphere;

        Racing racing;
        Multiplayer multiplayerObject;
        GameStati previousGeneralStatus = GameStati.SimulationRunning;

        /// <summary>
        /// Holds 10 KB (1024 * 10 = 10240 bytes) once allocated in Initialize, and is passed by ref
        /// to both aircraft's Init calls, which may therefore replace the field.
        /// </summary>
        byte[] byteBuffer;

        bool mapVisible = false;

        ObroNex.Aircraft1.EStructureElements lasteSEDamage;
        ObroNex.Aircraft1.EStructureElements e,eOpp;

        Thread backgroundLoadingThread;

        /// <summary>
        /// Three wireframe/solid pairs, one pair per cull mode (none, clockwise,
        /// counter-clockwise), built once in Initialize so no state object is allocated per frame.
        /// </summary>
        RasterizerState doWireFrameCN;
        RasterizerState undoWireFrameCN;
        RasterizerState doWireFrameCW;
        RasterizerState undoWireFrameCW;
        RasterizerState doWireFrameCCW;
        RasterizerState undoWireFrameCCW;

        bool previousCrashSituation = false;
        bool raceMultiplayerSessionExisted = false;
        int rumbleCounter;

        Vector3 A = Vector3.Zero;
        Vector3 B = Vector3.Zero;

        int testNumber = 0;
        int testNumber2 = 0;
        int testNumber3 = 0;

        //Network Test
        int[] networkdelays = new int[5];
        /// <summary>
        /// Filled in Initialize with 0, 2, 6, 10, 20; networklossPointer starts at index 0.
        /// </summary>
        int[] networkloss = new int[5];
        int networkdelayPointer = 0;
        int networklossPointer = 0;

        public float xCorr = 0;
        public float yCorr = 0;
        public float zCorr = 0;

        private int raceTime = 0;
        private int pylonIndex = 0;
        private TimeSpan multiplayerRespawnTimer = TimeSpan.FromSeconds(0);

        private bool musicStarted = false;


        public float prevVolume = 0;
        public float prevVolumeOpp = 0;

        private bool muted = false;
        private bool wasMuted = false;
        private bool startSoundActive = true;

        private bool prevMultiAircraft = false;

        public int collisionTimeOut = 0;

        private bool debugPhysicsCalcLocal = false;
        private bool debugPhysicsCalcRemote = false;

        private bool firstSettingsLoad = true;

        private bool doHostReset = false;
        private bool doClientReset = false;

        public int testCounter = 0;

        #region Testing
        bool treeCollHost = false;
        bool treeCollClient = false;

        #endregion

        private bool previousDrawBothAircrafts = false;

        #region Constructor
        public FAGame()
        {
            // Every Content.Load path below is resolved relative to this folder.
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);

            // Multisampling must be requested before the device is created, so it is set in the
            // constructor.
            graphics.PreferMultiSampling = true;
            // MonoGame's desktop GL asks the window for 32 samples and fails where the driver has
            // fewer; 4, as on the Xbox 360, is what drivers offer.
            graphics.PreparingDeviceSettings += (sender, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;

            //necessary!
            graphics.IsFullScreen = false;

            // Requests a 1280x720 back buffer.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
 
            // Enable gamer services
            GamerServicesComponent gs = new GamerServicesComponent(this);
            // Adding the component lets the framework update gamer services together with the
            // game.
            Components.Add(gs);

            // With a fixed step, each Update sees an elapsed time of 1/30 s (about 33.3 ms), and
            // vertical sync paces the drawing.
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromSeconds(1.0/30.0);
            graphics.SynchronizeWithVerticalRetrace = true;

            // we cannot load our content here
            audioEngine = new AudioEngine("Content\\Sound\\FA2_008.xgs");

        }
        #endregion

        #region Prepare Device
        /// <summary>
        /// Walks the adapters in order and takes the first whose description contains the
        /// case-sensitive text "PerfHUD", then enables the reference device; with no match the
        /// device settings are left unchanged.
        /// </summary>
        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Look for a perfhud GraphicsAdapter. 
            foreach (GraphicsAdapter adapterit in GraphicsAdapter.Adapters)
            {
                if (adapterit.Description.Contains("PerfHUD"))
                {
                    // If we find one, select that adapter and force the reference rasterizer
                    e.GraphicsDeviceInformation.Adapter = adapterit;
                    GraphicsAdapter.UseReferenceDevice = true;
                    break;
                }
            }
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {

            gameStatus = new GameState();
            // Stays Initializing until LoadContent finishes and sets StartScreenActive.
            gameStatus.GeneralStatus = GameStati.Initializing;

            hud = new HUD();
            hud.Init(GraphicsDevice);

            statusMessage = new StatusMessage();
            statusMessage.Init(GraphicsDevice);

            // Wraps a single snapshot of player one's controller taken at start-up.
            FAGamePad = new FAGamePadState(GamePad.GetState(PlayerIndex.One));
            byteBuffer = new byte[1024 * 10];

            // Menucube
            menuCube = new MenuCube();
            menuCube.Init(GraphicsDevice);
            pictureShow = new PictureShow();
            pictureShow.Init(GraphicsDevice, Content, false);
            guideInteraction = new GuideInteraction();
            guideInteraction.playerIndex = PlayerIndex.One;
            guideInteraction.testingEnabled = testingEnabled;
            settings = new UserSettings();
            racing = new Racing();
            racing.Init(GraphicsDevice);
            multiplayerObject = new Multiplayer();
            // Needs guideInteraction, so that object is created first.
            multiplayerObject.Init(guideInteraction);

            //Initialize the vDAudio manager objects
            vDAudio.Initialize(audioEngine);
            vDAudioOpp.Initialize(audioEngine);
            vDAudioMusic.Initialize(audioEngine);
            vDAudioFX.Initialize(audioEngine);

            // Both emitters and the listener start at the origin; only the player's emitter is
            // given a Doppler scale here.
            AC1Emitter.Position = new Vector3(0,0,0);
            AC2Emitter.Position = new Vector3(0,0,0);
            Listener.Position = new Vector3(0,0,0);
            AC1Emitter.DopplerScale = 1;

            //Terrain
            terrain = new Terrain();
            // Created before the cameras because every world camera takes the terrain in Init.
            terrain.Init(GraphicsDevice);

            //Shadow Cams
            SunCamera1 = new Camera();
            // The two sun cameras are set up like the main camera but with false as the second
            // argument and shadow level 1.
            SunCamera1.Init(GraphicsDevice, false, terrain);
            SunCamera1.SetShadowLevel(1);
            SunCamera2 = new Camera();
            SunCamera2.Init(GraphicsDevice, false, terrain);
            SunCamera2.SetShadowLevel(1);

            //Trees
            trees = new Trees();
            trees.Init(GraphicsDevice);

            //Camera
            camera = new Camera();
            camera.Init(GraphicsDevice,true, terrain);
            // Requires hud and settings, which is why both are created earlier in this method.
            camera.InitMainCamParameters(hud,settings);
            //camera initialisieren in ResetFlight NICHT ändern!

            //Mapcam
            mapCamera = new Camera();
            mapCamera.InitMapCam(GraphicsDevice,testingEnabled);

            //Aircraft
            aircraft = new P51Mustang();
            // Physics is attached before Init so that Init can already work with it.
            aircraft.physics = new Aircraft1();
            aircraft.Init(GraphicsDevice, ref byteBuffer);
            aircraftOpponent = new P51Mustang();
            aircraftOpponent.physics = new Aircraft1();
            aircraftOpponent.Init(GraphicsDevice, ref byteBuffer);
            // Links the opponent's replay into the player's replay object.
            aircraft.replay.opponentReplay = aircraftOpponent.replay;

            aircraftModel = new AircraftModel();
            aircraftModel.Init(GraphicsDevice);

            //Damage Model
            damageModel = new ObroNex.DamageModel();

            //Airport
            airport = new VectorAirport();
            airport.Init(GraphicsDevice);
            tower = new Tower();
            tower.Init(GraphicsDevice);
            hangar1 = new Hangar();
            // Fixed world positions; the third hangar sits at a clearly different location and
            // height.
            hangar1.Init(GraphicsDevice, new Vector3(5419.4f, 25.5f, -3749.27f));
            hangar2 = new Hangar();
            hangar2.Init(GraphicsDevice,new Vector3(5427f, 25.5f, -3738.96f));
            hangar3 = new Hangar();
            hangar3.Init(GraphicsDevice, new Vector3(4673, 101.5f, -3452));
            pylons = new Pylons();
            pylons.Init(GraphicsDevice);

            //Attention Director
            adfTarget = Vector3.Zero;

            //Collision Detection Sphere Positions
            sphere = new Sphere();

            P51CollisionObject = new CollisionObject();
            P51OpponentCollisionObject = new CollisionObject();
            PylonCollisionObject = new CollisionObject();
            PylonGoalCollisionObject = new CollisionObject();


            doWireFrameCN = new RasterizerState(); doWireFrameCN.FillMode = FillMode.WireFrame; doWireFrameCN.CullMode = CullMode.None;
            undoWireFrameCN = new RasterizerState(); undoWireFrameCN.FillMode = FillMode.Solid; undoWireFrameCN.CullMode = CullMode.None;
            doWireFrameCW = new RasterizerState(); doWireFrameCW.FillMode = FillMode.WireFrame; doWireFrameCW.CullMode = CullMode.CullClockwiseFace;
            undoWireFrameCW = new RasterizerState(); undoWireFrameCW.FillMode = FillMode.Solid; undoWireFrameCW.CullMode = CullMode.CullClockwiseFace;
            doWireFrameCCW = new RasterizerState(); doWireFrameCCW.FillMode = FillMode.WireFrame; doWireFrameCCW.CullMode = CullMode.CullCounterClockwiseFace;
            undoWireFrameCCW = new RasterizerState(); undoWireFrameCCW.FillMode = FillMode.Solid; undoWireFrameCCW.CullMode = CullMode.CullCounterClockwiseFace;

            networkdelays[0] = 0;
            networkdelays[1] = 100;
            networkdelays[2] = 200;
            networkdelays[3] = 300;
            networkdelays[4] = 400;

            networkloss[0] = 0;
            networkloss[1] = 2;
            networkloss[2] = 6;
            networkloss[3] = 10;
            networkloss[4] = 20;

            // Must come last: it initializes the registered components and triggers LoadContent,
            // which uses every object created above.
            base.Initialize();
        }
        #endregion

        #region LoadContent
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // This texture is also handed to the menu cube as its screen-item sheet.
            ScreenItems = Content.Load<Texture2D>("Instruments_P51_6");
 
            hud.LoadContent(Content);
            // Uses the sprite font loaded by hud.LoadContent, so that call must come first.
            statusMessage.LoadContent(Content, hud.spriteFont);

            terrain.LoadContent(Content);

            // 512x512 targets with one 32-bit float channel and no depth buffer.
            renderTargetShadow1 = new RenderTarget2D(GraphicsDevice, 512, 512, false, SurfaceFormat.Single, DepthFormat.None);
            renderTargetShadow2 = new RenderTarget2D(GraphicsDevice, 512, 512, false, SurfaceFormat.Single, DepthFormat.None);

            trees.LoadContent(Content);
            airport.LoadContent(Content);
            tower.LoadContent(Content);
            // hangar1 is loaded first with null as its third argument because hangar2 and hangar3
            // both receive hangar1.
            hangar1.LoadContent(Content,tower,null);
            hangar2.LoadContent(Content,tower,hangar1);
            hangar3.LoadContent(Content, tower, hangar1);
            pylons.LoadContent(Content);

            aircraft.LoadContent(Content);

            aircraftOpponent.LoadContent(Content);
            // Puts the opponent at runway position rw15 once its content is loaded, tagging the
            // reset as coming from LoadContent.
            aircraftOpponent.ResetPhysics(ref settings, false, false, true, false, PlaneStartPositions.rw15, ResetPhysicsOrigin.LoadContent);

            //P-51 Shadow
            aircraftModel.LoadContent(Content);

            //Load Collision Detection
            P51CollisionObject.LoadContent(@"Collision\P51_3_2.col");
            // Both aircraft load the same collision file, so their collision shapes start
            // identical.
            P51OpponentCollisionObject.LoadContent(@"Collision\P51_3_2.col");
            PylonCollisionObject.LoadContent(@"Collision\Pylon_B_3_3.col");
            PylonGoalCollisionObject.LoadContent(@"Collision\Pylon_G_3_1.col");
            sphere.LoadContent(Content);

            //start conditions
            ResetFlight(aircraft,true,camera,hud,true,false, false, false, PlaneStartPositions.rw15, false,ResetPhysicsOrigin.LoadContent);
            gameStatus.GeneralStatus = GameStati.StartScreenActive;

            //P51 Collision - No more hard coded radii
            P51CollisionObject.GetRelevantSpheresForLevel(3);

            //Pylons Collision
            PylonCollisionObject.GetRelevantSpheresForLevel(3);
            // The pylon and goal-pylon collision objects also use level 3.
            PylonGoalCollisionObject.GetRelevantSpheresForLevel(3);

            // Receives references to almost every subsystem, so it has to follow all of their
            // creation and loading.
            menuCube.LoadContent(Content,pictureShow.startScreen, ScreenItems, hud.spriteFont, settings, aircraft,multiplayerObject, guideInteraction, aircraftOpponent, camera, hud, racing, pylons, pictureShow,vDAudioMusic,vDAudioFX,vDAudio,terrain,test);

            // Placed after the menu cube is loaded because the test harness takes the menu cube
            // and both aircraft.
            test.Init(racing, multiplayerObject, FAGamePad, menuCube,aircraft,aircraftOpponent,damageModel);

            menuCube.testingEnabled = testingEnabled;

            // SET TESTING MODE FOR REPLAY SIMULATION
            aircraft.replay.testingEnabled = testingEnabled;
            aircraftOpponent.replay.testingEnabled = testingEnabled;
        }
        #endregion

        #region UnloadContent
        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// game-specific content.
        /// </summary>
        protected override void UnloadContent()
        {
        }
        #endregion
    }
}
