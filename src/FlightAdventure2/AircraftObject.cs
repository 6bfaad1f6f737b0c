/*
 * Holds the shared state of one aircraft: its model, physics object, control settings, smoke and
 * fire ranges, replay and network counters. It also declares virtual methods whose base bodies do
 * nothing or return fixed values, so derived classes supply that behaviour. StartReplay copies
 * flight settings, race lights and the damage of both aircraft into the replay's recover data, and
 * StopReplay copies them back, so the two are used as a pair. PositionAircraft chooses a spawn
 * point and heading from the start-position setting, with a second slot for the other aircraft in
 * multi-aircraft play, and TryGettingPos0 tests whether the opponent already holds one of those
 * slots.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    public class AircraftObject
    {
        public Model model=null;
        public float xCorr, yCorr, zCorr, templenght;
        public int physicsTicks = 0;
        public ObroNex.Aircraft1 physics = null;
        public GraphicsDevice device;
        public Vector3 Pos1D;
        public Vector3 Pos2D;
        public Replay replay= null;
        public bool crash = false;
        public CrashType crashType = CrashType.Dirt;
        public bool clientDoHostDamage = false, clientDoClientDamage=false;
        public bool signalAircraftAircraftCollision = false;
        public Vector3 position = Vector3.Zero;
        public int smoothMotionTimeOut = 0;
        public int debugSmokeParticles = 0;
        public int fireStart = 1800, fireEnd = 1800;
        public int smokeStart = 0, smokeEnd = 0;
        public bool debug = false;
        public int multiplayerClientMisses = 0;
        public Vector3 lookAt = -Vector3.UnitX;
        public Vector3 up = Vector3.UnitY;
        public Vector3 right = Vector3.UnitZ;
        public Vector3 Pilot1HeadPosition = new Vector3();
        /// <summary>
        /// Fixed head position in the aircraft's own frame; Pilot1HeadPosition starts at zero and
        /// is left for derived code to fill.
        /// </summary>
        public Vector3 Pilot1HeadOriginalPosition = new Vector3(4.20f, 0.68f, 0);
        public Vector3 Pilot1PositionCorrection = new Vector3();
        public float scale = 1.0f;
        public Vector3 AirplaneGlobalCenter;
        internal Vector3 AirplaneLocalCenter = new Vector3(0.49f, 0, 0);
        public Matrix world;
        public Matrix mainWorld;
        public Vector3 centerOfGravity = Vector3.Zero;
        public Vector3 tempCOG = Vector3.Zero;
        /// <summary>
        /// All four averages are built here with fixed sizes, so every instance starts with empty
        /// history and needs no separate setup.
        /// </summary>
        public Vector3Average averagePosition = new Vector3Average(10);
        public QuaternionAverage averageOrientation = new QuaternionAverage(10);
        public FloatAverage averageClientMisses = new FloatAverage(30);
        public FloatAverage averageClientMissesLarge = new FloatAverage(120);
        public FloatBuffer GearLeft = new FloatBuffer(5);
        public FloatBuffer GearRight = new FloatBuffer(5);
        public FloatBuffer GearCenter = new FloatBuffer(5);
        /// <summary>
        /// The two wing tips differ only in the sign of z, so the model is treated as
        /// mirror-symmetric across its x-y plane.
        /// </summary>
        internal Vector3 wingTipRight = new Vector3(2.633f, -0.070f, -4.989f);
        internal Vector3 wingTipLeft = new Vector3(2.633f, -0.070f, 4.989f);
        internal Vector3 back = new Vector3(7.470f, -0.189f, 0);
        internal Vector3 top = new Vector3(2.698f, 0.696f, 0);
        internal Vector3 topBack = new Vector3(7.808f, 1.613f, 0);
        internal Vector3 bottomFront = new Vector3(0.807f, -0.522f, 0);
        public Quaternion orientation = new Quaternion();
        /// <summary>
        /// Starts at the same point that PositionAircraft gives a single aircraft for rw33, so it
        /// holds a start point even before any flight has run.
        /// </summary>
        public Vector3 lastKnownGoodPosition = new Vector3(5443.122f, 25.136f, -3689.708f);
        public Quaternion lastKnownGoodOrientation = Quaternion.Identity;
        public Effect objectEffect = null;
        public Texture2D smokeTexture = null, fireTexture = null;
        /// <summary>
        /// Gear starts at 1.0; PositionAircraft sets it to 0 for the two starts that begin in
        /// flight.
        /// </summary>
        public float rudder = 0, elevator = 0, aileron = 0, flaps = 0, trim = 0, powerPercentage = 0, RPM = 0, gear = 1.0f;
        public int brakeLeft = 0,  brakeRight = 0;
        public bool smoke = false;
        public bool fire = false;
        public bool newSmoke = false;
        public bool resetFlightRequest = false, resetFlightRequestAccSend = false;
        public float pitch, roll;
        public bool pauseLook = false;
        public int test = 0;
        public float gearUp = 0;
        public float gearUpCase = 0;
        /// <summary>
        /// Readonly, so only an initializer or constructor can change this limit for gearUp.
        /// </summary>
        public readonly float gearUpMax = 87;
        public float angle = 0;
        public float speed = 0;

        public Vector3 dcCOG_wd;
        public bool opponentVisible = false;

        public float terrainHeightLeft = 0, terrainHeightRight = 0, terrainHeightFront = 0;
        public bool stall = false;

        public float leftWheelImpression = 0, rightWheelImpression = 0, frontWheelImpression = 0, frontWheelRotation = 0;

        public bool forceSmokeRebuild=false;
        public bool showDamagedParts = true;

        public float windmillSpeed = 20.0f;

        public int testNumber1 = 0, testNumber2 = 0, testNumber3 = 0;
        public bool testFlag = false;

        /// <summary>
        /// Two separate slots, so two reset origins can be kept at once.
        /// </summary>
        public ResetPhysicsOrigin lastResetOrigin, lastResetOrigin2;
        public PlaneStartPositions lastStartPosition;
        public Vector3 lastStartPositoinVector;

        public AircraftObject()
        {
        }
        
        /// <summary>
        /// The byte buffer is passed by ref, so an override may replace the caller's array as well
        /// as fill it.
        /// </summary>
        public virtual void Init(GraphicsDevice Device, ref byte[] bBuffer)
        {
        }
                
        public virtual void LoadContent(ContentManager Content)
        {
        }

        public virtual void ShareContent(ContentManager Content, AircraftObject aircraft)
        {

        }
        public virtual void UpdateWorldMatrix()
        {
        }
        public virtual void UpdateGeneral()
        {
        }
        public virtual void Update(FAGamePadState currentGamePadState, Camera camera, UserSettings settings, Terrain terrain, Racing race, StatusMessage statusMessage, GameState gameStatus,int collisionTimeOut)
        {
        }

        public virtual void UpdateOpponentFromReplay(AircraftObject aircraft, Terrain terrain)
        {
        }

        public virtual void UpdateOpponentRecordDummyReplay(AircraftObject aircraft, Racing race)
        {
        }

        public virtual bool UpdateWithNetworkData(FAGamePadState currentGamePadState, 
            Camera camera, UserSettings settings, Terrain terrain, Racing race,
            Multiplayer multiplayer, bool iAmTheOpponent, AircraftObject otherAircraft, bool pauseLocalPlayer, 
            StatusMessage statusMessage, GameState gameStatus, int collisionTimeOut)
        {
            return false;
        }
        
        /// <summary>
        /// With this base body every aircraft reports no ground contact; both arguments are passed
        /// by ref, so an override may replace the caller's physics or terrain references.
        /// </summary>
        public virtual bool CheckForGroundCollision(ref ObroNex.Aircraft1 planePhysics, ref Terrain t)
        {
            return false;
        }        
        
        public virtual void Draw(Camera camera, RasterizerState rasterizer, Vector3 sunPosition, bool CoarseShadowOnly, bool fineShadow, bool insideAircraft, float planeVisibility, bool useCurrentReplayFrame)
        {
        }
        public virtual void RemapModel(Model model, Effect effect)
        {
        }

        public virtual void ResetPhysics(ref UserSettings settings, bool multiplayerActive, bool multiplayerPos0, bool fullPhysicsInitialization, bool useRaceStartPosition, PlaneStartPositions startPosition, ResetPhysicsOrigin origin)
        {
        }

        public virtual void ResetPhysicsBoolArray()
        {

        }

        /// <summary>
        /// Returning true means smoke is treated as relevant for any aircraft type that does not
        /// override this.
        /// </summary>
        public virtual bool IsSmokeRelevant()
        {
            return true;
        }

        public virtual void AddSmoke(bool newSmoke, int frameNumber, bool isFrameNumber_NR)
        {
        }
        
        public virtual void SetSmokeDirectByDelta(int timeDelta, bool forceRebuild)
        {

        }

        public virtual bool IsFireRelevant()
        {
            return true;
        }

        public virtual void AddFire(int frameNumber, bool isFrameNumber_NR)
        {
        }

        public virtual void SetFireDirectByDelta(int timeDelta, bool forceRebuild)
        {
        }

        /// <summary>
        /// Takes a snapshot of everything StopReplay later restores; calling StopReplay without
        /// this first restores whatever the recover data last held.
        /// </summary>
        public void StartReplay(float waterTimer, Racing race, AircraftObject opponent)
        {
            replay.replayActive = true;
            replay.replayRecoverData.crash = crash;
            replay.replayRecoverData.powerSetting = powerPercentage;
            replay.replayRecoverData.flapsSetting = flaps;
            replay.replayRecoverData.trimSetting = trim;
            replay.replayRecoverData.gearSetting = gear;
            replay.replayRecoverData.smoke = smoke;
            replay.replayRecoverData.replayLightBase = race.GetLightBase();
            replay.replayRecoverData.replayLightNumber = race.GetNumberOfLightPairs();
            replay.waterTimer = waterTimer;
            // A defined region or a replay loaded from file plays from the region start; otherwise
            // playback starts at the region end, which is its most recent frame.
            if (replay.replayRegionDefined || replay.currentReplayIsFromFile)
            {
                replay.currentReplayFrame_NR = replay.replayRegionStart;
            }
            else
            {
                replay.currentReplayFrame_NR = replay.replayRegionEnd;
            }
            replay.lastFrameNoCrash = false;

            // The loop count comes from this aircraft's damage array, so both recover arrays must
            // be at least that long.
            for (int i = 0; i < physics.DamagedStructurElements.Length; i++)
            {
                replay.replayRecoverData.damageInfo[i] = physics.DamagedStructurElements[i];
            }
            // The opponent's damage is indexed with this aircraft's array length, so the
            // opponent's array must be at least as long or indexing throws.
            for (int i = 0; i < physics.DamagedStructurElements.Length; i++)
            {
                replay.replayRecoverData.damageInfoOpponent[i] = opponent.physics.DamagedStructurElements[i];
            }
        }

        /// <summary>
        /// Restores the state saved by StartReplay so that play resumes as it was before the
        /// replay, not as it was in the last replayed frame.
        /// </summary>
        public void StopReplay(Camera camera, Racing race, AircraftObject opponent)
        {
            replay.replayActive = false;
            // replayActive is cleared before the replay's own stop routine runs.
            replay.StopReplay();
            crash = replay.replayRecoverData.crash;
            powerPercentage = replay.replayRecoverData.powerSetting;
            flaps = replay.replayRecoverData.flapsSetting;
            trim = replay.replayRecoverData.trimSetting;
            gear = replay.replayRecoverData.gearSetting;
            smoke = replay.replayRecoverData.smoke;
            race.SetReplayLightBaseAndNumber(replay.replayRecoverData.replayLightBase, replay.replayRecoverData.replayLightNumber);
            // Only free camera mode has its zoom reset; other modes keep their current view.
            if (camera.cameraMode == CameraMode.Free)
            {
                camera.ResetZoom();
            }
            // The replay is left paused and placed on its last normalized frame; with a length of
            // 300, for example, the frame index becomes 299.
            replay.paused = true;
            replay.lastFrameNoCrash = false;
            replay.currentReplayFrame_NR = replay.GetLength_Normalized() - 1;

            for (int i = 0; i < physics.DamagedStructurElements.Length; i++)
            {
                physics.DamagedStructurElements[i] = replay.replayRecoverData.damageInfo[i];
            }
            // As in StartReplay, this aircraft's array length sets how many entries are copied
            // into the opponent.
            for (int i = 0; i < physics.DamagedStructurElements.Length; i++)
            {
                opponent.physics.DamagedStructurElements[i] = replay.replayRecoverData.damageInfoOpponent[i];
            }
            // Damaged parts are shown again after a replay, whatever value the flag had during
            // playback.
            showDamagedParts = true;
        }

        /// <summary>
        /// Produces 4 bytes per pixel in blue, green, red, alpha order, row by row from the top; a
        /// 2x1 texture gives 8 bytes, and the second pixel's blue value is at index 4.
        /// </summary>
        public byte[] GetTextureBytes(Texture2D texture)
        {
            // GetData fills this in row-major order, which is why one running index k matches the
            // nested row and column loops.
            Color[] originalArray = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(originalArray);

            byte[] bitDepthArray = new byte[texture.Width * texture.Height * 4];
            int j = 0;
            int k = 0;
            for (int i = 0; i < texture.Height; i++)
            {
                for (int m = 0; m < texture.Width; m++)
                {
                    // The Color components are already bytes, so Convert.ToByte keeps each value
                    // unchanged.
                    bitDepthArray[j++] = Convert.ToByte(originalArray[k].B);
                    bitDepthArray[j++] = Convert.ToByte(originalArray[k].G);
                    bitDepthArray[j++] = Convert.ToByte(originalArray[k].R);
                    bitDepthArray[j++] = Convert.ToByte(originalArray[k].A);
                    k++;
                }
            }
            return bitDepthArray;
        }

        /// <summary>
        /// Returns false only when the start setting is rw15 and the opponent is within 0.5 units
        /// of the fixed point checked here; every other setting returns true.
        /// </summary>
        public bool TryGettingPos0(AircraftObject opponent, UserSettings settings)
        {
            PlaneStartPositions startPosition = settings.planeStartPosition;
            bool returnVal=true;
            float dist;

            switch (startPosition)
            {
                case PlaneStartPositions.rw15:
                    // This point is the Pos0 slot that PositionAircraft uses in its default
                    // branch, and rw15 has no case of its own there, so the test checks whether
                    // the opponent already holds that slot.
                    dist = Vector3.Distance(new Vector3(5369.728f, 25.136f, -3789.656f), opponent.position);
                    if (dist < 0.5f)
                    {
                        returnVal = false;
                    }
                    break;
                default:
                    break;
            }
            return returnVal;
        }


        /// <summary>
        /// Power, startVelocity and the gear field change only for the two in-flight starts; the
        /// other cases leave them as the caller set them, and flaps and trim are never changed
        /// here. The orientation is always assigned before the method returns.
        /// </summary>
        public Vector3 PositionAircraft(bool multiAircraft, bool Pos0, ref UserSettings settings, ref float power, ref float flaps, ref float trim, ref Vector3 startVelocity, out Quaternion orientation, bool useRaceStartPosition, PlaneStartPositions raceStartPosition)
        {
            float correction = 0;
            Vector3 startingPoint = new Vector3(5369.48f, 25.136f, -3788.9f);
            // The default point and heading set here are replaced in every branch of the switch.
            orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(126.5f));

            PlaneStartPositions startPosition = settings.planeStartPosition;
            // A race's start position overrides the user's setting.
            if (useRaceStartPosition)
            {
                startPosition = raceStartPosition;
            }

            switch (startPosition)
            {
                case PlaneStartPositions.ElephantCup:
                    power = 0.5f;
                    gear = 0;
                    startVelocity = new Vector3(-80.0f, 0, 0);
                    // Heading is a rotation about the vertical Y axis, combined with a 20 degree
                    // rotation about Z so the aircraft starts banked.
                    orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(115.0f)) * Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(20.0f));
                    // Without a second aircraft, the Pos0 point is used.
                    if (!multiAircraft)
                    {
                        startingPoint = new Vector3(4683.78f, 95.89534f, -2180.021f);
                    }
                    else
                    {
                        if (Pos0)
                        {
                            startingPoint = new Vector3(4683.78f, 95.89534f, -2180.021f);
                        }
                        else
                        {
                            // The second aircraft sits about two units from the first, so the two
                            // do not start in the same place.
                            startingPoint = new Vector3(4681.967f, 95.89534f, -2179.176f);
                        }
                    }
                    break;
                case PlaneStartPositions.WestCoast:
                    power = 0.5f;
                    gear = 0;
                    startVelocity = new Vector3(-80.0f, 0, 0);
                    orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(-90.0f)) * Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(20.0f));
                    if (!multiAircraft)
                    {
                        startingPoint = new Vector3(3858.9f, 100.5f, -379.0f);
                    }
                    else
                    {
                        if (Pos0)
                        {
                            startingPoint = new Vector3(3858.9f, 100.5f, -379.0f);
                        }
                        else
                        {
                            startingPoint = new Vector3(3860.9f, 100.5f, -379.0f);
                        }
                    }
                    break;
                case PlaneStartPositions.rw33:
                    // In multi-aircraft play the two aircraft share one heading and sit on either
                    // side of the single-aircraft point.
                    if (!multiAircraft)
                    {
                        startingPoint = new Vector3(5443.122f, 25.136f, -3689.708f);
                        orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(306.584f+correction));
                    }
                    else
                    {
                        if (Pos0)
                        {
                            startingPoint =  new Vector3(5442.56f, 25.136f, -3689.291f);
                            orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(306.584f+correction));
                        }
                        else
                        {
                            startingPoint = new Vector3(5443.684f, 25.136f, -3690.125f);
                            orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(306.584f+correction));
                        }
                    }
                    break;
                // The hangar starts ignore multiAircraft and Pos0, so both aircraft get the same
                // point if both use one.
                case PlaneStartPositions.hangar1:
                    startingPoint = new Vector3(5420.097f, 25.136f, -3750.087f);
                    orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(36.584f+correction));
                    break;
                case PlaneStartPositions.hangar2:
                    startingPoint = new Vector3(5427.78f, 25.136f, -3739.82f);
                    orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(36.584f+correction));
                    break;
                case PlaneStartPositions.hangar3:
                    startingPoint = new Vector3(4673.917f, 101.1881f, -3452.533f);
                    orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(36.584f+correction));
                    break;
                case PlaneStartPositions.dirt:
                    if (!multiAircraft)
                    {
                        startingPoint = new Vector3(4654.273f, 101.1881f, -3475.657f);
                        orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(62.584f+correction));
                    }
                    else
                    {
                        if (Pos0)
                        {
                            startingPoint = new Vector3(4654.273f, 101.1881f, -3475.657f);
                            orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(62.584f+correction));
                        }
                        else
                        {
                            startingPoint = new Vector3(4652.941f, 101.1881f, -3476.347f);
                            orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(62.584f+correction));
                        }
                    }
                    break;
                // Reached by rw15 and by any setting not listed above; a single aircraft gets a
                // heading of 126.5 degrees, while both multi-aircraft slots use 126.584.
                default:
                    if (!multiAircraft)
                    {
                        startingPoint = new Vector3(5369.48f, 25.136f, -3788.9f);
                        orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(126.5f+correction));
                    }
                    else
                    {
                        if (Pos0)
                        {
                            startingPoint = new Vector3(5369.728f, 25.136f, -3789.656f);
                            orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(126.584f+correction));
                        }
                        else
                        {
                            startingPoint = new Vector3(5368.68f, 25.136f, -3788.896f);
                            orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(126.584f+correction));
                        }
                    }
                    break;
            }

            // Stores the chosen setting after any race override, together with the returned point,
            // so later code can tell where the aircraft actually started.
            lastStartPosition = startPosition;
            lastStartPositoinVector = startingPoint;

            return startingPoint;
        }
    }

}
