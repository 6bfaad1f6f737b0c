/*
 * Builds the view and projection matrices and a bounding frustum for three kinds of camera: an
 * orthographic top-down map view, an orthographic light view from the sun toward the aircraft, and
 * the main perspective camera. Each frame, Update reads the gamepad and cycles camera modes on Y.
 * It maps the mode onto the follow, static, stable-horizon and inside flags, then turns stick
 * input into either orbit angles (AircraftY, AircraftZ) or free-camera yaw, pitch and position
 * offsets. UpdateCameraPosition then copies the aircraft pose, runs the damped spring in
 * CalculateCamPosition, clamps the result to world bounds and terrain, and rebuilds the view and
 * frustum. Init or InitMapCam must run first, because they store the GraphicsDevice whose aspect
 * ratio later projections use, and Init creates the frustum that UpdateViewMatrix writes to.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    /// <summary>
    /// Camera state is kept in public fields that callers read and write directly. The mode flags
    /// are derived from cameraMode inside Update, and the CamActual and CamSpeed fields carry
    /// spring state from one frame to the next, so the same instance has to be reused every frame.
    /// </summary>
    public class Camera
    {
        // Camera modes: uodated in Update()
        public CameraMode cameraMode;

        // Local Update Variables
        private GraphicsDevice device = null;
        /// <summary>
        /// Scales both free-camera translation and the shoulder-button height step. InitMapCam
        /// raises it to 10 when testing is enabled.
        /// </summary>
        public float cameraSpeed = 1f; // Connected to the arrow keys/pad
        public bool cameraSpeedSlow = false;
        /// <summary>
        /// Reset to 0 at the start of every Update. In free mode the shoulder buttons set it to
        /// ±0.2 * cameraSpeed, and it becomes the Y (up) component passed to AddToPosition.
        /// </summary>
        private float heightAdjust = 0f;
        /// <summary>
        /// Set to true by CalculateCamPosition whenever the camera had to be lifted onto terrain.
        /// While it is true, Update stops copying AircraftZ into cameraValidAircraftZ.
        /// </summary>
        public bool cameraGroundContact = false;

        /// <summary>
        /// followAircraft selects the spring orbit (true) or the free camera (false).
        /// followAircraftStatic makes stick input accumulate into the orbit angles instead of
        /// setting them directly.
        /// </summary>
        public bool followAircraft = false;
        public bool followAircraftStatic = false; // Static camera behind aircraft
        /// <summary>
        /// followAircraftStableHor flattens aircraftDirection onto the XZ plane before the orbit is
        /// computed. insideAircraft puts the camera at the pilot head and uses the head vectors.
        /// </summary>
        public bool followAircraftStableHor = false;
        public bool insideAircraft = false;

        /// <summary>
        /// Toggled by a single B press in free mode. When true, free-camera orientation is aimed at
        /// the point chosen by currentLookAtTarget instead of being steered by yaw and pitch.
        /// </summary>
        public bool freeCamLookAtAircraft = false;
        /// <summary>
        /// A right press moves the target forward through MyAircraft, OpponentAircraft, Center; a
        /// left press moves it backward. The target falls back to MyAircraft whenever the opponent
        /// is not visible.
        /// </summary>
        public FreeCamLookAtTarget currentLookAtTarget = FreeCamLookAtTarget.MyAircraft;

        // Update from Aircraft position
        public Vector3 aircraftPosition = Vector3.Zero;
        public Vector3 aircraftDirection = Vector3.UnitX;
        /// <summary>
        /// Target orbit distance that the spring value CamActualDist follows. Update caps it at 100
        /// when it grows, and CalculateCamPosition raises anything below 1 up to 1.
        /// </summary>
        public float aircraftDistance = 2f;
        /// <summary>
        /// Orbit yaw (AircraftY) and pitch (AircraftZ) in degrees. In static modes they accumulate
        /// stick input, with yaw wrapped to ±180 and pitch clamped to ±88. In dynamic modes they
        /// are overwritten from the stick every frame.
        /// </summary>
        public float AircraftY = 0f;           // left-right
        public float AircraftZ = 0f;           // up-down
        /// <summary>
        /// The head vectors are copied from the aircraft in each UpdateCameraPosition call. When
        /// the camera is inside the aircraft, CalculateCamPosition then rotates them by the spring
        /// angles before CalcViewMatrix reads them.
        /// </summary>
        public Vector3 headPosition = new Vector3();
        public Vector3 headLookAt = new Vector3();
        public Vector3 headUp = new Vector3();
        public Vector3 headRight = new Vector3();

        // Camera needed variables
        public Vector3 cameraPosition = new Vector3(5408, 50, -3650);
        /// <summary>
        /// Offset in the camera's own axes: X along right, Y along up, Z along the view direction.
        /// AddToPosition overwrites it and CalculatePositionForFreeCam applies it.
        /// </summary>
        private Vector3 cameraPositionAdd = new Vector3(0, 0, 0);
        /// <summary>
        /// Look-at point used by direct look-at views (shadow and demo) and by the map view.
        /// Outside follow mode resets it to the aircraft center.
        /// </summary>
        public Vector3 cameraLookAt = new Vector3(0, -0.25f, -1);
        public Vector3 cameraLookAtPoint = new Vector3(0, -0.25f, -1);
        /// <summary>
        /// Unit view direction. Free mode steers it, follow mode writes the spring direction into
        /// it, and PrepareShadow reads it from the main camera instance.
        /// </summary>
        public Vector3 cameraLookAtDirection = new Vector3(0, -0.25f, -1); // Direction of sight
        public Vector3 cameraRight = new Vector3();
        public Vector3 cameraUp = new Vector3(0, 1, 0);
        public Matrix cameraProjectionMatrix;
        public Matrix cameraViewMatrix;
        /// <summary>
        /// Degrees. Update uses SetYaw and SetPitch with the current stick deflection, so these act
        /// as per-frame increments that CalculateOrientationForFreeCam applies to the current
        /// direction, not as absolute angles.
        /// </summary>
        public float yaw = 0f;
        public float pitch = 0f;
        public float roll = 0f;
        /// <summary>
        /// Width and height, in world units, of the square orthographic light projection. Init sets
        /// it to 5 and SetShadowLevel changes it.
        /// </summary>
        public float orthoSize = 1f;
        /// <summary>
        /// Degrees subtracted from the 45 degree field of view when free-cam orientation is aimed
        /// at a target. The D-pad keeps it between 0 and 25, so the field of view ranges from 45
        /// down to 20 degrees.
        /// </summary>
        public float zoom = 0f;

        // Moving at a spring, which might have overshoot and damping
        // CamActual is the value we use for setting the camera position
        // camSpringForce a value between 0 .. 1 (very soft .. fixed link)
        // camDamping a value between 0 .. 1 (0: no damping .. 1: no overshot)
        public float CamActualY = 0f;
        public float CamActualZ = 0f;
        /// <summary>
        /// Starts at 2, the same as aircraftDistance, so the distance spring begins at rest.
        /// </summary>
        private float CamActualDist = 2f;
        private float CamAccelerationY = 0f;
        private float CamAccelerationZ = 0f;
        private float CamAccelerationDist = 0f;
        private float CamSpeedY = 0f;
        private float CamSpeedZ = 0f;
        private float CamSpeedDist = 0f;
        /// <summary>
        /// One spring step per call, with no elapsed-time factor: accel = (target - actual) * 0.25,
        /// speed = (speed + accel) * 0.3, actual += speed. For a target jump of 10 from rest,
        /// actual goes 0.75, then 1.66875. Raising camDamping toward 1 keeps more speed from step
        /// to step.
        /// </summary>
        private float camSpringForce = 0.25f;
        private float camDamping = 0.3f;
        /// <summary>
        /// Computed in PrepareShadow and passed as the right vector to CalcViewMatrix.
        /// </summary>
        private Vector3 SunRightVector = Vector3.UnitX;
        /// <summary>
        /// Scratch results written by the direct look-at branch of CalcViewMatrix.
        /// </summary>
        private Vector3 vLookAtDirection = Vector3.Zero;
        private Vector3 vOrtoCameraUp = Vector3.Zero;

        // Frustrum culling
        private BoundingFrustum frustrum;
        /// <summary>
        /// Stored by Init. CalcViewMatrix samples its camera heights when the camera sits inside
        /// the aircraft.
        /// </summary>
        public Terrain terrain;

        // Special treatment for analog input and aircraft position setting
        public bool SettingPilotPositionActive = false;
        /// <summary>
        /// While either setting flag is active, Y does not cycle modes. SettingReplayRegionActive
        /// also blocks changing the follow distance with shoulder+B.
        /// </summary>
        public bool SettingReplayRegionActive = false;
        private float restoreAircraftY;
        private float restoreAircraftZ;
        /// <summary>
        /// Last AircraftZ seen while the camera was clear of terrain. CalculateCamPosition writes
        /// it back into AircraftZ on ground contact, so static-mode pitch input cannot keep driving
        /// the orbit into the ground.
        /// </summary>
        private float cameraValidAircraftZ = 0;
        /// <summary>
        /// Starts as Free while the constructor picks a follow mode, so the first Update that
        /// reaches the mode check sees a change and applies that mode's flag set.
        /// </summary>
        private CameraMode previousMode = CameraMode.Free;

        // This is for height proof of trees (in trees.cs, AddInstances())
        public Vector3 aircraftVectorCockpit;
        /// <summary>
        /// Cleared at the start of every Update and set only in the track-selection demo view.
        /// </summary>
        public bool forceTreeUpright = false;

        // Variables for Replay
        private bool doRestore = true;
        private bool restoreDone = false;

        // Temporary variables
        private Vector3 cameraCenter = Vector3.Zero;

        public Camera()
        {
            // The follow flags stay false until InitMainCamParameters or the first Update applies
            // them for this mode.
            cameraMode = CameraMode.FollowAircraftStaticCamStableHorizon;
        }

        /// <summary>
        /// Top-down map camera placed 5 units up. The 1280 x 720 orthographic projection with near
        /// -1000 and far 1000 keeps geometry on both sides of the camera plane visible. This method
        /// does not create the frustum.
        /// </summary>
        public void InitMapCam(GraphicsDevice dev, bool testingEnabled)
        {
            device = dev;
            cameraPosition = new Vector3(0f, 5f, 0f);
            CalcViewMatrixForMap();
            cameraProjectionMatrix = Matrix.CreateOrthographic(1280f, 720f, -1000f, 1000f);
            if (testingEnabled)
            {
                cameraSpeed = 10;
            }
        }

        /// <summary>
        /// Perspective cameras get a 45 degree field of view with clip planes 0.1 to 5500.
        /// Otherwise a 5 x 5 orthographic light projection covering depths 5000 to 15000 is built.
        /// Must run before Update, which needs device, terrain and the frustum.
        /// </summary>
        public void Init(GraphicsDevice dev, bool perspective, Terrain terr)
        {
            terrain = terr;
            device = dev;
            // Orthographic (light) cameras build the view directly from cameraLookAt. Perspective
            // cameras go through the follow and free branches, which use the flag values current
            // at this point.
            CalcViewMatrix(!perspective, false, Vector3.Up);
            if (perspective)
            {
                cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f), device.Viewport.AspectRatio,
                    0.1f, 5500.0f);
            }
            else
            {
                orthoSize = 5.0f;
                cameraProjectionMatrix = Matrix.CreateOrthographic(orthoSize, orthoSize, 5000, 15000);
            }
            // Allocated once here. UpdateViewMatrix later only replaces its Matrix.
            frustrum = new BoundingFrustum(cameraViewMatrix * cameraProjectionMatrix);
        }

        // ------------------------------------------------------
        public void InitMainCamParameters(HUD hud, UserSettings settings)
        {
            // Sets the same flag combination that Update's mode switch applies for this mode, so
            // the camera is ready without waiting for a mode change.
            cameraMode = CameraMode.FollowAircraftStaticCamStableHorizon;

            // Shall be reset when changed into next mode
            ResetZoom();

            zoom = 0f;
            // Passing true selects the instrument placement that Update uses for every mode except
            // InsideAircraft.
            hud.SetInstrumentPosition(true, settings);
            freeCamLookAtAircraft = false;
            followAircraft = true;
            followAircraftStatic = true;
            followAircraftStableHor = true;
            insideAircraft = false;
        }

        // ------------------------------------------------------
        public void SetShadowLevel(int level)
        {
            // Level 1 gives 1.2 world units, level 2 gives 20, level 3 gives 100. Any other level
            // keeps the previous orthoSize but still rebuilds the projection.
            switch (level)
            {
                case 1: orthoSize = 1.2f; break;
                case 2: orthoSize = 20.0f; break;
                case 3: orthoSize = 100.0f; break;
            }
            cameraProjectionMatrix = Matrix.CreateOrthographic(orthoSize, orthoSize, 5000, 15000);
        }
        // ------------------------------------------------------

        public void PrepareShadow(Terrain terrain, AircraftObject aircraft, Camera camera)
        {
            // The Light WorldViewProjection Matrix:
            cameraPosition = terrain.sunPosition;
            // Meant for a separate light camera instance: it is placed at the sun and aimed at the
            // aircraft center. The right vector comes from the main camera's view direction
            // crossed with Up.
            cameraLookAt = aircraft.AirplaneGlobalCenter;

            SunRightVector = Vector3.Cross(camera.cameraLookAtDirection, Vector3.Up);
            SunRightVector.Normalize();
            // The direct look-at branch builds the view with UnitY as up, so SunRightVector only
            // feeds the vOrtoCameraUp computation.
            UpdateViewMatrix(true, true, SunRightVector);
        }
        /// <summary>
        /// UnitX as the up vector makes world +X point up on the map screen, which matches the axis
        /// swap in SetMapCam.
        /// </summary>
        public void CalcViewMatrixForMap()
        {
            // Starting position handled via mapCamPos.X and mapCamPos.Z
            cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.UnitX);
        }

        // ------------------------------------------------------
        // CalcViewMatrix():
        private void CalcViewMatrix(bool directLookAt, bool freeCam, Vector3 vOrtoCameraRight)
        {
            // Direct mode looks from cameraPosition at cameraLookAt and ignores the mode flags.
            // The demo view and the light camera use this branch.
            if (directLookAt)
            {
                vLookAtDirection = cameraLookAt - cameraPosition;
                vLookAtDirection.Normalize();
                vOrtoCameraUp = Vector3.Cross(vOrtoCameraRight, vLookAtDirection);
                cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.UnitY);
            }
            else
            {
                if (followAircraft)
                {
                    if (insideAircraft)
                    {
                        // Nine height samples are taken: the center, four diagonals at ±0.5 and
                        // four axis points at ±0.7. The head is raised to 0.14 above the highest
                        // one. Example: a maximum height of 10.0 and a head Y of 10.05 give a
                        // camera Y of 10.14.
                        cameraPosition = headPosition;

                        // Check if in ground depending on current camera position. Take same as used for actor max height
                        float terrainMax = terrain.GetCameraHeight(cameraPosition.X, cameraPosition.Z);
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X - 0.5f, cameraPosition.Z - 0.5f));
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X - 0.5f, cameraPosition.Z + 0.5f));
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X + 0.5f, cameraPosition.Z - 0.5f));
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X + 0.5f, cameraPosition.Z + 0.5f));
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X - 0.7f, cameraPosition.Z));
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X, cameraPosition.Z + 0.7f));
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X + 0.7f, cameraPosition.Z));
                        terrainMax = Math.Max(terrainMax, terrain.GetCameraHeight(cameraPosition.X, cameraPosition.Z - 0.7f));
                        if (cameraPosition.Y < 0.14f + terrainMax)
                        {
                            cameraPosition.Y = 0.14f + terrainMax;
                        }

                        // Uses the head vectors already rotated by the spring angles in
                        // CalculateCamPosition. Because headUp is the up vector, the horizon tilts
                        // with the aircraft in this view.
                        cameraLookAtDirection = headLookAt;
                        cameraRight = headRight;
                        cameraUp = headUp;
                        cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraPosition + headLookAt, headUp);
                    }
                    else
                    {
                        // Outside views always use world up and aim at the aircraft center, so the
                        // horizon stays level even in modes without StableHorizon.
                        cameraUp = Vector3.UnitY;
                        cameraRight = Vector3.Normalize(Vector3.Cross(headLookAt, headUp));
                        cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraCenter, Vector3.UnitY);
                    }
                }
                else
                {
                    // When the view is within about 2.6 degrees of vertical (|dot| > 0.999), UnitY
                    // is nearly parallel to the view, so UnitX becomes the up vector for
                    // CreateLookAt.
                    cameraUp = Vector3.UnitY;
                    float dotproduct = Vector3.Dot(cameraUp, cameraLookAtDirection);
                    if ((dotproduct > 0.999f) || (dotproduct < -0.999f))
                    {
                        cameraUp = Vector3.UnitX;
                    }
                    // Aims at a point one unit ahead along the direction, so only the direction
                    // matters, not the stored cameraLookAt.
                    cameraLookAtPoint = cameraPosition + cameraLookAtDirection;
                    cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAtPoint, cameraUp);
                }
            }
        }

        /// <summary>
        /// Overwrites rather than accumulates, so only the last call before
        /// CalculatePositionForFreeCam takes effect.
        /// </summary>
        public void AddToPosition(float x, float y, float z)
        {
            cameraPositionAdd.X = x;
            cameraPositionAdd.Y = y;
            cameraPositionAdd.Z = z;
        }

        /// <summary>
        /// Example: position (4096, y, 1000) becomes Z = -1000, then halving gives (2048, y/2,
        /// -500), then X - 2048 gives (0, y/2, -500). The camera ends at X = -500, Z = 0, and its
        /// height is left unchanged.
        /// </summary>
        public void SetMapCam(Vector3 position)
        {
            // (x, -y, z) is the Real World coordinate of the map point that the pilot who is sat in his aircraft with position 'position'
            // Transform it to DX coordinates where (-Z, Y, X)
            position.Z = 0f - position.Z;
            position /= 2f; // # In sim, mapRowStep, mapColumnStep = 2 * terrain.step;
            position.X -= 2048f; // # Real: terrainMap_sizeX / 2f * mapRowStep

            // because axis are swapped:
            cameraPosition.X = position.Z;
            // Position and look-at get the same X and Z, so the view stays straight down after the
            // move.
            cameraPosition.Z = position.X;
            cameraLookAt.X = position.Z;
            cameraLookAt.Z = position.X;
            CalcViewMatrixForMap();
        }

        /// <summary>
        /// Shifts position and look-at point by the same delta, so the map pans without changing
        /// the view direction.
        /// </summary>
        public void MoveMapCam(float x, float y, float z)
        {
            cameraPosition.X += x;
            cameraPosition.Y += y;
            cameraPosition.Z += z;
            cameraLookAt.X += x;
            cameraLookAt.Y += y;
            cameraLookAt.Z += z;
            CalcViewMatrixForMap();
        }

        /// <summary>
        /// Moves the camera in its own tilted basis, so the Y offset follows cameraUp, not world Y.
        /// Example: an offset of (0, 0, 2) with direction (0, 0, -1) moves the camera 2 units
        /// toward -Z.
        /// </summary>
        public void CalculatePositionForFreeCam()
        {
            // Contributions of add into 3d direction
            cameraPosition = cameraPosition + cameraRight * cameraPositionAdd.X + cameraUp * cameraPositionAdd.Y + cameraLookAtDirection * cameraPositionAdd.Z;
        }

        /// <summary>
        /// Returns false for "up" once the camera is within about 25.8 degrees of directly above
        /// the aircraft (dot &gt; 0.9), and for "down" within the same angle below it. When the
        /// camera coincides with the aircraft, Normalize yields NaN, both comparisons are false,
        /// and the result is true.
        /// </summary>
        public bool CheckCameraHeightAdjustPossible(bool up)
        {
            bool possible = true;
            Vector3 vFromAircraft = Vector3.Normalize(cameraPosition - aircraftPosition);
            float dotproduct = Vector3.Dot(vFromAircraft, Vector3.UnitY);
            if (up)
            {
                if (dotproduct > 0.9f)
                {
                    possible = false;
                }
            }
            else
            {
                if (dotproduct < -0.9f)
                {
                    possible = false;
                }
            }
            return possible;
        }

        /// <summary>
        /// With a target, the basis is rebuilt from the target point. Without one, the current
        /// direction is rotated by yaw about cameraUp, then by pitch about cameraRight. Returns
        /// false only when the target is within 1 unit, which leaves the orientation unchanged.
        /// </summary>
        public bool CalculateOrientationForFreeCam(bool useNewLookAt, Vector3 newLookAt)
        {
            bool valid = true;
            if (useNewLookAt)
            {
                // Rebuilt on every targeted call. Example: zoom 25 gives a 20 degree field of
                // view.
                cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45f - zoom), device.Viewport.AspectRatio,
                    0.1f, 5500.0f);

                Vector3 vLook = newLookAt - cameraPosition;
                float fLength = vLook.Length();
                if (fLength > 1.0f)
                {
                    cameraLookAtPoint = newLookAt;
                    cameraLookAtDirection = Vector3.Normalize(cameraLookAtPoint - cameraPosition);
                    // Only an exact match with UnitY is caught here, because crossing it with
                    // UnitY would give a zero vector to normalize.
                    if (cameraLookAtDirection == Vector3.UnitY)
                    {
                        cameraRight = Vector3.UnitX;
                    }
                    else
                    {
                        // Example: direction (0, 0, -1) gives right (1, 0, 0), and right ×
                        // direction then gives up (0, 1, 0), so the three vectors form an
                        // orthonormal basis.
                        cameraRight = Vector3.Normalize(Vector3.Cross(cameraLookAtDirection, Vector3.UnitY));
                    }
                    cameraUp = Vector3.Normalize(Vector3.Cross(cameraRight, cameraLookAtDirection)); // cameraUp differs from UnitY, as we allow looking up and down
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                // Rotate around current cameraUp axis by yaw
                cameraLookAtDirection = Vector3.Normalize(Vector3.Transform
                    (cameraLookAtDirection, Matrix.CreateFromAxisAngle(cameraUp, MathHelper.ToRadians(yaw))));

                // The right vector is recomputed after the yaw step so that the pitch rotation
                // tilts about the new horizontal axis. It is recomputed once more after pitch,
                // before up is rebuilt.
                if (cameraLookAtDirection == Vector3.UnitY)
                {
                    cameraRight = Vector3.UnitX;
                }
                else
                {
                    cameraRight = Vector3.Normalize(Vector3.Cross(cameraLookAtDirection, Vector3.UnitY));
                }

                // Rotate round current cameraRight by pitch
                cameraLookAtDirection = Vector3.Normalize(Vector3.Transform
                    (cameraLookAtDirection, Matrix.CreateFromAxisAngle(cameraRight, MathHelper.ToRadians(pitch))));

                if (cameraLookAtDirection == Vector3.UnitY)
                {
                    cameraRight = Vector3.UnitX;
                }
                else
                {
                    cameraRight = Vector3.Normalize(Vector3.Cross(cameraLookAtDirection, Vector3.UnitY));
                }
                cameraUp = Vector3.Normalize(Vector3.Cross(cameraRight, cameraLookAtDirection)); // cameraUp differs from UnitY, as we allow looking up and down
            }
            return valid;
        }
        public void AddYaw(float f)
        {
            yaw += f;
        }
        public void AddPitch(float f)
        {
            pitch += f;
        }
        /// <summary>
        /// Update calls SetYaw and SetPitch with stick deflection every frame. Example: full stick
        /// at 33.3 ms per frame gives 5 degrees for that frame only.
        /// </summary>
        public void SetYaw(float f)
        {
            yaw = f;
        }
        public void SetPitch(float f)
        {
            pitch = f;
        }
        public void AddRoll(float f)
        {
            roll += f;
        }

        public void Update(FAGamePadState gamePadState, GameTime gameTime, Terrain terrain, AircraftObject aircraft,
            AircraftObject opponentAircraft, bool opponentVisible,
            UserSettings settings, HUD hud, Racing racing, MenuCube menu, bool mapVisible, bool menuVisible, StatusMessage statusMessage)
        {
            bool crashed = false;

            // Used from GraphicsDevice.ManageTerrain() and Trees():
            forceTreeUpright = false;

            // Setting height by shoulder button
            heightAdjust = 0f;

            // Smooth frame rate independent camera speed
            float timeSinceLastCall = Convert.ToSingle(gameTime.ElapsedGameTime.TotalMilliseconds * 30.0 / 1000.0);

            // While track selection is open, the racing demo drives position and look-at. No input
            // is read here and UpdateCameraPosition is skipped. A new camera frame triggers a
            // short-delay terrain surface reset.
            if (menuVisible && menu.GetCurrentPage() is UIPageRacingMenuSelectTrack)
            {
                // Demo view
                bool changed = racing.GetNextCameraFrame(ref cameraPosition, ref cameraLookAt);
                forceTreeUpright = true;
                if (changed) { terrain.surface.ResetWithShortDelay(); }
                this.UpdateViewMatrix(true, false, Vector3.UnitX);
            }
            else
            {
                // Handle camera modes
                if (gamePadState.YSingle && !SettingPilotPositionActive && !SettingReplayRegionActive && !mapVisible)
                {
                    // Steps through the enum and wraps at End. The two modes without StableHorizon
                    // are immediately replaced by their StableHorizon variants, so the Y button
                    // never leaves the camera in them.
                    cameraMode = cameraMode + 1;
                    if (cameraMode == CameraMode.End) cameraMode = CameraMode.FollowAircraftDynamicCam;

                    // Zoom is reset for every target mode except Free. The check runs before the
                    // StableHorizon substitution.
                    if (cameraMode != CameraMode.Free)
                    {
                        ResetZoom();
                        zoom = 0f;
                    }

                    if (cameraMode == CameraMode.FollowAircraftDynamicCam) { cameraMode = CameraMode.FollowAircraftDynamicCamStableHorizon; }
                    if (cameraMode == CameraMode.FollowAircraftStaticCam) { cameraMode = CameraMode.FollowAircraftStaticCamStableHorizon; }
                    if (cameraMode == CameraMode.InsideAircraft)
                    {
                        hud.SetInstrumentPosition(false, settings);
                    }
                    else
                    {
                        hud.SetInstrumentPosition(true, settings);
                    }

                    switch (cameraMode)
                    {
                        case CameraMode.FollowAircraftDynamicCam:
                            break;
                        case CameraMode.FollowAircraftDynamicCamStableHorizon:
                            statusMessage.ShowMessage("Dynamic outside camera", 2f);
                            break;
                        case CameraMode.FollowAircraftStaticCam:
                            break;
                        case CameraMode.FollowAircraftStaticCamStableHorizon:
                            statusMessage.ShowMessage("Static outside camera", 2f);
                            break;
                        case CameraMode.Free:
                            statusMessage.ShowMessage("Free camera", 2f);
                            // Entering Free places the camera 2 units behind the aircraft along
                            // its heading, using the pose stored by the previous frame's
                            // UpdateCameraPosition.
                            cameraPosition = aircraftPosition - aircraftDirection * 2f;
                            cameraLookAtDirection = aircraftPosition - cameraPosition;
                            cameraLookAtDirection.Normalize();
                            break;
                        case CameraMode.InsideAircraft:
                            if (crashed)
                            {
                                statusMessage.ShowMessage("Crash camera", 2f);
                            }
                            else
                            {
                                statusMessage.ShowMessage("Inside camera", 2f);
                            }
                            break;
                    }
                }
                // Flags are applied once per change. Changes made to cameraMode from outside
                // Update are picked up as well, because the comparison is against previousMode.
                if (cameraMode != previousMode)
                {
                    previousMode = cameraMode;

                    // Special handling
                    switch (cameraMode)
                    {
                        case CameraMode.FollowAircraftDynamicCam:
                            freeCamLookAtAircraft = false;
                            followAircraft = true;
                            followAircraftStatic = false;
                            followAircraftStableHor = false;
                            insideAircraft = false;
                            break;
                        case CameraMode.FollowAircraftDynamicCamStableHorizon:
                            freeCamLookAtAircraft = false;
                            followAircraft = true;
                            followAircraftStatic = false;
                            followAircraftStableHor = true;
                            insideAircraft = false;
                            break;
                        case CameraMode.FollowAircraftStaticCam:
                            freeCamLookAtAircraft = false;
                            followAircraft = true;
                            followAircraftStatic = true;
                            followAircraftStableHor = false;
                            insideAircraft = false;
                            break;
                        case CameraMode.FollowAircraftStaticCamStableHorizon:
                            freeCamLookAtAircraft = false;
                            followAircraft = true;
                            followAircraftStatic = true;
                            followAircraftStableHor = true;
                            insideAircraft = false;
                            break;
                        case CameraMode.InsideAircraft:
                            freeCamLookAtAircraft = false;
                            if (crashed)
                            {
                                followAircraft = true;
                                followAircraftStatic = true;
                                followAircraftStableHor = true;
                                insideAircraft = false;
                            }
                            else
                            {
                                followAircraft = true;
                                followAircraftStatic = false;
                                followAircraftStableHor = false;
                                insideAircraft = true;
                            }
                            break;
                        case CameraMode.Free:
                            currentLookAtTarget = FreeCamLookAtTarget.MyAircraft;
                            followAircraft = false;
                            insideAircraft = false;
                            // Resets cameraLookAt. The free view itself steers by
                            // cameraLookAtDirection.
                            SetFreeLookAt();
                            break;
                    }
                }

                if (followAircraft)
                {
                    // Crash block to handle terrain (e.g. trees) into which the camera has been spinned:
                    if (!cameraGroundContact)
                    {
                        // Frozen while the camera touches ground, so a later contact restores a
                        // pitch from before the contact.
                        cameraValidAircraftZ = AircraftZ;
                    }

                    if (!SettingReplayRegionActive)
                    {
                        // The step is 0.1, scaled by distance/3 beyond 2. At distance 30 a step is
                        // 1.0; at 60 it is 2.0. Zooming in at 2.5 changes the distance by -0.0833.
                        if ((gamePadState.State.Buttons.RightShoulder == ButtonState.Pressed) && (gamePadState.State.Buttons.B == ButtonState.Pressed))
                        {
                            float inc = -0.1f;
                            if (aircraftDistance > 2f)
                            {
                                inc = inc * (aircraftDistance / 3f);
                            }
                            aircraftDistance += inc;
                        }
                        if ((gamePadState.State.Buttons.LeftShoulder == ButtonState.Pressed) && (gamePadState.State.Buttons.B == ButtonState.Pressed))
                        {
                            float inc = 0.1f;
                            if (aircraftDistance > 2f)
                            {
                                inc = inc * (aircraftDistance / 3f);
                            }
                            aircraftDistance += inc;
                            if (aircraftDistance > 100f)
                            {
                                aircraftDistance = 100f;
                            }
                        }
                    }

                    if (followAircraftStatic)
                    {
                        if (crashed && cameraMode == CameraMode.InsideAircraft)
                        {
                            AircraftY += 0.25f;
                            AircraftZ = -15f;
                        }
                        else
                        {
                            if (!mapVisible)
                            {
                                // This local only carries the ±1 sign for inverted view and hides
                                // the pitch field inside this block.
                                float pitch = 1f;
                                if (settings.InvertYView) // invert
                                {
                                    pitch = -1f;
                                }

                                // LeftFlyer reads the view from the right stick. The other layout
                                // reads it from the left stick, and only while no menu is shown.
                                if (settings.stickLayout == StickLayout.LeftFlyer)
                                {
                                    // timeSinceLastCall is elapsed milliseconds * 30 / 1000, so a
                                    // full stick moves 2 degrees per 33.3 ms frame and 1 degree
                                    // per 16.7 ms frame. Both come to 60 degrees per second.
                                    AircraftY += gamePadState.State.ThumbSticks.Right.X * 2f * timeSinceLastCall;
                                    AircraftZ -= gamePadState.State.ThumbSticks.Right.Y * 2f * pitch * timeSinceLastCall;
                                }
                                else
                                {
                                    if (!menuVisible)
                                    {
                                        AircraftY += gamePadState.State.ThumbSticks.Left.X * 2f * timeSinceLastCall;
                                        AircraftZ -= gamePadState.State.ThumbSticks.Left.Y * 2f * pitch * timeSinceLastCall;
                                    }
                                }
                            }
                        }

                        // Wrapping AircraftY by 360 also shifts CamActualY by 360 through
                        // AdjustDynamicCamMovement. Example: 181 becomes -179, and 180.5 becomes
                        // -179.5, so the spring still sees a 0.5 gap instead of -359.5.
                        if (AircraftY > 180f)
                        {
                            AircraftY -= 360f;
                            // cap the shadow camera - is now rebound to -180 ... 180
                            AdjustDynamicCamMovement(false);
                        }
                        if (AircraftY < -180f)
                        {
                            AircraftY += 360f;
                            // cap the shadow camera - is now rebound to -180 ... 180
                            AdjustDynamicCamMovement(true);
                        }
                        // Keeps orbit pitch short of straight up or down, where the cross product
                        // with Up used for the pitch axis would vanish.
                        if (AircraftZ > 88f) AircraftZ = 88f;
                        if (AircraftZ < -88f) AircraftZ = -88f;
                    }
                    else // dynamic:
                    {
                        if (!mapVisible)
                        {
                            float pitch = 1f;
                            if (settings.InvertYView) // invert
                            {
                                pitch = -1.0f;
                            }

                            if (settings.stickLayout == StickLayout.LeftFlyer)
                            {
                                // The angles are set absolutely from the stick, so a centered
                                // stick springs the camera back to 0, behind the aircraft. Because
                                // the value is multiplied by timeSinceLastCall, a full stick gives
                                // 180 degrees at 33.3 ms frames and 90 degrees at 16.7 ms frames.
                                AircraftY = gamePadState.State.ThumbSticks.Right.X * 180f * timeSinceLastCall;
                                AircraftZ = gamePadState.State.ThumbSticks.Right.Y * -88f * pitch * timeSinceLastCall;
                            }
                            else
                            {
                                if (!menuVisible)
                                {
                                    AircraftY = gamePadState.State.ThumbSticks.Left.X * 180f * timeSinceLastCall;
                                    AircraftZ = gamePadState.State.ThumbSticks.Left.Y * -88f * pitch * timeSinceLastCall;
                                }
                            }
                        }
                    }
                    zoom = 0f;
                }
                else // free moving camera!
                {
                    // D-pad zoom works only during a replay in Free mode while aimed at a target
                    // with no menu open. It moves 0.5 per frame within 0 to 25. In all other free
                    // cases zoom is forced to 0.
                    if (aircraft.replay.replayActive && cameraMode == CameraMode.Free && freeCamLookAtAircraft && !menuVisible)
                    {
                        if (gamePadState.State.DPad.Up == ButtonState.Pressed)
                        {
                            zoom += 0.5f;
                            if (zoom > 25f) { zoom = 25f; }
                        }

                        if (gamePadState.State.DPad.Down == ButtonState.Pressed)
                        {
                            zoom -= 0.5f;
                            if (zoom < 0f) { zoom = 0f; }
                        }
                    }
                    else
                    {
                        zoom = 0f;
                    }

                    // When both shoulders are pressed, the right one wins because it is assigned
                    // last.
                    if (gamePadState.State.Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        heightAdjust = -0.2f * cameraSpeed; // down
                    }
                    if (gamePadState.State.Buttons.RightShoulder == ButtonState.Pressed)
                    {
                        heightAdjust = 0.2f * cameraSpeed; // up
                    }

                    // Menu camera
                    if (gamePadState.BSingle)
                    {
                        // Turning target aiming off restores the 45 degree projection and zero
                        // zoom.
                        freeCamLookAtAircraft = !freeCamLookAtAircraft;
                        if (!freeCamLookAtAircraft) { ResetZoom(); }
                    }

                    if (!mapVisible)
                    {
                        float pitch = 1f;
                        if (settings.InvertYView) // invert
                        {
                            pitch = -1f;
                        }
                        if (settings.stickLayout == StickLayout.LeftFlyer)
                        {
                            // Pitch and yaw are per-frame increments of 5 degrees per unit of
                            // stick and time. The yaw sign is negated relative to the stick X.
                            SetPitch(gamePadState.RightStick.Y * 5f * timeSinceLastCall * pitch);
                            SetYaw(gamePadState.RightStick.X * -5f * timeSinceLastCall);
                            // The offset is X for strafe, Y for height and Z for forward, each
                            // scaled by cameraSpeed and frame time.
                            AddToPosition(gamePadState.LeftStick.X * cameraSpeed * timeSinceLastCall, heightAdjust * timeSinceLastCall, gamePadState.LeftStick.Y * cameraSpeed * timeSinceLastCall);
                        }
                        else
                        {
                            if (!menuVisible)
                            {
                                SetPitch(gamePadState.LeftStick.Y * 5f * timeSinceLastCall * pitch);
                                SetYaw(gamePadState.LeftStick.X * -5f * timeSinceLastCall);
                                AddToPosition(gamePadState.RightStick.X * cameraSpeed * timeSinceLastCall, heightAdjust * timeSinceLastCall, gamePadState.RightStick.Y * cameraSpeed * timeSinceLastCall);
                            }
                        }
                    }
                    // Position is applied before orientation, so targeted aiming uses this frame's
                    // new position.
                    CalculatePositionForFreeCam();
                    if (freeCamLookAtAircraft)
                    {
                        if (!opponentVisible)
                        {
                            currentLookAtTarget = FreeCamLookAtTarget.MyAircraft;
                        }
                        switch (currentLookAtTarget)
                        {
                            case FreeCamLookAtTarget.MyAircraft:
                                if (gamePadState.rightSingle) currentLookAtTarget = FreeCamLookAtTarget.OpponentAircraft;
                                if (gamePadState.leftSingle) currentLookAtTarget = FreeCamLookAtTarget.Center;
                                // If the target is within 1 unit of the camera, the call rejects
                                // it and the previous orientation stays.
                                CalculateOrientationForFreeCam(true, aircraft.position);
                                break;
                            case FreeCamLookAtTarget.OpponentAircraft:
                                if (gamePadState.rightSingle) currentLookAtTarget = FreeCamLookAtTarget.Center;
                                if (gamePadState.leftSingle) currentLookAtTarget = FreeCamLookAtTarget.MyAircraft;
                                CalculateOrientationForFreeCam(true, opponentAircraft.position);
                                break;
                            case FreeCamLookAtTarget.Center:
                                if (gamePadState.rightSingle) currentLookAtTarget = FreeCamLookAtTarget.MyAircraft;
                                if (gamePadState.leftSingle) currentLookAtTarget = FreeCamLookAtTarget.OpponentAircraft;
                                // Aims at the midpoint between both aircraft.
                                CalculateOrientationForFreeCam(true, aircraft.position + ((opponentAircraft.position - aircraft.position) / 2f));
                                break;
                        }
                    }
                    else
                    {
                        CalculateOrientationForFreeCam(false, Vector3.Zero);
                    }
                }

                Vector3 myPlane2HisVector = opponentAircraft.position - aircraft.position;
                Quaternion Myqorientation = Quaternion.Inverse(aircraft.physics.PECAircraft.qOrientation_pe2wd);
                Myqorientation = Quaternion.Normalize(Myqorientation);
                // The world-space offset to the opponent is rotated by the inverse of the
                // normalized qOrientation_pe2wd.
                aircraftVectorCockpit = Vector3.Transform(myPlane2HisVector, Myqorientation);

                // Runs for the follow and free paths alike; only the demo view above skips it.
                UpdateCameraPosition(terrain, aircraft);
            }
        }

        /// <summary>
        /// Copies the aircraft pose, optionally flattens the heading, runs the spring and clamps in
        /// CalculateCamPosition, then rebuilds the view and frustum. This order lets the view read
        /// the positions and head vectors just computed.
        /// </summary>
        public void UpdateCameraPosition(Terrain terrain, AircraftObject aircraft)
        {
            aircraftPosition = aircraft.position;
            aircraftDirection = Vector3.Normalize(aircraft.lookAt);
            cameraCenter = aircraft.AirplaneGlobalCenter;

            headPosition = aircraft.Pilot1HeadPosition;
            headLookAt = aircraft.lookAt;
            headUp = aircraft.up;
            headRight = aircraft.right;

            if (followAircraftStableHor)
            {
                // Example: heading (0.6, 0.8, 0) becomes (1, 0, 0). A vertical heading gives a
                // zero vector and NaN; the resulting NaN camera position is then replaced by the
                // aircraft center in CalculateCamPosition.
                aircraftDirection = Vector3.Normalize(new Vector3(aircraftDirection.X, 0, aircraftDirection.Z));
            }

            // The returned camera height is not used here.
            float temp = CalculateCamPosition(aircraft.orientation, terrain);
            UpdateViewMatrix(false, true, Vector3.Up); // Implcitly up when camera is static and height restricted
        }

        /// <summary>
        /// Requires the frustum created by Init, because only its Matrix is replaced here.
        /// </summary>
        public void UpdateViewMatrix(bool directLookAt, bool freeCam, Vector3 vOrtoCameraRight)
        {
            // Used when setting the camera or when not followAircraft (when direct mode = true)
            CalcViewMatrix(directLookAt, freeCam, vOrtoCameraRight);
            frustrum.Matrix = cameraViewMatrix * cameraProjectionMatrix;
        }

        /// <summary>
        /// Needs the device stored by Init or InitMapCam for the aspect ratio.
        /// </summary>
        public void ResetZoom()
        {
            cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), device.Viewport.AspectRatio,
                0.1f, 5500.0f);
            zoom = 0f;
        }

        // camera position
        public float CalculateCamPosition(Quaternion AircraftOrientation, Terrain terrain)
        {
            if (aircraftDistance < 1f)
            {
                aircraftDistance = 1f;
            }

            if (followAircraft)
            {
                if (insideAircraft)
                {
                    // Inside the aircraft the yaw target is negated before the spring step.
                    // Outside it is used as is.
                    CamAccelerationY = (-AircraftY - CamActualY) * camSpringForce;
                    CamAccelerationZ = (AircraftZ - CamActualZ) * camSpringForce;
                }
                else
                {
                    CamAccelerationY = (AircraftY - CamActualY) * camSpringForce;
                    CamAccelerationZ = (AircraftZ - CamActualZ) * camSpringForce;
                }
                CamAccelerationDist = (aircraftDistance - CamActualDist) * camSpringForce;

                CamSpeedY += CamAccelerationY;
                CamSpeedZ += CamAccelerationZ;
                CamSpeedDist += CamAccelerationDist;

                CamSpeedY *= camDamping;
                CamSpeedZ *= camDamping;
                CamSpeedDist *= camDamping;

                CamActualY += CamSpeedY;
                CamActualZ += CamSpeedZ;
                CamActualDist += CamSpeedDist;

                // aircraftDirection is rotated about world Y by CamActualY, then about the
                // horizontal right axis by CamActualZ. Example: (1, 0, 0) at 90 degrees yaw
                // becomes (0, 0, -1), which puts the camera at center + (0, 0, distance).
                Vector3 vDirection = Vector3.Transform(aircraftDirection, Matrix.CreateRotationY(MathHelper.ToRadians(CamActualY)));
                Vector3 vRight = Vector3.Cross(vDirection, Vector3.Up);
                vDirection = Vector3.Transform(vDirection, Matrix.CreateFromAxisAngle(vRight, MathHelper.ToRadians(CamActualZ)));

                cameraLookAtDirection = vDirection;
                if (!insideAircraft)
                {
                    cameraPosition = cameraCenter - vDirection * CamActualDist;
                    cameraLookAt = cameraCenter;
                }
                else
                {
                    // Yaw is applied about head up and pitch about the rotated head right.
                    // CalcViewMatrix then uses these altered head vectors.
                    cameraPosition = headPosition;
                    headLookAt = Vector3.Transform(headLookAt, Matrix.CreateFromAxisAngle(headUp, MathHelper.ToRadians(CamActualY)));
                    headRight = Vector3.Transform(headRight, Matrix.CreateFromAxisAngle(headUp, MathHelper.ToRadians(CamActualY)));
                    headLookAt = Vector3.Transform(headLookAt, Matrix.CreateFromAxisAngle(headRight, MathHelper.ToRadians(CamActualZ)));
                    headUp = Vector3.Transform(headUp, Matrix.CreateFromAxisAngle(headRight, MathHelper.ToRadians(CamActualZ)));
                }
            }

            float camMax = 0f;

            // Allowed X range is [-3072, 11264] and allowed Z range is [-11264, 3072]. Example: X
            // = 12000 is clamped to 11264.
            float worldSize = 8192f; // temporary, just used w.r.t. WorldSize.
            float worldMargin = 3072f;
            // A NaN coordinate from a degenerate direction resets the camera to the aircraft
            // center before clamping.
            if (Single.IsNaN(cameraPosition.X) || Single.IsNaN(cameraPosition.Y) || Single.IsNaN(cameraPosition.Z))
            {
                cameraPosition = cameraCenter;
            }
            if (cameraPosition.X < -worldMargin)
            {
                cameraPosition.X = -worldMargin;
            }
            else
                if (cameraPosition.X > worldSize + worldMargin)
                {
                    cameraPosition.X = worldSize + worldMargin;
                }
            if (cameraPosition.Z > worldMargin)
            {
                cameraPosition.Z = worldMargin;
            }
            else
                if (cameraPosition.Z < -(worldSize + worldMargin))
                {
                    cameraPosition.Z = -(worldSize + worldMargin);
                }

            // Outside views take nine samples around the camera. Inside views take only this one
            // here, because CalcViewMatrix repeats the nine-point check around the head.
            camMax = terrain.GetCameraHeight(cameraPosition.X, cameraPosition.Z);

            if (!insideAircraft)
            {
                // To avoid crashes of the camera into any part of the terrain while manually controlling the camera, adjust to max of all terrain points
                // that might have a part in the closest area of the camera view into the scene (here used as margins of 0.5 and 0.7):
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X - 0.5f, cameraPosition.Z - 0.5f));
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X - 0.5f, cameraPosition.Z + 0.5f));
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X + 0.5f, cameraPosition.Z - 0.5f));
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X + 0.5f, cameraPosition.Z + 0.5f));
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X - 0.7f, cameraPosition.Z));
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X, cameraPosition.Z + 0.7f));
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X + 0.7f, cameraPosition.Z));
                camMax = Math.Max(camMax, terrain.GetCameraHeight(cameraPosition.X, cameraPosition.Z - 0.7f));
            }

            // The 0..520 clamp runs before the terrain lift, so ground above 519.86 can still push
            // the camera higher.
            cameraPosition.Y = MathHelper.Clamp(cameraPosition.Y, 0f, 520f);

            // On contact the camera is lifted to 0.14 above terrain, the orbit pitch is restored
            // to the last valid value, and the Z spring speed and acceleration are zeroed so the
            // spring stops pushing downward. This check also runs in free mode.
            if (cameraPosition.Y < 0.14f + camMax)
            {
                cameraGroundContact = true;
                AircraftZ = cameraValidAircraftZ;
                cameraPosition.Y = 0.14f + camMax;

                CamAccelerationZ = 0f;
                CamSpeedZ = 0f;
            }

            // The final camera height after the world, range and terrain clamps.
            return cameraPosition.Y;
        }

        public void SetFreeLookAt()
        {
            // Look along the x-axis with parallel 'right' and 'up' axis:
            cameraLookAt.X = 0f;
            cameraLookAt.Y = 0f;
            cameraLookAt.Z = -1;
        }

        public void AdjustDynamicCamMovement(bool AddFullCircle)
        {
            // Rotate the "dynamic camera" by 360 degree (in the 'AddFullCircle' direction)
            // "dynamic camera" moves behind the airplane when rotated
            if (AddFullCircle)
            {
                // Shifting by a full turn changes no direction, but it keeps CamActualY on the
                // same side as the wrapped AircraftY target.
                CamActualY += 360f;
            }
            else
            {
                CamActualY -= 360f;
            }
        }

        // Use BoundingSphere to be frustrum culled instead of BoundingBox:
        public bool IsInViewingFrustrum(Vector3 position, float radius)
        {
            // Returns false only when the sphere lies fully outside the frustum; intersecting
            // spheres count as visible. Before Init creates a frustum, the result is always true.
            bool inFrustrum = true;
            if (frustrum != null)
            {
                BoundingSphere objectSphere = new BoundingSphere(position, radius);
                ContainmentType culling = frustrum.Contains(objectSphere);

                if (culling == ContainmentType.Disjoint)
                    inFrustrum = false;
            }
            return inFrustrum;
        }
    }
}
