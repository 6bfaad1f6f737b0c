/*
 * Runs one player aircraft through a physics step of 1/30 s per update. Gamepad, network packets
 * or replay data set the controls, power, gear and brakes, and SetUpPhysics hands them to the
 * physics model together with the terrain heights under the wheels. UpdateCommon then turns the
 * physics result into an averaged display pose, moves the gear animation, emits smoke and fire and
 * records a replay frame. Physics works in coordinates ten times larger than display and terrain
 * coordinates, so values are multiplied or divided by 10 at every hand-over. Smoke and fire share
 * one vertex buffer of 2000 quads: slots 0–1799 form a smoke ring and slots 1800–1979 a fire ring,
 * each with a start index (next write) and an end index (oldest live particle) that are trimmed by
 * age in replay frames. LoadContent must run before the first ResetPhysics, because the physics
 * data bytes are read from a texture that LoadContent loads.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    /// <summary>
    /// Members such as physics, replay, position, orientation, speed, gear, smoke, fire,
    /// smokeStart, smokeEnd, fireStart and fireEnd are inherited from AircraftObject and shared
    /// with the replay and multiplayer code that receives this object.
    /// </summary>
    public class P51Mustang: FlightAdventure2.AircraftObject
    {
        /// <summary>
        /// True while the gear animation runs. GearUp and GearDown ignore requests until
        /// UpdateCommon finishes the travel and clears this flag.
        /// </summary>
        private bool gearMoving = false;
        /// <summary>
        /// Direction of the running gear animation: true moves gear toward 0 (up), false moves it
        /// toward 1 (down).
        /// </summary>
        private bool moveGearUp = false;
        /// <summary>
        /// Countdown in ticks. It is set to 120 when power is raised from exactly zero and
        /// decremented once per update. While it is positive, or while there is no ground contact,
        /// power cannot go below 0.02.
        /// </summary>
        private int engineOffDelay = 0;
        private float effectiveRightWheelImpression;
        private float effectiveLeftWheelImpression;
        /// <summary>
        /// Aircraft position at the previous AddSmoke call. The difference to the current position
        /// gives the movement that drives the emission rate and particle placement.
        /// </summary>
        Vector3 lastPosition = Vector3.Zero;
        /// <summary>
        /// Emission accumulator. Time and movement push it down, and each emitted smoke quad pushes
        /// it up by smokeDelayTickWeight. A quad is written only while the value is negative.
        /// </summary>
        int smokeDelayTick = 0;
        int smokeDelayTickWeight = 50;
        /// <summary>
        /// Right and up axes across the flight or trail direction, used to scatter smoke particles
        /// sideways.
        /// </summary>
        private Vector3 vR = Vector3.Zero;
        private Vector3 vU = Vector3.Zero;

        /// <summary>
        /// Random offsets in -50..49 for the first and second quad of a call, scaled by 0.003 along
        /// vR and vU, which gives at most about ±0.15 display units.
        /// </summary>
        public int smokeDeltaR1 = 0;
        public int smokeDeltaU1 = 0;

        public int smokeDeltaR2 = 0;
        public int smokeDeltaU2 = 0;

        /// <summary>
        /// Random rotation 0..99, packed into the third byte (Z) of each vertex's Corner.
        /// </summary>
        public int smokeRotation1 = 0;
        public int smokeRotation2 = 0;

        /// <summary>
        /// Set when AddSmoke or AddFire wrote quads this tick. UpdateCommon copies them into the
        /// replay record and clears them straight away.
        /// </summary>
        bool addedSmoke1 = false;
        bool addedSmoke2 = false;
        bool addedFire = false;

        /// <summary>
        /// Smoke ring length in quads: smoke uses slots 0..1799, but AdjustSmokeEndPointer keeps no
        /// more than 600 of them live.
        /// </summary>
        int smokeMax = 1800;
        /// <summary>
        /// Smoke quads whose age reaches this many replay frames are dropped from the ring end.
        /// DrawSmoke passes the same value (300) as maxAge.
        /// </summary>
        int smokeTimeDiffTarget = 300;

        /// <summary>
        /// Fire quads live for this many replay frames; DrawFire passes the same value (10) as
        /// maxAge.
        /// </summary>
        int fireTimeDiffTarget = 10;

        /// <summary>
        /// The fire ring occupies slots 1800..1979. fireBase is its first slot, fireMax is one past
        /// its last slot, and fireMaxCount = fireMax − fireBase = 180.
        /// </summary>
        int fireBase = 1800;
        int fireMax = 1980;
        int fireMaxCount = 180;

        int lastTimeSet = 0;

        /// <summary>
        /// Random offsets in -50..49 per axis, scaled by 0.003 for the fire centre, plus a fire
        /// rotation in 50..99.
        /// </summary>
        int DeltaX = 0;
        int DeltaY = 0;
        int DeltaZ = 0;
        int FireRotation = 0;

        /// <summary>
        /// GPU copy of particleVertexPositions. It holds 8000 vertices of 24 bytes each and is
        /// updated only in the live ranges, with NoOverwrite.
        /// </summary>
        private DynamicVertexBuffer particleVertices;
        /// <summary>
        /// CPU copy of all particle vertices. Quad slot n owns entries 4n..4n+3. All four share
        /// position, time and the upper Corner bytes, and differ only in Corner X/Y.
        /// </summary>
        private ParticleVertex[] particleVertexPositions;
        /// <summary>
        /// Static 16-bit index list in which slot n's six indices start at 6n; the draw calls
        /// depend on this layout.
        /// </summary>
        private IndexBuffer indexBuffer;
        private Random random;
        private ContentManager content;
        float WheelLeftTerrainHeight;
        float WheelRightTerrainHeight;
        float WheelFrontTerrainHeight;
        /// <summary>
        /// Scratch value for building packed fields and reading timestamps; each use assigns it
        /// before reading it.
        /// </summary>
        uint workerUINT;

        /// <summary>
        /// Thrust vector reused for every update; only X is set, to powerPercentage times the X
        /// component of the maximum thrust.
        /// </summary>
        Vector3 planeThrustVector = Vector3.Zero;

        /// <summary>
        /// Texture whose raw bytes are the physics model data; they are read once into physicsData
        /// on the first ResetPhysics.
        /// </summary>
        Texture2D VDData;
        byte[] physicsData;

        /// <summary>
        /// Ensures the texture-to-bytes read in ResetPhysics happens only once.
        /// </summary>
        bool initialized = false;

        public P51Mustang()
        {
        }

        /// <summary>
        /// Creates the replay store from the supplied buffer and sets the pilot's head position in
        /// model coordinates. LoadContent uses device to create buffers, so Init must come first.
        /// </summary>
        public override void Init(GraphicsDevice Device, ref byte[] bBuffer)
        {
            device = Device;
            replay = new Replay();
            replay.Init(ref bBuffer, true);
            Pilot1HeadOriginalPosition = new Vector3(4.2f, 0.68f, 0);
            random = new Random();
        }

        /// <summary>
        /// Loads the physics texture, the sprite textures and the shader, then builds the particle
        /// quads and a static index buffer. Cloning the effect gives this aircraft its own
        /// parameter set, because ContentManager returns one shared instance per asset.
        /// </summary>
        public override void LoadContent(ContentManager Content)
        {
            content = Content;
            VDData = content.Load<Texture2D>("Aircraft\\VDData_12");
            smokeTexture = Content.Load<Texture2D>("Effects\\Cloud4");
            fireTexture = Content.Load<Texture2D>("Effects\\Fire2");
            Effect prepare = Content.Load<Effect>("Effects\\AircraftShader");
            objectEffect = prepare.Clone();
            // Start position in display coordinates; ResetPhysics later replaces it via the
            // physics model.
            position = new Vector3(5377.2f, 25.188f, -3779.2f);
            objectEffect.CurrentTechnique = objectEffect.Techniques["Smoke"];
            // 2000 quads × 4 vertices = 8000 entries, matching the vertex buffer size.
            particleVertexPositions = new ParticleVertex[8000];
            particleVertices = new DynamicVertexBuffer(device, ParticleVertex.VertexDeclaration, 8000, BufferUsage.WriteOnly);

            for (int i = 0; i < 2000; i++)
            {
                particleVertexPositions[i * 4] = new ParticleVertex();
                particleVertexPositions[i * 4 + 1] = new ParticleVertex();
                particleVertexPositions[i * 4 + 2] = new ParticleVertex();
                particleVertexPositions[i * 4 + 3] = new ParticleVertex();

                // Corner X/Y values of 0 or 2 mark the four quad corners (0,0), (2,0), (2,2) and
                // (0,2) for the shader to expand. Z and W are later overwritten with rotation and
                // alpha, so only the low two bytes must survive the later masks.
                particleVertexPositions[i * 4].Corner = new Byte4(0, 0, 0, 0);
                particleVertexPositions[i * 4 + 1].Corner = new Byte4(2, 0, 0, 0);
                particleVertexPositions[i * 4 + 2].Corner = new Byte4(2, 2, 0, 0);
                particleVertexPositions[i * 4 + 3].Corner = new Byte4(0, 2, 0, 0);

                particleVertexPositions[i * 4].ColorOffset = new Byte4(0, 0, 0, 0);
                particleVertexPositions[i * 4 + 1].ColorOffset = new Byte4(0, 0, 0, 0);
                particleVertexPositions[i * 4 + 2].ColorOffset = new Byte4(0, 0, 0, 0);
                particleVertexPositions[i * 4 + 3].ColorOffset = new Byte4(0, 0, 0, 0);

                // Time starts at zero; AddSmoke and AddFire later store the birth frame in the low
                // 16 bits and a speed factor in the high 16 bits.
                particleVertexPositions[i * 4].Time = new Short2(0, 0);
                particleVertexPositions[i * 4 + 1].Time = new Short2(0, 0);
                particleVertexPositions[i * 4 + 2].Time = new Short2(0, 0);
                particleVertexPositions[i * 4 + 3].Time = new Short2(0, 0);
            }

            // Each quad is two triangles, (0,1,2) and (0,2,3), so 2000 × 6 = 12000 indices. The
            // largest index, 7999, fits in 16 bits.
            ushort[] indices = new ushort[12000];

            for (int i = 0; i < 2000; i++)
            {
                indices[i * 6] = (ushort)(i * 4);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        public override void ShareContent(ContentManager Content, FlightAdventure2.AircraftObject aircraft)
        {
        }

        #region Aircraft control stuff

        /// <summary>
        /// Both state checks return false while the gear is moving, so a toggle pressed mid-travel
        /// is ignored.
        /// </summary>
        public bool GearIsUp()
        {
            return !gearMoving && gear == 0f;
        }
        public bool GearIsDown()
        {
            return !gearMoving && gear == 1f;
        }
        /// <summary>
        /// A request is accepted only from rest; the animation itself runs in UpdateCommon.
        /// </summary>
        public void GearUp()
        {
            if (!gearMoving)
            {
                moveGearUp = true;
                gearMoving = true;
            }
        }
        public void GearDown()
        {
            if (!gearMoving)
            {
                moveGearUp = false;
                gearMoving = true;
            }
        }

        /// <summary>
        /// Maps gamepad input to controls when flight control is active and the camera is not free.
        /// B works as a modifier: almost every flight input requires B released, while the smoke
        /// toggle requires it held.
        /// </summary>
        private void EvaluateGamePadState(FAGamePadState currentGamePadState, UserSettings settings, StatusMessage statusMessage, Camera camera, GameState gameStatus)
        {
            if (currentGamePadState.flightControlActive && camera.cameraMode != FlightAdventure2.CameraMode.Free)
            {
                bool powerUp = false;
                bool powerDown = false;
                bool flapsDamnUp = false;
                bool flapsDamnDown = false;

                // swapPowerControls exchanges the D-pad up/down and the shoulder buttons between
                // power and the flapsDamn pair, which steps trim.
                if (!settings.swapPowerControls)
                {
                    powerUp = (currentGamePadState.State.DPad.Up == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                    powerDown = (currentGamePadState.State.DPad.Down == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                    flapsDamnUp = (currentGamePadState.State.Buttons.RightShoulder == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                    flapsDamnDown = (currentGamePadState.State.Buttons.LeftShoulder == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                }
                else
                {
                    flapsDamnUp = (currentGamePadState.State.DPad.Up == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                    flapsDamnDown = (currentGamePadState.State.DPad.Down == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                    powerUp = (currentGamePadState.State.Buttons.RightShoulder == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                    powerDown = (currentGamePadState.State.Buttons.LeftShoulder == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released);
                }

                // Power steps 0.01 per tick and is capped at 1, so going from 0 to full power
                // takes 100 ticks.
                if (powerUp)
                {
                    if (powerPercentage == 0f)
                    {
                        // Starting from exactly zero arms the 120-tick delay, during which power
                        // cannot be pulled back to 0.
                        engineOffDelay = 120;
                    }
                    powerPercentage += 0.01f;
                    if (powerPercentage > 1f) powerPercentage = 1f;
                }
                if (powerDown)
                {
                    powerPercentage -= 0.01f;
                    // Power may reach 0 only when the delay has expired and the ground contact
                    // count is non-zero. Otherwise it stops at 0.02, so in the air the engine
                    // cannot be cut by the stick.
                    if (engineOffDelay <= 0 && physics.nGroundContactCount != 0)
                    {
                        if (powerPercentage < 0f) powerPercentage = 0f;
                    }
                    else
                    {
                        if (powerPercentage < 0.02f) powerPercentage = 0.02f;
                    }
                }
                // A zero-thrust condition in the physics model overrides the player's setting
                // every tick.
                if (physics.ZeroThrust)
                {
                    powerPercentage = 0f;
                }

                // Flaps move 1 per tick and stay in -60..0; SetUpPhysics passes them to physics
                // negated.
                if (currentGamePadState.State.DPad.Right == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released)
                {
                    flaps -= 1f;
                    if (flaps < -60f) flaps = -60f;
                }
                if (currentGamePadState.State.DPad.Left == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released)
                {
                    flaps += 1f;
                    if (flaps > 0f) flaps = 0f;
                }

                // Trim moves 0.025 per tick, and the limit is checked before the step, so trim can
                // end one step past ±5 (4.99 becomes 5.015).
                if (flapsDamnUp)
                {
                    if (trim < 5f)
                    {
                        trim += 0.025f;
                    }
                }
                if (flapsDamnDown)
                {
                    if (trim > -5f)
                    {
                        trim -= 0.025f;
                    }
                }
                // XSingle toggles the gear only from a rest state. Raising is refused with a
                // message while the ground contact count is non-zero.
                if (currentGamePadState.XSingle) 
                {
                    if (GearIsUp()) 
                    {
                        GearDown();
                    }
                    else if (GearIsDown()) 
                    {
                        if (physics.nGroundContactCount == 0) 
                        {
                            GearUp();
                        }
                        else 
                        {
                            statusMessage.ShowMessage("Gear up is not possible on ground", 2f);
                        }
                    }
                }
                // Turning smoke on sets newSmoke, so the next AddSmoke starts the trail at the
                // current position instead of an old lastPosition.
                if (currentGamePadState.downSingle && currentGamePadState.State.Buttons.B == ButtonState.Pressed) 
                {
                    if (!smoke) 
                    {
                        newSmoke = true;
                    }
                    smoke = !smoke;
                }

                // Full stick gives ±30 aileron and ±25 elevator. The elevator is negated here and
                // negated again when InvertYElevator is set.
                float invertValue = 1f;
                if (settings.InvertYElevator) 
                {
                    invertValue = -1f;
                }

                if (settings.stickLayout == StickLayout.LeftFlyer) 
                {
                    aileron = currentGamePadState.State.ThumbSticks.Left.X * 30f;
                    elevator = currentGamePadState.State.ThumbSticks.Left.Y * -25f * invertValue;
                }
                else 
                {
                    aileron = currentGamePadState.State.ThumbSticks.Right.X * 30f;
                    elevator = currentGamePadState.State.ThumbSticks.Right.Y * -25f * invertValue;
                }

                // Rudder is (right trigger − left trigger) × 30, and the nose wheel follows it; a
                // full left trigger alone gives -30.
                rudder = currentGamePadState.State.Triggers.Left * -30f + currentGamePadState.State.Triggers.Right * 30f;
                frontWheelRotation = rudder;

                // A trigger past 0.75 also brakes that side: (t − 0.75) × 400, truncated, so 0.875
                // gives 50 and full travel gives 100. With the other trigger released, braking
                // therefore comes with at least 22.5 of rudder.
                if (currentGamePadState.State.Triggers.Left >= 0.75f)
                {
                     brakeLeft = (int)((currentGamePadState.State.Triggers.Left - 0.75f) * 400);
                }
                else
                    brakeLeft = 0;
                if (currentGamePadState.State.Triggers.Right >= 0.75f)
                {
                    brakeRight = (int)((currentGamePadState.State.Triggers.Right - 0.75f) * 400);
                }
                else
                    brakeRight = 0;
            }
            else 
            {
                // In free camera with the simulation or a race running, flight inputs only show a
                // hint; no control value changes.
                if (camera.cameraMode == CameraMode.Free && (gameStatus.GeneralStatus == FlightAdventure2.GameStati.SimulationRunning
                        || gameStatus.GeneralStatus == FlightAdventure2.GameStati.RaceActive)) 
                {
                    if ((currentGamePadState.downSingle && currentGamePadState.State.Buttons.B == ButtonState.Pressed)
                        || (currentGamePadState.State.DPad.Up == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released)
                        || (currentGamePadState.State.DPad.Down == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released)
                        || (currentGamePadState.State.DPad.Left == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released)
                        || (currentGamePadState.State.DPad.Right == ButtonState.Pressed && currentGamePadState.State.Buttons.B == ButtonState.Released)
                        || currentGamePadState.XSingle)
                    {
                        statusMessage.ShowMessage("No aircraft control in free camera mode.", 2f, -100);
                    }
                }
            }
        }

        /// <summary>
        /// Takes every control value from the client's packet instead of the gamepad; the host uses
        /// it for the opponent. Gear is copied as a value, which is why UpdateCommon skips the gear
        /// animation for the opponent.
        /// </summary>
        private void EvaluateNetworkClientControlData(Multiplayer multiplayer)
        {
            this.powerPercentage = multiplayer.ClientAircraftControls.powerPercentage;
            this.flaps = multiplayer.ClientAircraftControls.flaps;

            this.trim = multiplayer.ClientAircraftControls.trim;
            this.aileron = multiplayer.ClientAircraftControls.aileron;
            this.elevator = multiplayer.ClientAircraftControls.elevator;
            this.rudder = multiplayer.ClientAircraftControls.rudder;
            this.frontWheelRotation = this.rudder;
            this.gear = multiplayer.ClientAircraftControls.gear;

            this.smoke = multiplayer.ClientAircraftControls.smoke;

            this.fire = multiplayer.ClientAircraftControls.fire;

            this.pauseLook = multiplayer.ClientAircraftControls.pause;

            this.brakeLeft = multiplayer.ClientAircraftControls.brakeLeft;
            this.brakeRight = multiplayer.ClientAircraftControls.brakeRight;
        }

        /// <summary>
        /// Client-side counterpart: takes the host player's controls for the opponent object.
        /// </summary>
        private void EvaluateNetworkHostControlData(Multiplayer multiplayer)
        {
            this.powerPercentage = multiplayer.HostAircraftControls.powerPercentage;
            this.flaps = multiplayer.HostAircraftControls.flaps;

            this.trim = multiplayer.HostAircraftControls.trim;
            this.aileron = multiplayer.HostAircraftControls.aileron;
            this.elevator = multiplayer.HostAircraftControls.elevator;
            this.rudder = multiplayer.HostAircraftControls.rudder;
            this.frontWheelRotation = this.rudder;
            this.gear = multiplayer.HostAircraftControls.gear;

            this.smoke = multiplayer.HostAircraftControls.smoke;

            this.fire = multiplayer.HostAircraftControls.fire;

            this.pauseLook = multiplayer.HostAircraftControls.pause;

            this.brakeLeft = multiplayer.HostAircraftControls.brakeLeft;
            this.brakeRight = multiplayer.HostAircraftControls.brakeRight;
        }

        /// <summary>
        /// Copies control values into the physics model and samples the terrain under each wheel.
        /// Elevator and flaps are negated on the way in.
        /// </summary>
        private void SetUpPhysics(Terrain terrain)
        {
            physics.AileronsDeflection = aileron;
            physics.ElevatorDeflection = -elevator;
            physics.RudderDeflection = rudder;
            physics.Trim = trim;
            physics.FlapsDeflection = -flaps;

            physics.Gear.WheelLeft.nBrake = brakeLeft;
            physics.Gear.WheelRight.nBrake = brakeRight;

            // Thrust scales linearly: power 0.5 gives half of ThrustMax_ac.X.
            planeThrustVector.X = powerPercentage * physics.ThrustMax_ac.X;
            physics.Thrust_ac = planeThrustVector;

            // The nose wheel turns about the vertical axis by the rudder angle in degrees, so
            // rudder -30 steers it 30° the other way.
            physics.Gear.WheelCenter.qOrientation_wl2sf = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(rudder));
            // Wheel offsets are rotated by the physics orientation and added to the physics
            // position, then divided by 10 for the terrain lookup; the returned height is
            // multiplied by 10 back into physics units. For example, a wheel at physics X 53772
            // samples terrain at X 5377.2.
            Vector3 vGlobalLeftWheelPos = Vector3.Transform(physics.Gear.WheelLeft.vCGWheelPos_ac, physics.PECAircraft.qOrientation_pe2wd);
            Vector3 vGlobalRightWheelPos = Vector3.Transform(physics.Gear.WheelRight.vCGWheelPos_ac, physics.PECAircraft.qOrientation_pe2wd);
            Vector3 vGlobalFrontWheelPos = Vector3.Transform(physics.Gear.WheelCenter.vCGWheelPos_ac, physics.PECAircraft.qOrientation_pe2wd);
            WheelLeftTerrainHeight = terrain.GetHeight((physics.Position_wd.X + vGlobalLeftWheelPos.X) / 10f,
                                       (physics.Position_wd.Z + vGlobalLeftWheelPos.Z) / 10f) * 10f;
            WheelRightTerrainHeight = terrain.GetHeight((physics.Position_wd.X + vGlobalRightWheelPos.X) / 10f,
                                       (physics.Position_wd.Z + vGlobalRightWheelPos.Z) / 10f) * 10f;
            WheelFrontTerrainHeight = terrain.GetHeight((physics.Position_wd.X + vGlobalFrontWheelPos.X) / 10f,
                                       (physics.Position_wd.Z + vGlobalFrontWheelPos.Z) / 10f) * 10f;

            // overwrite so the physics does not adapt to the old value again
            terrainHeightLeft = WheelLeftTerrainHeight;
            terrainHeightRight = WheelRightTerrainHeight;
            terrainHeightFront = WheelFrontTerrainHeight;
        }
        #endregion

        /// <summary>
        /// Multiplayer per-tick update. It returns true only when the local SimulationStep ran this
        /// tick, which is never during replay or while a client is applying a received pose.
        /// </summary>
        public override bool UpdateWithNetworkData(FAGamePadState currentGamePadState, Camera camera, UserSettings settings, Terrain terrain, 
                                                   Racing race, Multiplayer multiplayer, bool iAmTheOpponent, FlightAdventure2.AircraftObject otherAircraft, bool pauseLocalPlayer, 
                                                   StatusMessage statusMessage, GameState gameStatus, int collisionTimeOut)
        {
            // Each update path decrements the power delay once per tick, so 120 ticks last about 4
            // s at the 1/30 s step.
            if (engineOffDelay > 0) engineOffDelay--;
            bool physicsExecuted = false;

            // The damage flags are cleared each tick and set only when a received pose reports a
            // damage word that is different from this aircraft's and non-zero.
            clientDoHostDamage = false;
            clientDoClientDamage = false;

            // The internal damage model is on by default; further down it is switched off only for
            // a client stepping its own physics.
            physics.InternalDamageModelActive = true;

            // Replay branch: the same sequence as UpdateReplay, except that testNumber1 and
            // testNumber3 also receive the current replay frame and the smoke count.
            if (replay.replayActive)
            {
                if (currentGamePadState.ASingle)
                {
                    if (replay.paused)
                        replay.Play();
                    else
                        replay.Pause();
                }

                // The triggers scrub: right minus left gives a value in -1..1. The replay returns
                // the frame step, which is positive when moving forward and negative when going
                // back, and the smoke and fire updates use it.
                float replayAmount = -currentGamePadState.State.Triggers.Left + currentGamePadState.State.Triggers.Right;
                int timeDelta = replay.SetNextCurrentReplayFrame(replayAmount);
                replay.SetPlaneForNextReplayFrame(this, timeDelta, terrain);
                replay.SetRaceForNextReplayFrame(race);
                SetSmokeDirectByDelta(timeDelta, false);
                SetFireDirectByDelta(timeDelta, false);

                testNumber1 = replay.currentReplayFrame_NR;
                testNumber3 = GetSmokeParticleAmount(smokeStart, smokeEnd);

                replay.lastFramePosition = replay.currentReplayFrame_NR;
                UpdateGeneral();
            }
            else
            {
                // Control source: the opponent object takes the other side's packet controls, and
                // the local aircraft reads the gamepad.
                if (iAmTheOpponent)
                {
                    if (multiplayer.Host)
                    {
                        EvaluateNetworkClientControlData(multiplayer);
                    }
                    else
                    {
                        EvaluateNetworkHostControlData(multiplayer);
                    }
                }
                else
                {
                    EvaluateGamePadState(currentGamePadState, settings, statusMessage, camera, gameStatus);
                }

                // A client with fresh data does not integrate on its own. It loads the received
                // start pose into physics and steps only the separated aircraft parts.
                if (!multiplayer.Host && multiplayer.networkDataAvailable)
                {
                    // Misses counted since the last packet feed two running averages; during a
                    // collision time-out a fixed 1 is fed instead.
                    if (collisionTimeOut <= 0)
                    {
                        averageClientMisses.AddValue(multiplayerClientMisses);
                        averageClientMissesLarge.AddValue(multiplayerClientMisses);
                    }
                    else
                    {
                        averageClientMisses.AddValue(1);
                        averageClientMissesLarge.AddValue(1);
                    }
                    multiplayerClientMisses = 0;

                    if (iAmTheOpponent)
                    {
                        // On a client the opponent is the host's aircraft, so its pose comes from
                        // HostAircraftPose.
                        physics.UpdateSimulation(multiplayer.HostAircraftPose.startVelocity,
                                                 multiplayer.HostAircraftPose.startAngVelocity,
                                                 multiplayer.HostAircraftPose.startPosition,
                                                 multiplayer.HostAircraftPose.startOrientation);
                        physics.SimulationStepSeperatedAircraftParts(0.033333335f, terrain);
                        if (collisionTimeOut <= 0)
                        {
                            // PackDamage's result is compared with the low 29 bits of the received
                            // damage (mask 0x1FFFFFFF). A difference triggers damage only when the
                            // received value is non-zero and no collision time-out is running.
                            if (multiplayer.PackDamage(this) != (multiplayer.HostAircraftPose.damage & 0x1FFFFFFF))
                            {
                                if ((multiplayer.HostAircraftPose.damage & 0x1FFFFFFF) != 0)
                                {
                                    clientDoHostDamage = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The client's own aircraft takes its pose and control-surface damage from
                        // ClientAircraftPose, unless the local player is paused.
                        if (!pauseLocalPlayer)
                        {
                            physics.DamageControlSurfaces = multiplayer.ClientAircraftPose.vaDamageHostStatus;
                            physics.VaWarning = multiplayer.ClientAircraftPose.vaDamage;
                            physics.UpdateSimulation(multiplayer.ClientAircraftPose.startVelocity,
                                                     multiplayer.ClientAircraftPose.startAngVelocity,
                                                     multiplayer.ClientAircraftPose.startPosition,
                                                     multiplayer.ClientAircraftPose.startOrientation);
                            physics.SimulationStepSeperatedAircraftParts(0.033333335f, terrain);
                        }
                        if (collisionTimeOut <= 0)
                        {
                            if (multiplayer.PackDamage(this) != (multiplayer.ClientAircraftPose.damage & 0x1FFFFFFF))
                            {
                                if ((multiplayer.ClientAircraftPose.damage & 0x1FFFFFFF) != 0)
                                {
                                    clientDoClientDamage = true;
                                }
                            }
                        }
                    }

                    // we can't set the plane's position here due to a couple of physics weirdness
                    // during next simulation step (physics.UpdateSimulation, see above), the calculated aircraft position is toggled into position variable
                }
                else
                {
                    // Host, or client without new data: each client tick without data counts as a
                    // miss.
                    if (!multiplayer.Host)
                    {
                        multiplayerClientMisses++;
                    }

                    // During a race, while countdown.signalStart is false, both pause flags are
                    // cleared for this tick so the step below can run.
                    if (gameStatus.GeneralStatus == GameStati.RaceActive)
                    {
                        if (!race.countdown.signalStart)
                        {
                            pauseLocalPlayer = false;
                            pauseLook = false;
                        }
                    }

                    // An opponent is stepped even while the local player is paused, but nothing is
                    // stepped while pauseLook is set.
                    if ((!pauseLocalPlayer || iAmTheOpponent) && !pauseLook)
                    {
                        SetUpPhysics(terrain);

                        // Physics treats the gear as up once the animation value drops below 0.8,
                        // which happens about 28 of the 137 ticks into a retraction.
                        physics.bGearUp = (gear < 0.8f);

                        // smoothingCorrection is the gap between the averaged display position
                        // (scaled back to physics units) and the raw physics position. It is
                        // zeroed once the aircraft is wrecked, because the display then follows a
                        // separated part.
                        if (physics.fubar)
                        {
                            physics.smoothingCorrection = Vector3.Zero;
                        }
                        else
                        {
                            physics.smoothingCorrection = position * 10f - physics.Position_wd;
                        }

                        // Only the host evaluates damage with the internal model; a client leaves
                        // it to the received damage words.
                        if (!multiplayer.Host)
                        {
                            physics.InternalDamageModelActive = false;
                        }
                        // Ground collision handling in the step is active only after
                        // collisionTimeOut has run out.
                        physics.SimulationStep(0.033333335f, terrain, WheelLeftTerrainHeight, WheelRightTerrainHeight,
                                                                WheelFrontTerrainHeight, collisionTimeOut <= 0);
                        physicsTicks++;
                        physicsExecuted = true;
                    }                    
                }

                // Display values, effects and replay recording are updated on every non-replay
                // tick, whether or not physics ran.
                UpdateCommon(race, iAmTheOpponent, otherAircraft, pauseLocalPlayer);
            }

            return physicsExecuted;
        }

        /// <summary>
        /// Shared post-physics step: it converts physics state into display values, animates the
        /// gear, emits smoke and fire, and writes one replay frame. otherAircraft is read only when
        /// iAmTheOpponent is true, so UpdateSimulation can pass null.
        /// </summary>
        private void UpdateCommon(Racing race, bool iAmTheOpponent, FlightAdventure2.AircraftObject otherAircraft, bool pauseLocalPlayer)
        {
            // The compression of each gear leg (dLen_ac negated) goes through a buffer, so the
            // displayed wheel impression is filtered rather than raw.
            GearLeft.AddValue(-physics.Gear.WheelLeft.dLen_ac);
            leftWheelImpression = GearLeft.BufferValue;
            GearRight.AddValue(-physics.Gear.WheelRight.dLen_ac);
            rightWheelImpression = GearRight.BufferValue;
            GearCenter.AddValue(-physics.Gear.WheelCenter.dLen_ac);
            frontWheelImpression = GearCenter.BufferValue;

            Vector3 tempPosition;

            // A wrecked aircraft (fubar) is tracked by element 1 of the separated-part arrays
            // instead of the intact airframe. Positions are divided by 10 into display coordinates
            // and the height is clamped to 0..480, so physics Y 5000 is shown at 480.
            if (physics.fubar)
            {
                tempPosition = physics.DSEPositions_wd[1] / 10f;
                tempPosition.Y = MathHelper.Clamp(tempPosition.Y, 0, 480f);

                averagePosition.AddValue(tempPosition);
                averageOrientation.AddValue(physics.DSEOrientations_wd[1]);
            }
            else
            {
                tempPosition = physics.Position_wd / 10f;
                tempPosition.Y = MathHelper.Clamp(tempPosition.Y, 0, 480f);

                averagePosition.AddValue(tempPosition);
                averageOrientation.AddValue(physics.PECAircraft.qOrientation_pe2wd);
            }

            smoothMotionTimeOut = 0;

            if (smoothMotionTimeOut <= 0)
            {
                // The display pose is the running average of recent physics poses. The averaged
                // quaternion is renormalised and reset to identity if it comes out as NaN.
                position = averagePosition.AverageValue;
                orientation = averageOrientation.AverageValue;
                orientation.Normalize();

                if (float.IsNaN(orientation.X))
                {
                    orientation = Quaternion.Identity;
                }
            }
            else
            {
                smoothMotionTimeOut--;

                if (physics.fubar)
                {
                    tempPosition = physics.DSEPositions_wd[1] / 10f;
                    tempPosition.Y = MathHelper.Clamp(tempPosition.Y, 0, 480f);

                    position = tempPosition;
                    orientation = physics.DSEOrientations_wd[1];
                }
                else
                {
                    tempPosition = physics.Position_wd / 10f;
                    tempPosition.Y = MathHelper.Clamp(tempPosition.Y, 0, 480f);

                    position = tempPosition;
                    orientation = physics.PECAircraft.qOrientation_pe2wd;
                }
            }

            // The physics pitch sign is flipped for display; roll is used as is.
            pitch = physics.Pitch * -1f;
            roll = physics.Roll;

            stall = physics.eStallWarning == ObroNex.Polars.EStallWarning.PreStall
                        || physics.eStallWarning == ObroNex.Polars.EStallWarning.Stall;
            if (speed < 5f)
            {
                stall = false;
            }

            // Speed is |forward velocity| × 3.6 / 1.852216, so 50 gives about 97.2. A wreck uses
            // the full velocity length of part 1 instead.
            speed = Math.Abs(physics.Velocity_ac.X) * 3.6f / 1.852216f;
            if (physics.fubar)
            {
                speed = Math.Abs(physics.DSEVelocities_wd[1].Length()) * 3.6f / 1.852216f;
            }

            // The stall flag is set on pre-stall or stall and suppressed below speed 5, so a slow
            // or parked aircraft shows none. This evaluation uses the speed just computed.
            stall = physics.eStallWarning == ObroNex.Polars.EStallWarning.PreStall
                    || physics.eStallWarning == ObroNex.Polars.EStallWarning.Stall;
            if (speed < 5f)
            {
                stall = false;
            }

            // A burning aircraft always trails smoke, because fire forces smoke on.
            fire = physics.fire;
            if (fire) { smoke = true; }
            crash = physics.fubar;

            // The gear moves 0.00729927 (about 1/137) per tick, so a full travel takes 137 ticks,
            // roughly 4.6 s at the 1/30 s step. Only the local aircraft animates; the opponent's
            // gear value arrives by network.
            if (!iAmTheOpponent)
            {
                if (gearMoving)
                {
                    if (moveGearUp)
                    {
                        gear -= 0.00729927f;
                        if (gear <= 0f)
                        {
                            gear = 0f;
                            gearMoving = false;
                        }
                    }
                    else
                    {
                        gear += 0.00729927f;
                        if (gear >= 1f)
                        {
                            gear = 1f;
                            gearMoving = false;
                        }
                    }
                }
            }

            // Particles are stamped with the frame before replay.currentFrame, wrapping to the end
            // of the normalized replay length at 0. Draw passes this same frame as the shader
            // time, so new particles start at age 0.
            if (smoke && ((!pauseLocalPlayer || iAmTheOpponent) && !pauseLook)) //set smoke
            {
                int theFrame = replay.currentFrame - 1;
                if (theFrame < 0) theFrame += replay.GetLength_Normalized();
                AddSmoke(newSmoke, theFrame, false);
                newSmoke = false;

                if (fire) // there is no else here -  this is a manual trigger - not dependent from speed !!!
                {
                    AddFire(theFrame, false);
                }
            }

            // Whether smoke or fire quads were emitted this tick goes into the replay, so playback
            // can regenerate them later.
            ReplayInfo replayInfo;
            replayInfo.smoke1 = addedSmoke1;
            replayInfo.smoke2 = addedSmoke2;
            replayInfo.fire = addedFire;

            addedSmoke1 = false;
            addedSmoke2 = false;
            addedFire = false;

            replayInfo.crashVisible = false;
            replayInfo.crashPlaneVisible = !crash;

            replayInfo.speed = speed;

            // The opponent records into the slot of the other aircraft's last recorded frame,
            // wrapping to lastPossibleFrame below 0, which keeps both replays in step.
            if (iAmTheOpponent)
            {
                replay.currentFrame = otherAircraft.replay.currentFrame - 1;
                if (replay.currentFrame < 0)
                {
                    replay.currentFrame = this.replay.lastPossibleFrame;
                }
            }

            // Recording stops only when both the countdown start and end signals are set.
            if (!race.countdown.signalStart || !race.countdown.signalEnd)
            {
                replay.Record(this, race, replayInfo);
            }
            UpdateGeneral();
        }

        /// <summary>
        /// Single-player entry point: it either plays the replay back or runs one simulation tick.
        /// </summary>
        public override void Update(FAGamePadState currentGamePadState, Camera camera, UserSettings settings, Terrain terrain, Racing race, 
                                    StatusMessage statusMessage, GameState gameStatus, int collisionTimeOut)
        {
            if (replay.replayActive)
            {
                UpdateReplay(currentGamePadState, race, terrain);
            }
            else
            {
                UpdateSimulation(currentGamePadState, camera, settings, terrain, race, statusMessage, gameStatus, collisionTimeOut);
            }
        }

        /// <summary>
        /// Single-player tick: the non-network path of UpdateWithNetworkData without pause,
        /// race-countdown or damage-model handling. Physics is stepped on every call.
        /// </summary>
        private void UpdateSimulation(FAGamePadState currentGamePadState, Camera camera, UserSettings settings, Terrain terrain, 
                                      Racing race, StatusMessage statusMessage, GameState gameStatus, int collisionTimeOut)
        {
            if (engineOffDelay > 0) engineOffDelay--;

            EvaluateGamePadState(currentGamePadState, settings, statusMessage, camera, gameStatus);
            SetUpPhysics(terrain);

            // Gear counts as up below 0.8, the same rule as in the network path.
            physics.bGearUp = (gear < 0.8f);

            if (physics.fubar)
            {
                physics.smoothingCorrection = Vector3.Zero;
            }
            else
            {
                physics.smoothingCorrection = position * 10f - physics.Position_wd;
            }

            physics.SimulationStep(0.033333335f, terrain, WheelLeftTerrainHeight, WheelRightTerrainHeight,
                                    WheelFrontTerrainHeight, collisionTimeOut <= 0);
            physicsTicks++;

            UpdateCommon(race, false, null, false);
        }

        /// <summary>
        /// Replay playback: A toggles pause, the triggers scrub, and the replay moves the aircraft
        /// and the race to the new frame. Smoke and fire are then appended to or rebuilt from the
        /// frame step.
        /// </summary>
        private void UpdateReplay(FAGamePadState currentGamePadState, Racing race, Terrain terrain)
        {
            if (currentGamePadState.ASingle)
            {
                if (replay.paused)
                    replay.Play();
                else
                    replay.Pause();
            }

            float replayAmount = -currentGamePadState.State.Triggers.Left + currentGamePadState.State.Triggers.Right;
            int timeDelta = replay.SetNextCurrentReplayFrame(replayAmount);
            replay.SetPlaneForNextReplayFrame(this, timeDelta, terrain);
            replay.SetRaceForNextReplayFrame(race);
            SetSmokeDirectByDelta(timeDelta, false);
            SetFireDirectByDelta(timeDelta, false);

            replay.lastFramePosition = replay.currentReplayFrame_NR;
            UpdateGeneral();
        }

        /// <summary>
        /// Plays the opponent's recording in lockstep. The frame comes from the other aircraft's
        /// current replay frame, not from trigger input, and the race state is left to the other
        /// aircraft's update.
        /// </summary>
        public override void UpdateOpponentFromReplay(FlightAdventure2.AircraftObject aircraft, Terrain terrain)
        {
            int timeDelta = replay.SetNextCurrentReplayFrameDirect(aircraft.replay.currentReplayFrame_NR);
            replay.SetPlaneForNextReplayFrame(this, timeDelta, terrain);
            SetSmokeDirectByDelta(timeDelta, false);
            SetFireDirectByDelta(timeDelta, false);

            UpdateGeneral();
        }

        /// <summary>
        /// Records a placeholder frame that mirrors the other aircraft's pose and RPM, with the
        /// plane hidden and no speed, smoke or fire. This keeps this replay's frame numbering
        /// aligned with the other aircraft's.
        /// </summary>
        public override void UpdateOpponentRecordDummyReplay(FlightAdventure2.AircraftObject aircraft, Racing race)
        {
            ReplayInfo replayInfo;
            replayInfo.crashVisible = false;
            replayInfo.crashPlaneVisible = false;
            replayInfo.speed = 0;
            replayInfo.fire = false;
            replayInfo.smoke1 = false;
            replayInfo.smoke2 = false;

            position = aircraft.position;
            orientation = aircraft.orientation;
            RPM = aircraft.RPM;

            replay.currentFrame = aircraft.replay.currentFrame - 1;
            if (replay.currentFrame < 0)
            {
                replay.currentFrame = this.replay.lastPossibleFrame;
            }

            replay.Record(this, race, replayInfo);
        }

        /// <summary>
        /// Derives the values used for drawing from the current pose and controls: gear leg
        /// offsets, propeller angle, the body axes and the pilot's head position.
        /// </summary>
        public override void UpdateGeneral()
        {
            // gear is spread over 137 steps. gearUp falls from 87 to 0 while realGear goes from 50
            // to 137, and gearUpCase falls from 87 to 0 while realGear goes from 0 to 87. For
            // example, gear 0.5 gives realGear 68.5, gearUp 68.5 and gearUpCase 18.5; gear 1 gives
            // 0 and 0.
            gearUp = 87;
            gearUpCase = 0;

            float realGear = gear * 137f; // 137 = 50 + 87 => Max shift + gear max
            if (realGear >= 50f)
            {
                gearUp = 137f - realGear;
            }
            if (realGear <= 87f)
            {
                gearUpCase = 87f - realGear;
            }


            // RPM is 2500 × power but at least speed²/200, so at speed 100 the propeller turns at
            // least at 50. With power under 0.01 and speed below windmillSpeed it stops.
            RPM = 2500 * powerPercentage;
            RPM = Math.Max(RPM, speed * speed / 200f);
            if (powerPercentage < 0.01f)
            {
                if (speed < this.windmillSpeed)
                {
                    RPM = 0;
                }
            }

            // The propeller angle advances 0.2 per RPM each call (2500 RPM gives 500) and is
            // brought back to 0..360 by repeated subtraction.
            angle += 0.2f * RPM;
            if (angle > 360)
            {
                while (angle > 360)
                {
                    angle -= 360;
                }
            }

            // Model forward is −X, up is Y and right is Z. AddSmoke uses lookAt for trail
            // placement.
            lookAt = Vector3.Normalize(Vector3.Transform(-Vector3.UnitX, Matrix.CreateFromQuaternion(orientation)));
            up = Vector3.Normalize(Vector3.Transform(Vector3.UnitY, Matrix.CreateFromQuaternion(orientation)));
            right = Vector3.Normalize(Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(orientation)));

            // The centre of gravity rotated into the current orientation, in display units (÷10).
            dcCOG_wd = Vector3.Transform(centerOfGravity, orientation) / 10f;

            // The head position is rotated about the centre-of-gravity offset by composing
            // translate, rotate and translate back, then converted to display units.
            // Pilot1PositionCorrection is the opposite offset scaled by 0.9.
            Vector3 vtorque = Vector3.Transform(Pilot1HeadOriginalPosition,
                                                Matrix.CreateTranslation(dcCOG_wd) *
                                                Matrix.CreateFromQuaternion(orientation) *
                                                Matrix.CreateTranslation(-dcCOG_wd));

            Pilot1HeadPosition = position - dcCOG_wd + vtorque / 10f;
            Pilot1PositionCorrection = vtorque * -9f / 10f;

            AirplaneGlobalCenter = Vector3.Transform(AirplaneLocalCenter, Matrix.CreateTranslation(dcCOG_wd) *
                                                                                   Matrix.CreateFromQuaternion(orientation) *
                                                                                   Matrix.CreateTranslation(-dcCOG_wd));
            AirplaneGlobalCenter = position - dcCOG_wd + vtorque / 10f;

            Vector3 cameraPosition = position - right * 1.5f;

        }

        /// <summary>
        /// Reports a collision when any of seven points lies below the terrain height at its X/Z.
        /// The points are the centre of gravity plus bottomFront, both wing tips, back, top and
        /// topBack. Each test runs even after an earlier one has hit.
        /// </summary>
        public override bool CheckForGroundCollision(ref ObroNex.Aircraft1 planePhysics, ref Terrain t)
        {
            bool collision = false;

            // The CoG of planePhysics is rotated by the physics orientation and divided by 10.
            // Each point is then turned by the display orientation about that offset and placed at
            // position − cog + point/10, all in display units, which is what GetHeight takes here.
            Vector3 cogRotated = Vector3.Transform(planePhysics.CoG_ac, planePhysics.PECAircraft.qOrientation_pe2wd) / 10f;

            Vector3 dc = Vector3.Transform(Vector3.Zero, Matrix.CreateTranslation(cogRotated) *
                                                           Matrix.CreateFromQuaternion(orientation) *
                                                           Matrix.CreateTranslation(-cogRotated));
            dc = position - cogRotated + dc / 10f;

            // First test point: the transformed origin, i.e. the reference point shifted by the
            // rotation about the CoG.
            if (dc.Y < t.GetHeight(dc.X, dc.Z))
            {
                collision = true;
            }

            Vector3 action = Vector3.Transform(bottomFront, Matrix.CreateTranslation(cogRotated) *
                                                           Matrix.CreateFromQuaternion(orientation) *
                                                           Matrix.CreateTranslation(-cogRotated));
            action = position - cogRotated + action / 10f;
            
            if (action.Y < t.GetHeight(action.X, action.Z))
            {
                collision = true;
            }

            Vector3 right = Vector3.Transform(wingTipRight, Matrix.CreateTranslation(cogRotated) *
                                                           Matrix.CreateFromQuaternion(orientation) *
                                                           Matrix.CreateTranslation(-cogRotated));
            right = position - cogRotated + right / 10f;

            if (right.Y < t.GetHeight(right.X, right.Z))
            {
                collision = true;
            }

            Vector3 left = Vector3.Transform(wingTipLeft, Matrix.CreateTranslation(cogRotated) *
                                                           Matrix.CreateFromQuaternion(orientation) *
                                                           Matrix.CreateTranslation(-cogRotated));
            left = position - cogRotated + left / 10f;
            
            if (left.Y < t.GetHeight(left.X, left.Z))
            {
                collision = true;
            }

            Vector3 xback = Vector3.Transform(back, Matrix.CreateTranslation(cogRotated) *
                                                           Matrix.CreateFromQuaternion(orientation) *
                                                           Matrix.CreateTranslation(-cogRotated));
            xback = position - cogRotated + xback / 10f;
            if (xback.Y < t.GetHeight(xback.X, xback.Z))
            {
                collision = true;
            }

            Vector3 xtop = Vector3.Transform(top, Matrix.CreateTranslation(cogRotated) *
                                                           Matrix.CreateFromQuaternion(orientation) *
                                                           Matrix.CreateTranslation(-cogRotated));
            xtop = position - cogRotated + xtop / 10f;
            if (xtop.Y < t.GetHeight(xtop.X, xtop.Z))
            {
                collision = true;
            }

            Vector3 xtopBack = Vector3.Transform(topBack, Matrix.CreateTranslation(cogRotated) *
                                                           Matrix.CreateFromQuaternion(orientation) *
                                                           Matrix.CreateTranslation(-cogRotated));
            xtopBack = position - cogRotated + xtopBack / 10f;
            if (xtopBack.Y < t.GetHeight(xtopBack.X, xtopBack.Z))
            {
                collision = true;
            }

            return collision;
        }

        /// <summary>
        /// Emits up to two smoke quads per call, depending on the distance flown, and stamps them
        /// with frameNumber. It then trims expired quads and uploads the live range. With
        /// isFrameNumber_NR set, the frame is first converted through the replay's normalized
        /// region.
        /// </summary>
        public override void AddSmoke(bool newSmoke, int frameNumber, bool isFrameNumber_NR)
        {
            // A new trail starts with zero movement, so the first call emits only from the time
            // decrement.
            if (newSmoke)
            {
                lastPosition = position;
            }

            Vector3 smokeDirection = position - lastPosition;
            // Movement is half the distance since the last call; each 0.0026 of it counts as one
            // tick in the accumulator below.
            float movementAmount = smokeDirection.Length() / 2f;
            // Normal smoke alpha is 86..95. Fire smoke uses 15..24, and its weight grows from 5 at
            // standstill to 50 from speed 50 upward, so slow burning aircraft emit denser smoke.
            int alpha = 95 - random.Next(10);
            smokeDelayTickWeight = 50;

            float inverseSpeed = MathHelper.Clamp(speed / 50f, 0, 1); // max clamp value ~ 180 km/h

            if (fire)
            {
                alpha = 20 + (random.Next(10) - 5);
                smokeDelayTickWeight = 5 + Convert.ToInt32((inverseSpeed * 45f));
            }

            // Worked example: a distance of 0.26 gives movementAmount 0.13, i.e. 50 steps.
            // Starting from 0, the tick becomes −51. The first quad brings it to −1, the second to
            // 49, so both quads are emitted.
            smokeDelayTick--;
            smokeDelayTick -= Convert.ToInt32(movementAmount / 0.0026f);

            // Without fire the quads are placed one unit behind the nose (−lookAt). With fire they
            // are placed inverseSpeed units back along the actual motion, falling back to +X when
            // the aircraft barely moves.
            if (!fire) inverseSpeed = 1f;
            Vector3 sd = position - lastPosition;
            Vector3 sdn = sd;
            if (!fire)
            {
                sdn = lookAt;
            }
            else
            {
                if (sdn.Length() < 0.01f)
                {
                    sdn = Vector3.UnitX;
                }
                sdn.Normalize();
            }
            Vector3 shift = inverseSpeed * -sdn;

            // position1 sits at the current position; position2 is offset by a further half of the
            // last movement. Both get the same backward shift.
            Vector3 position1 = position + shift;
            Vector3 position2 = position + smokeDirection / 2f + shift;

            // The scatter axes are built from lookAt and world up, so a vertical lookAt would make
            // this cross product zero.
            vR = Vector3.Normalize(Vector3.Cross(lookAt, Vector3.Up));
            vU = Vector3.Normalize(Vector3.Cross(lookAt, vR));

            smokeDeltaR1 = random.Next(100) - 50;
            smokeDeltaU1 = random.Next(100) - 50;
            position1 += vR * 0.003f * Convert.ToSingle(smokeDeltaR1);
            position1 += vU * 0.003f * Convert.ToSingle(smokeDeltaU1);
            smokeRotation1 = random.Next(100);

            smokeDeltaR2 = random.Next(100) - 50;
            smokeDeltaU2 = random.Next(100) - 50;
            position2 += vR * 0.003f * Convert.ToSingle(smokeDeltaR2);
            position2 += vU * 0.003f * Convert.ToSingle(smokeDeltaU2);
            smokeRotation2 = random.Next(100);

            // The first quad is written only if the accumulator is negative. All four vertices get
            // identical position and packed data.
            if (smokeDelayTick < 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    particleVertexPositions[smokeStart * 4 + i].Position = position1;
                    if (isFrameNumber_NR)
                    {
                        workerUINT = Convert.ToUInt32(replay.Get_Final_With_NormalizedRegion(frameNumber, false));
                    }
                    else
                    {
                        workerUINT = Convert.ToUInt32(frameNumber);
                    }

                    // The low 16 bits of Time hold the birth frame. The high 16 bits hold (1 −
                    // clamp(speed/50)) × 1000: 1000 at standstill, 500 at speed 25, and 0 from
                    // speed 50 up.
                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue = 0;
                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue |= workerUINT;

                    workerUINT = Convert.ToUInt32((1 - MathHelper.Clamp(speed / 50f, 0, 1)) * 1000);
                    workerUINT = workerUINT << 16;
                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue &= 65535;
                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue |= workerUINT; // inverseSpeed;

                    workerUINT = Convert.ToUInt32(smokeRotation1);
                    workerUINT = workerUINT << 16;
                    // Mask 4278255615 (0xFF00FFFF) clears Corner's third byte (Z) before the
                    // rotation goes in. Mask 16777215 (0x00FFFFFF) clears the top byte (W) before
                    // the alpha goes in. Corner X/Y, the quad corner, stay intact.
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue &= 4278255615;
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue |= workerUINT; // smokeRotation;

                    workerUINT = Convert.ToUInt32(alpha);
                    workerUINT = workerUINT << 24;
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue &= 16777215;
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue |= workerUINT; // alpha;
                }
                // smokeStart moves one slot and wraps from 1799 to 0. Adding the weight means the
                // second quad needs more accumulated movement.
                smokeStart = AdjustSmokeBufferIndex(smokeStart + 1);
                smokeDelayTick += smokeDelayTickWeight;

                addedSmoke1 = true;
            }

            // The second quad uses position2 and its own jitter and rotation, under the same
            // accumulator test.
            if (smokeDelayTick < 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    particleVertexPositions[smokeStart * 4 + i].Position = position2;
                    if (isFrameNumber_NR)
                    {
                        workerUINT = Convert.ToUInt32(replay.Get_Final_With_NormalizedRegion(frameNumber, false));
                    }
                    else
                    {
                        workerUINT = Convert.ToUInt32(frameNumber);
                    }

                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue = 0;
                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue |= workerUINT;

                    workerUINT = Convert.ToUInt32((1 - MathHelper.Clamp(speed / 50f, 0, 1)) * 1000);
                    workerUINT = workerUINT << 16;
                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue &= 65535;
                    particleVertexPositions[smokeStart * 4 + i].Time.PackedValue |= workerUINT; // inverseSpeed;

                    workerUINT = Convert.ToUInt32(smokeRotation2);
                    workerUINT = workerUINT << 16;
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue &= 4278255615;
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue |= workerUINT; // smokeRotation;

                    workerUINT = Convert.ToUInt32(alpha);
                    workerUINT = workerUINT << 24;
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue &= 16777215;
                    particleVertexPositions[smokeStart * 4 + i].Corner.PackedValue |= workerUINT; // alpha;
                }
                smokeStart = AdjustSmokeBufferIndex(smokeStart + 1);
                smokeDelayTick += smokeDelayTickWeight;
                addedSmoke2 = true;
            }

            // Leftover debt is dropped, so a long pause or big jump does not cause a burst of
            // quads later.
            if (smokeDelayTick < 0)
            {
                smokeDelayTick = 0;
            }
             // sets new endpointer according to time diff - also blanks out old pointer
            AdjustSmokeEndPointer(frameNumber, isFrameNumber_NR);

             // The upload happens after trimming, so the range sent matches what DrawSmoke will
             // draw.
             UpdateSmokeVerticesBuffer();

            // Storing the position here makes the next call measure only this tick's movement.
            lastPosition = position;
        }

        /// <summary>
        /// Writes six fire quads at one jittered point, all with the same rotation (50..99) and
        /// alpha 100. The high 16 bits of Time stay zero because PackedValue is cleared before the
        /// frame is ORed in. Six slots per call means the 180-slot ring holds 30 calls' worth
        /// before wrapping.
        /// </summary>
        public override void AddFire(int frameNumber, bool isFrameNumber_NR)
        {
            Vector3 vCenter = position;

            DeltaX = random.Next(100) - 50;
            DeltaY = random.Next(100) - 50;
            DeltaZ = random.Next(100) - 50;

            // The centre is scattered by up to about ±0.15 on each axis.
            vCenter.X += 0.003f * Convert.ToSingle(DeltaX);
            vCenter.Y += 0.003f * Convert.ToSingle(DeltaY);
            vCenter.Z += 0.003f * Convert.ToSingle(DeltaZ);

            FireRotation = random.Next(50) + 50;

            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    particleVertexPositions[fireStart * 4 + j].Position = vCenter;
                    if (isFrameNumber_NR)
                    {
                        workerUINT = Convert.ToUInt32(replay.Get_Final_With_NormalizedRegion(frameNumber, false));
                    }
                    else
                    {
                        workerUINT = Convert.ToUInt32(frameNumber);
                    }

                    particleVertexPositions[fireStart * 4 + j].Time.PackedValue = 0;
                    particleVertexPositions[fireStart * 4 + j].Time.PackedValue |= workerUINT;
                    
                    workerUINT = Convert.ToUInt32(FireRotation);
                    workerUINT = workerUINT << 16;
                    particleVertexPositions[fireStart * 4 + j].Corner.PackedValue &= 4278255615;
                    particleVertexPositions[fireStart * 4 + j].Corner.PackedValue |= workerUINT; // smokeRotation;

                    workerUINT = Convert.ToUInt32(100);
                    workerUINT = workerUINT << 24;
                    particleVertexPositions[fireStart * 4 + j].Corner.PackedValue &= 16777215;
                    particleVertexPositions[fireStart * 4 + j].Corner.PackedValue |= workerUINT; // alpha;
                }
                 fireStart = AdjustFireBufferIndex(fireStart + 1);
            }
            addedFire = true;

             AdjustFireEndPointer(frameNumber, isFrameNumber_NR);
             UpdateFireVerticesBuffer();
        }

        public override bool IsSmokeRelevant() { return true;  }

        /// <summary>
        /// Brings the smoke ring to the replay's current frame. A pending forceSmokeRebuild, or a
        /// frame below 3, forces a rebuild whatever forceRebuild was passed, and clears the pending
        /// flag. With a delta of 0 and no force, nothing changes.
        /// </summary>
        public override void SetSmokeDirectByDelta(int timeDelta, bool forceRebuild)
        {
            if (forceSmokeRebuild || replay.currentReplayFrame_NR < 3)
            {
                forceRebuild = true;
                forceSmokeRebuild = false;
            }

            // Forward playback appends quads for every frame passed instead of rebuilding.
            if (timeDelta > 0  && !forceRebuild)
            {
                // handle window !!!
                int theCurrentFrame_NR = replay.currentReplayFrame_NR;
                // Frames are added oldest first: with current frame 100 and delta 3, frames 98, 99
                // and 100 are appended.
                int timeAbsolute = Math.Abs(timeDelta);
                // The writer starts at the last written slot, because AddSmokeParticlesForFrame
                // advances it before each write and returns the slot it wrote last.
                int smokePositionWriter = AdjustSmokeBufferIndex(smokeStart - 1);

                for (int i = 0; i < timeAbsolute; i++)
                {
                    int frameToAdd = theCurrentFrame_NR - (timeAbsolute - (i + 1));
                    smokePositionWriter = AddSmokeParticlesForFrame(frameToAdd, smokePositionWriter, true);
                }

                // smokeStart again points one past the newest quad.
                smokeStart = AdjustSmokeBufferIndex(smokePositionWriter + 1);
                // sets new endpointer according to time diff - also blanks out old pointer
                AdjustSmokeEndPointer(theCurrentFrame_NR, true);

                // More than 600 live quads after appending, for example after a long jump forward,
                // empties the ring rather than showing a partial trail.
                if (GetSmokeParticleAmount(smokeStart, smokeEnd) > 600)
                {
                    smokeEnd = smokeStart;
                }

                UpdateSmokeVerticesBuffer();
            }
            else if (timeDelta < 0 || forceRebuild)
            {
                // handle window !!!

                RebuildSmokeArray(timeDelta);

                // After a backward seek or forced rebuild the ring is filled from replay data. It
                // is emptied if that gave more than 600 quads or if playback is within its first 3
                // frames.
                if (GetSmokeParticleAmount(smokeStart, smokeEnd) > 600 || replay.currentReplayFrame_NR < 3)
                {
                    smokeEnd = smokeStart;
                }

                UpdateSmokeVerticesBuffer();
            }
        }

        public override void SetFireDirectByDelta(int timeDelta, bool forceRebuild)
        {
            // Same scheme as SetSmokeDirectByDelta for fire, with a 60-quad limit and no forced
            // rebuild; a delta of 0 changes nothing.
            if (timeDelta > 0)
            {
                // handle window !!!
                int theCurrentFrame_NR = replay.currentReplayFrame_NR;
                int timeAbsolute = Math.Abs(timeDelta);
                int fireWritePointer = AdjustFireBufferIndex(fireStart - 1);

                for (int i = 0; i < timeAbsolute; i++)
                {
                    int frameToAdd = theCurrentFrame_NR - (timeAbsolute - (i + 1));
                    fireWritePointer = AddFireParticlesForFrame(frameToAdd, fireWritePointer, true);
                }

                fireStart = AdjustFireBufferIndex(fireWritePointer + 1);
                // sets new endpointer according to time diff - also blanks out old pointer
                AdjustFireEndPointer(theCurrentFrame_NR, true);

                if (GetFireParticleAmount(fireStart, fireEnd) > 60)
                {
                    fireEnd = fireStart;
                }

                UpdateFireVerticesBuffer();
            }
            else if (timeDelta < 0)
            {
                // handle window !!!

                RebuildFireArray(timeDelta);

                // RebuildFireArray uploads the buffer itself; this only empties the ring when more
                // than 60 quads came back.
                if (GetFireParticleAmount(fireStart, fireEnd) > 60)
                {
                    fireEnd = fireStart;
                }
            }
        }

        /// <summary>
        /// Wraps by one ring length only, so inputs must lie within −1800..3599. For example, −1
        /// becomes 1799 and 1800 becomes 0.
        /// </summary>
        private int AdjustSmokeBufferIndex(int index)
        {
            if (index < 0)
                return (index + smokeMax);
            else if (index >= smokeMax)
                return (index - smokeMax);
            else
                return index;
        }

        /// <summary>
        /// Keeps indices inside the fire ring 1800..1979, wrapping once: 1799 becomes 1979 and 1980
        /// becomes 1800.
        /// </summary>
        private int AdjustFireBufferIndex(int index)
        {
            if (index < fireBase)
                return (index + fireMaxCount);
            else if (index >= fireMax)
                return (index - fireMaxCount);
            else
                return index;
        }

        /// <summary>
        /// Counts live smoke quads between end (oldest) and start (next write). Equal indices mean
        /// empty. For example, start 10 and end 1790 gives 1800 − 1790 + 10 = 20.
        /// </summary>
        private int GetSmokeParticleAmount(int start, int end)
        {
            int amount = 0;

            if (start > end)
            {
                amount = start - end;
            }
            else if (start < end)
            {
                amount = smokeMax - end + start;
            }

            return amount;
        }

        /// <summary>
        /// Same count for the fire ring, whose slots start at 1800: start 1805 and end 1970 gives
        /// 1980 − 1970 + 5 = 15.
        /// </summary>
        private int GetFireParticleAmount(int start, int end)
        {
            int amount = 0;

            if (start > end)
            {
                amount = start - end;
            }
            else if (start < end)
            {
                amount = fireMax - end + (start - fireBase);
            }

            return amount;
        }

        /// <summary>
        /// Drops quads from the ring end until the oldest remaining one is younger than 300 frames.
        /// An empty ring returns at once.
        /// </summary>
        private void AdjustSmokeEndPointer(int referenceFrame, bool referenceFrameIs_NR)
        {
            if (smokeStart == smokeEnd)
            {
                return;
            }

            bool exit = false;

            // The ring is first capped at 600 live quads by moving the end up to 600 slots behind
            // start.
            if (GetSmokeParticleAmount(smokeStart, smokeEnd) > 600)
            {
                smokeEnd = AdjustSmokeBufferIndex(smokeStart - 600);
            }

            // At most 600 quads are examined per call; the loop stops at the first quad young
            // enough, because newer quads follow it.
            for (int count = 600, i = 0; i < count && !exit;  i++)  // only update 600 values per frame
            {
                if (smokeEnd == smokeStart)
                {
                    exit = true; // no regard for rest needed
                }
                else
                {
                    // The birth frame is read from the low 16 bits of the quad's first vertex; all
                    // four vertices carry the same value.
                    workerUINT = particleVertexPositions[smokeEnd * 4].Time.PackedValue & 65535;
                    int smokePosTime = Convert.ToInt32(workerUINT);
                    int frameDelta;
                    if (referenceFrameIs_NR)
                    {
                        frameDelta = replay.GetFrameAge(replay.Get_Final_With_NormalizedRegion(referenceFrame, false), smokePosTime);
                    }
                    else
                    {
                        frameDelta = replay.GetFrameAge(referenceFrame, smokePosTime);
                    }

                    // Ages that are negative are dropped as well as old ones, so quads stamped
                    // after the reference frame do not linger.
                    if (frameDelta >= smokeTimeDiffTarget || frameDelta < 0)
                    {
                        smokeEnd = smokeEnd + 1;
                        if (smokeEnd >= smokeMax)
                        {
                            smokeEnd = smokeEnd - smokeMax;
                        }
                    }
                    else
                    {
                        exit = true;
                    }
                }
            }
        }

        private void AdjustFireEndPointer(int referenceFrame, bool referenceFrameIs_NR)
        {
            if (fireStart == fireEnd)
            {
                return; // on game start both are at same position
            }

            bool exit = false;

            // Same trimming for fire: capped at 180 quads, then quads 10 or more frames old are
            // dropped.
            if (GetFireParticleAmount(fireStart, fireEnd) > fireMaxCount)
            {
                fireEnd = AdjustFireBufferIndex(fireStart - fireMaxCount);
            }

            for (int count = fireMaxCount, i = 0; i < count && !exit;  i++)
            {
                if (fireEnd == fireStart)
                {
                    exit = true; // no regard for rest needed
                }
                else
                {
                    workerUINT = particleVertexPositions[fireEnd * 4].Time.PackedValue & 65535;
                    int firePosTime = Convert.ToInt32(workerUINT);
                    int frameDelta;
                    if (referenceFrameIs_NR)
                    {
                        frameDelta = replay.GetFrameAge(replay.Get_Final_With_NormalizedRegion(referenceFrame, false), firePosTime);
                    }
                    else
                    {
                        frameDelta = replay.GetFrameAge(referenceFrame, firePosTime);
                    }
                    if (frameDelta >= fireTimeDiffTarget || frameDelta < 0)
                    {
                        fireEnd = fireEnd + 1;
                        if (fireEnd >= fireMax)
                        {
                            fireEnd = fireEnd - fireMaxCount;
                        }
                    }
                    else
                    {
                            exit = true;
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the live smoke range. The byte offset is slot × 4 vertices × 24 bytes, so slot
        /// 10 starts at byte 960.
        /// </summary>
        private void UpdateSmokeVerticesBuffer()
        {
            if (smokeStart > smokeEnd)
            {
                particleVertices.SetData(smokeEnd * 24 * 4, particleVertexPositions, smokeEnd * 4,
                                        (smokeStart - smokeEnd) * 4, 24, SetDataOptions.NoOverwrite);
            }
            else
            {
                // With start not above end, the live range wraps: it is uploaded as [0, start) and
                // [end, 1800). When start equals end, the whole smoke range is uploaded.
                if (smokeStart > 0)
                {
                    particleVertices.SetData(0, particleVertexPositions, 0, smokeStart * 4, 24, SetDataOptions.NoOverwrite);
                }
                if (smokeEnd < smokeMax)
                {
                    particleVertices.SetData(smokeEnd * 24 * 4, particleVertexPositions, smokeEnd * 4,
                                             (smokeMax - smokeEnd) * 4, 24, SetDataOptions.NoOverwrite);
                }
            }
        }

        private void UpdateFireVerticesBuffer()
        {
            // The fire upload mirrors the smoke one, with slot 1800 as the start of the ring.
            if (fireStart > fireEnd)
            {
                particleVertices.SetData(fireEnd * 24 * 4, particleVertexPositions, fireEnd * 4,
                                        (fireStart - fireEnd) * 4, 24, SetDataOptions.NoOverwrite);
            }
            else
            {
                if (fireStart > fireBase)
                {
                    particleVertices.SetData(fireBase * 24 * 4, particleVertexPositions, fireBase * 4,
                                        (fireStart - fireBase) * 4, 24, SetDataOptions.NoOverwrite);
                }
                if (fireEnd < fireMax)
                {
                    particleVertices.SetData(fireEnd * 24 * 4, particleVertexPositions, fireEnd * 4,
                                             (fireMax - fireEnd) * 4, 24, SetDataOptions.NoOverwrite);
                }
            }
        }

        /// <summary>
        /// Searches backward from the slot before smokeStartIndex, over up to maxSearchLength
        /// slots, for a quad stamped with the normalized form of forFrameNumber. It returns the
        /// newest match or −1.
        /// </summary>
        private int FindSmokeParticle(int forFrameNumber, int smokeStartIndex, int maxSearchLength)
        {
            int foundIndex = -1;

            for (int i = 1; i <= maxSearchLength && foundIndex == -1; i++)
            {
                workerUINT = particleVertexPositions[AdjustSmokeBufferIndex(smokeStartIndex - i) * 4].Time.PackedValue & 65535;
                int frameNumber = Convert.ToInt32(workerUINT);
                if (frameNumber == replay.Get_Final_With_NormalizedRegion(forFrameNumber, false))
                {
                    foundIndex = AdjustSmokeBufferIndex(smokeStartIndex - i);
                }
            }

            return foundIndex;
        }

        /// <summary>
        /// Fire version of the backward timestamp search, within the fire ring.
        /// </summary>
        private int FindFireParticle(int forFrameNumber, int fireStartIndex, int maxSearchLength)
        {
            int foundIndex = -1;

            for (int i = 1; i <= maxSearchLength && foundIndex == -1; i++)
            {
                workerUINT = particleVertexPositions[AdjustFireBufferIndex(fireStartIndex - i) * 4].Time.PackedValue & 65535;
                int frameNumber = Convert.ToInt32(workerUINT);
                if (frameNumber == replay.Get_Final_With_NormalizedRegion(forFrameNumber, false))
                {
                    foundIndex = AdjustFireBufferIndex(fireStartIndex - i);
                }
            }

            return foundIndex;
        }

        /// <summary>
        /// Rebuilds the smoke trail for the 300 frames up to the current replay frame. Where
        /// possible it copies quads already in the ring; otherwise it regenerates them from replay
        /// data. Quads are written backward, newest first.
        /// </summary>
        private void RebuildSmokeArray(int frameDelta)
        {
            int frame_NR = replay.currentReplayFrame_NR;
            int smokeCopyPosition = -1;

            // The search window grows with the seek distance: a delta of −5 gives (5 + 1) × 2 = 12
            // slots. The window is capped at 600.
            int maxSearchLength = (Math.Abs(frameDelta) + 1) * 2; // to allow for more particles for same time span
            maxSearchLength = Math.Min(maxSearchLength, 600);

            int particleRebuildCount = 0;
            int particleMaximumRebuildPasses = maxSearchLength;

            // Writing starts 600 slots ahead of smokeStart and runs backward, so the at most 600
            // written quads fill [start, start + 600). The old quads being searched lie behind
            // start and are not overwritten.
            int originalIndex = AdjustSmokeBufferIndex(smokeStart + smokeMax / 3);
            int particleWriteIndex = originalIndex;

            // Frames are walked from the current one back 300 frames, matching the smoke lifetime.
            for (int count = 300, i = 0; i < count; i++)
            {
                int localParticleAmount = replay.GetNumberOfParticlesForFrame(frame_NR);

                // A count above 2 means two quads were recorded for that frame. Any positive count
                // means at least one quad.
                if (localParticleAmount > 0) // could be 2
                {
                    // update altered rebuild logic
                    // we may skip rebuilding some bigger frame chunks due to this
                    if (particleRebuildCount < particleMaximumRebuildPasses)
                    {
                        // The search continues from the previous match, so consecutive older
                        // frames are found further back. Once the regeneration count reaches the
                        // limit, searching stops and the last copy position is kept as it stands.
                        if (smokeCopyPosition < 0)
                            smokeCopyPosition = FindSmokeParticle(frame_NR, smokeStart, maxSearchLength);
                        else
                            smokeCopyPosition = FindSmokeParticle(frame_NR, smokeCopyPosition, maxSearchLength);
                    }

                    // With no match the frame is regenerated from recorded positions, which costs
                    // more than a copy.
                    if (smokeCopyPosition < 0)
                    {
                        particleWriteIndex = AddSmokeParticlesForFrame(frame_NR, particleWriteIndex, false);
                        particleRebuildCount++;
                    }
                    else
                    {
                        // The write index moves back before each copy, mirroring
                        // AddSmokeParticlesForFrame with increaseWritePointer false.
                        particleWriteIndex = AdjustSmokeBufferIndex(particleWriteIndex - 1);
                        CopySmokeParticle(smokeCopyPosition, particleWriteIndex);

                        if (localParticleAmount > 2)
                        {
                            smokeCopyPosition = FindSmokeParticle(frame_NR, smokeCopyPosition, maxSearchLength);
                            if (smokeCopyPosition < 0)
                            {
                                particleWriteIndex = AddSmokeParticlesForFrame(frame_NR, particleWriteIndex, false);
                                particleRebuildCount++;
                            }
                            else
                            {
                                particleWriteIndex = AdjustSmokeBufferIndex(particleWriteIndex - 1);
                                CopySmokeParticle(smokeCopyPosition, particleWriteIndex);
                            }
                        }
                    }
                }

                frame_NR--;
            }

            // The rebuilt ring spans from particleWriteIndex (oldest) up to originalIndex (next
            // write).
            smokeStart = originalIndex;
            smokeEnd = particleWriteIndex;
            UpdateSmokeVerticesBuffer();
        }

        /// <summary>
        /// Fire version of the rebuild: it covers 10 frames, matching the fire lifetime, at 6 quads
        /// each, so writing starts 60 slots ahead of fireStart.
        /// </summary>
        private void RebuildFireArray(int frameDelta)
        {
            int frame_NR = replay.currentReplayFrame_NR;
            int fireCopyPosition = -1;

            // The fire search window is (|delta| + 1) × 2, capped at 60.
            int maxSearchLength = (Math.Abs(frameDelta) + 1) * 2; // to allow for more particles for same time span
            maxSearchLength = Math.Min(maxSearchLength, 60);

            int particleRebuildCount = 0;
            int particleMaximumRebuildPasses = maxSearchLength;

            int originalIndex = AdjustFireBufferIndex(fireStart + fireMaxCount / 3);
            int particleWriteIndex = originalIndex;

            for (int count = 10, i = 0; i < count; i++)
            {
                bool fireState = replay.GetFireStateForFrame(frame_NR);

                if (fireState)
                {
                    // update altered rebuild logic
                    // we may skip rebuilding some bigger frame chunks due to this
                    if (particleRebuildCount < particleMaximumRebuildPasses)
                    {
                        if (fireCopyPosition < 0)
                            fireCopyPosition = FindFireParticle(frame_NR, fireStart, maxSearchLength);
                        else
                            fireCopyPosition = FindFireParticle(frame_NR, fireCopyPosition, maxSearchLength);
                    }
                    
                    // A match copies six consecutive quads backward from the found one, because
                    // AddFire writes six quads per frame.
                    if (fireCopyPosition < 0)
                    {
                        particleWriteIndex = AddFireParticlesForFrame(frame_NR, particleWriteIndex, false);
                        particleRebuildCount++;
                    }
                    else
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            particleWriteIndex = AdjustFireBufferIndex(particleWriteIndex - 1);
                            CopyFireParticle(fireCopyPosition, particleWriteIndex);
                            
                            fireCopyPosition = AdjustFireBufferIndex(fireCopyPosition - 1);
                        }
                    }
                }

                frame_NR--;
            }

            fireStart = originalIndex;
            fireEnd = particleWriteIndex;
            UpdateFireVerticesBuffer();
        }

        /// <summary>
        /// Regenerates the smoke quads for one recorded frame from replay data (quad count, fire
        /// state, speed and positions). It moves the write pointer once per quad, forward or
        /// backward, and returns the last slot written, or the unchanged pointer when the frame has
        /// no smoke.
        /// </summary>
        private int AddSmokeParticlesForFrame(int frameNumber, int currentWritePointer, bool increaseWritePointer)
        {
            int smokeAmount = replay.GetNumberOfParticlesForFrame(frameNumber);
            bool isFire = replay.GetFireStateForFrame(frameNumber);
            float speed = replay.GetSpeedForFrame(frameNumber);
            float inverseSpeed = MathHelper.Clamp(speed / 50f, 0, 1); // max clamp value ~ 180 km/h

            debugSmokeParticles = smokeAmount;

            // Replayed smoke uses fixed alphas, 95 or 20 under fire, rather than the random ones
            // used at recording time.
            int alpha = 95;
            if (isFire)
            {
                alpha = 20;
            }

            if (smokeAmount > 0)
            {
                if (increaseWritePointer)
                {
                    currentWritePointer = AdjustSmokeBufferIndex(currentWritePointer + 1);
                }
                else
                {
                    currentWritePointer = AdjustSmokeBufferIndex(currentWritePointer - 1);
                }
                Vector3 planePosition = replay.GetPositionForFrame(frameNumber, false);
                // The trail direction comes from the previous frame's recorded position, because
                // there is no live lookAt during replay.
                Vector3 oldPlanePosition = replay.GetPositionForFrame(frameNumber - 1, false);

                Pos1D = planePosition;
                Pos2D = oldPlanePosition;

                Vector3 sd = planePosition - oldPlanePosition;
                Vector3 sdn = sd;
                if (sdn.Length() < 0.01f)
                {
                    sdn = Vector3.UnitX;
                }
                sdn.Normalize();

                // The second quad goes at the midpoint between this frame's and the previous
                // frame's position.
                oldPlanePosition = planePosition + (oldPlanePosition - planePosition) / 2;

                // Without fire both quads shift one unit back along the motion; with fire they
                // shift inverseSpeed units back.
                if (!isFire) inverseSpeed = 1f;
                Vector3 shift = inverseSpeed * -sdn;

                planePosition += shift;
                oldPlanePosition += shift;

                // The scatter axes follow the recorded motion direction, or +X when the aircraft
                // barely moved.
                vR = Vector3.Normalize(Vector3.Cross(sdn, Vector3.Up));
                vU = Vector3.Normalize(Vector3.Cross(sdn, vR));

                smokeDeltaR1 = random.Next(100) - 50;
                smokeDeltaU1 = random.Next(100) - 50;
                planePosition += vR * 0.003f * Convert.ToSingle(smokeDeltaR1);
                planePosition += vU * 0.003f * Convert.ToSingle(smokeDeltaU1);
                smokeRotation1 = random.Next(100);

                for (int i = 0; i < 4; i++)
                {
                    particleVertexPositions[currentWritePointer * 4 + i].Position = planePosition;
                    workerUINT = Convert.ToUInt32(replay.Get_Final_With_NormalizedRegion(frameNumber, false));

                    particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue = 0;
                    particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue |= workerUINT;

                    // Same Time packing as AddSmoke, using the recorded speed of that frame.
                    workerUINT = Convert.ToUInt32((1 - MathHelper.Clamp(speed / 50f, 0, 1))* 1000);
                    workerUINT = workerUINT << 16;
                    particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue &= 65535;
                    particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue |= workerUINT; // inverseSpeed;

                    workerUINT = Convert.ToUInt32(smokeRotation1);
                    workerUINT = workerUINT << 16;
                    particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue &= 4278255615;
                    particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue |= workerUINT; // smokeRotation;

                    workerUINT = Convert.ToUInt32(alpha);
                    workerUINT = workerUINT << 24;
                    particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue &= 16777215;
                    particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue |= workerUINT; // alpha;
                }

                // A second quad is written only when more than 2 was recorded for the frame,
                // matching the rebuild's check.
                if (smokeAmount > 2)
                {
                    if (increaseWritePointer)
                    {
                        currentWritePointer = AdjustSmokeBufferIndex(currentWritePointer + 1);
                    }
                    else
                    {
                        currentWritePointer = AdjustSmokeBufferIndex(currentWritePointer - 1);
                    }

                    smokeDeltaR2 = random.Next(100) - 50;
                    smokeDeltaU2 = random.Next(100) - 50;
                    oldPlanePosition += vR * 0.003f * Convert.ToSingle(smokeDeltaR2);
                    oldPlanePosition += vU * 0.003f * Convert.ToSingle(smokeDeltaU2);
                    smokeRotation2 = random.Next(100);

                    for (int i = 0; i < 4; i++)
                    {
                        particleVertexPositions[currentWritePointer * 4 + i].Position = oldPlanePosition;
                        workerUINT = Convert.ToUInt32(replay.Get_Final_With_NormalizedRegion(frameNumber, false));

                        particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue = 0;
                        particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue |= workerUINT;

                        workerUINT = Convert.ToUInt32((1 - MathHelper.Clamp(speed / 50f, 0, 1)) * 1000);
                        workerUINT = workerUINT << 16;
                        particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue &= 65535;
                        particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue |= workerUINT; // inverseSpeed;

                        workerUINT = Convert.ToUInt32(smokeRotation2);
                        workerUINT = workerUINT << 16;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue &= 4278255615;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue |= workerUINT; // smokeRotation;

                        workerUINT = Convert.ToUInt32(alpha);
                        workerUINT = workerUINT << 24;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue &= 16777215;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue |= workerUINT; // alpha;
                    }
                }
            }

            return currentWritePointer;
        }

        /// <summary>
        /// Regenerates six fire quads for a recorded frame with fire on; otherwise it returns the
        /// pointer unchanged. The pointer moves before each of the six quads.
        /// </summary>
        private int AddFireParticlesForFrame(int frameNumber, int currentWritePointer, bool increaseWritePointer)
        {
            bool isFire = replay.GetFireStateForFrame(frameNumber);

            if (isFire)
            {
                Vector3 planePosition = replay.GetPositionForFrame(frameNumber, false);

                DeltaX = random.Next(100) - 50;
                DeltaY = random.Next(100) - 50;
                DeltaZ = random.Next(100) - 50;

                // The centre gets a fresh random scatter, so replayed fire does not reproduce the
                // recorded jitter exactly.
                planePosition.X += 0.003f * Convert.ToSingle(DeltaX);
                planePosition.Y += 0.003f * Convert.ToSingle(DeltaY);
                planePosition.Z += 0.003f * Convert.ToSingle(DeltaZ);

                FireRotation = random.Next(50) + 50;

                for (int j = 0; j < 6; j++)
                {
                    if (increaseWritePointer)
                    {
                        currentWritePointer = AdjustFireBufferIndex(currentWritePointer + 1);
                    }
                    else
                    {
                        currentWritePointer = AdjustFireBufferIndex(currentWritePointer - 1);
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        particleVertexPositions[currentWritePointer * 4 + i].Position = planePosition;
                        workerUINT = Convert.ToUInt32(replay.Get_Final_With_NormalizedRegion(frameNumber, false));

                        particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue = 0;
                        particleVertexPositions[currentWritePointer * 4 + i].Time.PackedValue |= workerUINT;

                        workerUINT = Convert.ToUInt32(FireRotation);
                        workerUINT = workerUINT << 16;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue &= 4278255615;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue |= workerUINT; // smokeRotation;

                        workerUINT = Convert.ToUInt32(100);
                        workerUINT = workerUINT << 24;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue &= 16777215;
                        particleVertexPositions[currentWritePointer * 4 + i].Corner.PackedValue |= workerUINT; // alpha;
                    }
                }
            }

            return currentWritePointer;
        }

        /// <summary>
        /// Copies the position and packed time and corner data of all four vertices; the corner X/Y
        /// pattern is the same in every slot, so the copy keeps the quad shape.
        /// </summary>
        private void CopySmokeParticle(int posSource, int posTarget)
        {
            for (int i = 0; i < 4; i++)
            {
                particleVertexPositions[posTarget * 4 + i].Position = particleVertexPositions[posSource * 4 + i].Position;
                particleVertexPositions[posTarget * 4 + i].Time.PackedValue = particleVertexPositions[posSource * 4 + i].Time.PackedValue;
                particleVertexPositions[posTarget * 4 + i].Corner.PackedValue = particleVertexPositions[posSource * 4 + i].Corner.PackedValue;
            }
        }

        private void CopyFireParticle(int posSource, int posTarget)
        {
            for (int i = 0; i < 4; i++)
            {
                particleVertexPositions[posTarget * 4 + i].Position = particleVertexPositions[posSource * 4 + i].Position;
                particleVertexPositions[posTarget * 4 + i].Time.PackedValue = particleVertexPositions[posSource * 4 + i].Time.PackedValue;
                particleVertexPositions[posTarget * 4 + i].Corner.PackedValue = particleVertexPositions[posSource * 4 + i].Corner.PackedValue;
            }
        }

        /// <summary>
        /// Draws the smoke and fire quads with the Smoke technique. The depth buffer is read but
        /// not written, so the sprites do not hide each other.
        /// </summary>
        public override void Draw(Camera camera, RasterizerState rasterizer, Vector3 sunPosition, bool CoarseShadowOnly,
                                  bool fineShadow, bool insideAircraft, float planeVisibility, bool useCurrentReplayFrame)
        {
            device.SetVertexBuffer(particleVertices);
            device.Indices = indexBuffer;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = rasterizer;

            objectEffect.CurrentTechnique = objectEffect.Techniques["Smoke"];
            objectEffect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition, 0));
            objectEffect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition, 0));
            objectEffect.Parameters["ModelViewProj"].SetValue(camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            objectEffect.Parameters["Proj"].SetValue(camera.cameraProjectionMatrix);
            objectEffect.Parameters["ViewportScale"].SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
            objectEffect.Parameters["rotation"].SetValue(0);
            objectEffect.Parameters["debug"].SetValue(debug);
            // In replay the shader time is the normalized current frame. Otherwise it is
            // currentFrame − 1, wrapped, which is the frame new particles were stamped with, so
            // their age starts at 0.
            if (useCurrentReplayFrame)
            {
                objectEffect.Parameters["time"].SetValue(replay.Get_Final_With_NormalizedRegion(replay.currentReplayFrame_NR, false));
            }
            else
            {
                int theFrame = replay.currentFrame - 1;
                if (theFrame < 0) theFrame += replay.GetLength_Normalized();
                objectEffect.Parameters["time"].SetValue(theFrame);  // eliminates one frame of delay - looks smoother in doing so
            }
            objectEffect.Parameters["timeStart"].SetValue(replay.currentStart);
            objectEffect.Parameters["smokeDirection"].SetValue(new Vector3(1f, 1f, -1f));

            // When the camera is outside and looking from the rear (CamActualY beyond ±90), smoke
            // is drawn before fire; in other views fire is drawn first.
            if (camera.cameraMode != FlightAdventure2.CameraMode.InsideAircraft && // inside view
                (camera.CamActualY < -90 || camera.CamActualY > 90)) // behind aircraft to rear
            {
                DrawSmoke();
                DrawFire();
            }
            else
            {
                DrawFire();
                DrawSmoke();
            }
        }

        /// <summary>
        /// Draws the live fire quads additively, with a lifetime of 10 frames.
        /// </summary>
        private void DrawFire()
        {
            objectEffect.Parameters["SpriteTexture"].SetValue(fireTexture);
            objectEffect.Parameters["maxAge"].SetValue(10);
            // Sprite size grows with speed: 0.3 at standstill and 0.8 at speed 200.
            objectEffect.Parameters["size"].SetValue(0.3f + speed / 200f * 0.5f);
            objectEffect.Parameters["fire"].SetValue(new Vector2(1f, 0.3f));

            device.BlendState = BlendState.Additive;

            objectEffect.CurrentTechnique.Passes[0].Apply();

            // Each slot is 4 vertices, 6 indices and 2 triangles. For example, end 1810 and start
            // 1830 draws vertices 7240..7319 from index 10860 as 40 triangles.
            if (fireStart > fireEnd)
            {
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, fireEnd * 4, (fireStart - fireEnd) * 4,
                                     fireEnd * 6, (fireStart - fireEnd) * 2);
            }
            else if (fireStart != fireEnd)
            {
                // A wrapped fire range is drawn as [1800, start) and [end, 1980). Equal indices
                // draw nothing.
                if (fireStart > fireBase)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, fireBase * 4, (fireStart - fireBase) * 4,
                                                 fireBase * 6, (fireStart - fireBase) * 2);
                }
                if (fireEnd < fireMax)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, fireEnd * 4, (fireMax - fireEnd) * 4,
                                                 fireEnd * 6, (fireMax - fireEnd) * 2);
                }
            }
        }

        /// <summary>
        /// Draws the live smoke quads with normal alpha blending and a lifetime of 300 frames;
        /// under fire they are bigger (2.5 instead of 1.8) and tinted.
        /// </summary>
        private void DrawSmoke()
        {
            objectEffect.Parameters["SpriteTexture"].SetValue(smokeTexture);
            objectEffect.Parameters["maxAge"].SetValue(300);
            if (fire)
            {
                objectEffect.Parameters["fire"].SetValue(new Vector2(0f, 0.3f));
                objectEffect.Parameters["size"].SetValue(2.5f);
            }
            else
            {
                objectEffect.Parameters["fire"].SetValue(new Vector2(0f, 0f));
                objectEffect.Parameters["size"].SetValue(1.8f);
            }

            device.BlendState = BlendState.NonPremultiplied;

            objectEffect.CurrentTechnique.Passes[0].Apply();

            // A wrapped smoke range is drawn as [0, start) and [end, 1800). Equal indices draw
            // nothing.
            if (smokeStart > smokeEnd)
            {
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, smokeEnd * 4, (smokeStart - smokeEnd) * 4,
                                     smokeEnd * 6, (smokeStart - smokeEnd) * 2);
            }
            else if (smokeEnd != smokeStart)
            {
                if (smokeStart > 0)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, smokeStart * 4,
                                                 0, smokeStart * 2);
                }
                if (smokeEnd < smokeMax)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, smokeEnd * 4, (smokeMax - smokeEnd) * 4,
                                                 smokeEnd * 6, (smokeMax - smokeEnd) * 2);
                }
            }
        }

        /// <summary>
        /// Marks every structural element of the physics model as undamaged.
        /// </summary>
        public override void ResetPhysicsBoolArray()
        {
            for (int i = 0; i < physics.DamagedStructurElements.Length; i++)
            {
                physics.DamagedStructurElements[i] = false;
            }
        }

        /// <summary>
        /// Builds a fresh physics model and places the aircraft at its start position. It also
        /// empties the smoke and fire rings and stops any gear animation.
        /// </summary>
        public override void ResetPhysics(ref UserSettings settings, bool multiplayerActive, bool multiplayerPos0, bool fullPhysicsInitialization, 
                                          bool useRaceStartPosition, PlaneStartPositions raceStartPosition, ResetPhysicsOrigin origin)
        {
            lastResetOrigin2 = lastResetOrigin;
            lastResetOrigin = origin;

            physicsTicks = 0;
            // Setting end to start empties both rings without clearing vertex data.
            smokeEnd = smokeStart;
            fireEnd = fireStart;

            gearMoving = false;

            physics = new ObroNex.Aircraft1();

            // The texture bytes are read only once; later resets reuse physicsData.
            if (!initialized)
            {
                physicsData = GetTextureBytes(VDData);
                initialized = true;
            }

            physics.Init(ref physicsData, 0);

            Quaternion po; po = new Quaternion();
            Vector3 pu = Vector3.Zero;
            // PositionAircraft supplies the start position in display units (scaled by 10 here).
            // Power, flaps, trim, the initial velocity pu and the orientation po come back through
            // its ref and out parameters.
            Vector3 p = PositionAircraft(multiplayerActive, multiplayerPos0, ref settings, ref powerPercentage,
                                         ref flaps, ref trim, ref pu, out po, useRaceStartPosition, raceStartPosition) * 10f;
            
            physics.InitializeSimulation(pu, Vector3.Zero, p, po);

            // A NaN position or orientation after initialisation is replaced by the last good
            // value from an earlier reset.
            if (float.IsNaN(physics.Position_wd.X))
            {
                physics.Position_wd = lastKnownGoodPosition;
            }
            else
            {
                lastKnownGoodPosition = physics.Position_wd;
            }

            if (float.IsNaN(physics.PECAircraft.qOrientation_pe2wd.X))
            {
                physics.PECAircraft.qOrientation_pe2wd = lastKnownGoodOrientation;
            }
            else
            {
                lastKnownGoodOrientation = physics.PECAircraft.qOrientation_pe2wd;
            }
            
            // Initial flaps, trim and thrust go into physics directly, because no SetUpPhysics
            // call has run yet.
            physics.FlapsDeflection = -flaps;
            physics.ElevatorDeflection = 0f;
            planeThrustVector.X = powerPercentage * physics.ThrustMax_ac.X;
            physics.Thrust_ac = planeThrustVector;
            physics.Trim = trim;

            // UpdateGeneral uses this copy of the centre of gravity to rotate the pilot's head
            // position.
            centerOfGravity = physics.CoG_ac;
            physics.ElevatorDeflection = 0f;
        }
    }
}
