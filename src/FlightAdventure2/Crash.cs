/*
 * Drives a crash particle effect. Init fills one dynamic vertex buffer with 2000 debris vertices
 * and 200 smoke vertices, each with a random launch vector stored in Normal, and it sets the smoke
 * timing that Update divides by, so Init must run before Start. Start arms a crash at a world
 * position. UpdateWithGameTime, or UpdateFromReplay during playback, sets crashTime; Update then
 * derives the smoke count, the impact flag and the shader time from it. Draw only writes these
 * values, with the camera and sun given relative to the crash origin, into the effect's
 * parameters.
 */
#region Using Statements
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
#endregion Using Statements

namespace FlightAdventure2
{
    struct CrashVertex
    {
        /// <summary>
        /// 24 bytes are two 12-byte Vector3 fields, which matches the declaration's offsets 0 and
        /// 12.
        /// </summary>
        public const int SizeInBytes = 24;
        public Vector3 Position;
        public Vector3 Normal;
        /// <summary>
        /// The Normal slot does not hold a surface normal here; Init stores a per-particle
        /// direction scaled to a length below 5.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
            (
            new VertexElement(0, VertexElementFormat.Vector3,VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3,VertexElementUsage.Normal, 0)
            );
    }

    class Crash
    {
        GraphicsDevice device;
        /// <summary>
        /// Time since Start, which is the single input Update uses to derive smokeCounter, drawTime
        /// and impactActive.
        /// </summary>
        public TimeSpan crashTime;
        public float camRotation;
        VertexDeclaration vertexDecl;
        DynamicVertexBuffer vertexbufferInitialCrash;
        public Vector3 initPosition;
        private Vector3 crashDirection;
        public CrashType type;
        private float crashMaxHeight;
        private Matrix world;

        public Effect effect = null;
        public Texture2D textureCrashDirt = null;
        public Texture2D textureCrashWater = null;
        public Texture2D textureSmoke = null;
        public Texture2D textureWaterRings = null;

        public bool waterCrashActive=false;

        /// <summary>
        /// Offsets of the four water-crash points relative to the crash, in the X/Z plane; point 1
        /// always stays at the centre.
        /// </summary>
        Vector2 waterCrashPos1Init = new Vector2(0, 0);
        Vector2 waterCrashPos2Init = new Vector2(0, 0);
        Vector2 waterCrashPos3Init = new Vector2(0, 0);
        Vector2 waterCrashPos4Init = new Vector2(0, 0);

        /// <summary>
        /// World X/Z positions of the water-crash points, which are the Init offsets plus the crash
        /// position.
        /// </summary>
        public Vector2 waterCrashPos1 = new Vector2(0, 0);
        public Vector2 waterCrashPos2 = new Vector2(0, 0);
        public Vector2 waterCrashPos3 = new Vector2(0, 0);
        public Vector2 waterCrashPos4 = new Vector2(0, 0);

        public bool crashActive = false;
        private bool firstCrashFrame = false;

        public bool impactActive = false;
        private float drawTime = 0f;

        /// <summary>
        /// Seconds between two smoke particles, set in Init to 100 / 200 = 0.5, so all 200 appear
        /// within 100 seconds.
        /// </summary>
        private float timeToSpawnSmokeParticle=0f;
        private int smokeCounter=0;
        private int smokeParticleCount = 200;

        private Random r = new Random();

        public Crash() { }


        public void Init(GraphicsDevice Device)
        {
            device = Device;
            // 2000 debris slots followed by smokeParticleCount smoke slots, the same layout as the
            // array filled below.
            vertexbufferInitialCrash = new DynamicVertexBuffer(device, CrashVertex.VertexDeclaration, 2000 + smokeParticleCount, BufferUsage.WriteOnly);

            initPosition = Vector3.Zero;

            CrashVertex[] crashVertices = new CrashVertex[2000+smokeParticleCount];

            crashMaxHeight = 5;
            float rot_y;
            float rot_x;
            float rot_xRatio;

            // Rotating UnitX about Z by 0 to 90 degrees tilts it upward, and the following Y
            // rotation spins it around the vertical, so every launch direction has Y >= 0; its
            // length is then scaled by a random factor in [0, 5).
            for (int i = 0; i < 2000; i++)
            {
                crashVertices[i].Position = new Vector3(0, 0, 0);
                crashVertices[i].Normal = Vector3.UnitX;
                rot_x = Convert.ToSingle(r.NextDouble() * 90.0f);
                rot_y = Convert.ToSingle(r.NextDouble() * 360.0f);
                crashVertices[i].Normal = Vector3.Transform(crashVertices[i].Normal, (Matrix.CreateRotationZ(MathHelper.ToRadians(rot_x)) * Matrix.CreateRotationY(MathHelper.ToRadians(rot_y))));
                Vector3.Normalize(crashVertices[i].Normal);
                rot_xRatio = Convert.ToSingle(r.NextDouble() * 5.0f);
                crashVertices[i].Normal *= rot_xRatio;
            }

            for (int i = 2000; i < 2000 + smokeParticleCount; i++)
            {
                crashVertices[i].Position = new Vector3(0, 0, 0);
                // Gives each smoke vertex a distinct value from 0 to 0.995 in steps of 0.005; for
                // example, i = 2100 yields 0.5.
                crashVertices[i].Position.X = Convert.ToSingle((float)i - 2000f) / Convert.ToSingle(smokeParticleCount);
                crashVertices[i].Normal = Vector3.UnitX;
                rot_x = Convert.ToSingle(r.NextDouble() * 90.0f);
                rot_y = Convert.ToSingle(r.NextDouble() * 360.0f);
                crashVertices[i].Normal = Vector3.Transform(crashVertices[i].Normal, (Matrix.CreateRotationZ(MathHelper.ToRadians(rot_x)) * Matrix.CreateRotationY(MathHelper.ToRadians(rot_y))));
                Vector3.Normalize(crashVertices[i].Normal);
                rot_xRatio = Convert.ToSingle(r.NextDouble() * 5.0f);
                crashVertices[i].Normal *= rot_xRatio;
            }
            timeToSpawnSmokeParticle = 100f / Convert.ToSingle(smokeParticleCount);

            vertexbufferInitialCrash.SetData(crashVertices);

            // Init Particles for Water-Crash
            float circleRadius2 = 2.0f;
            float circleRadius3 = 5.0f;
            waterCrashPos1Init = new Vector2(0f, 0f);
            // Offsets are random in [0, 2) or [0, 5) per axis, so they lie in a square on the
            // positive side, not a circle; Start redraws them for every water crash.
            waterCrashPos2Init = new Vector2(Convert.ToSingle(r.NextDouble()) * circleRadius2, Convert.ToSingle(r.NextDouble()) * circleRadius2);
            waterCrashPos3Init = new Vector2(Convert.ToSingle(r.NextDouble()) * circleRadius3, Convert.ToSingle(r.NextDouble()) * circleRadius3);
            waterCrashPos4Init = new Vector2(Convert.ToSingle(r.NextDouble()) * circleRadius3, Convert.ToSingle(r.NextDouble()) * circleRadius3);
        }

        /// <summary>
        /// Resets the clock, smoke count and camera angle so a new crash replays from its first
        /// moment; a negative Y in the direction is mirrored upward.
        /// </summary>
        public void Start(Vector3 position, Vector3 direction, CrashType t)
        {
            initPosition = position;
            crashDirection = direction;
            type = t;
            //correct for down-pointing rotor Up-vector
            if (crashDirection.Y < 0) crashDirection.Y *= -1;
            crashActive = true;
            crashTime = new TimeSpan(0);
            camRotation = -90f;
            smokeCounter = 0;

            // special case - water
            if (t == CrashType.Water)
            {
                waterCrashActive = true;
                // A water crash ignores the incoming direction and always shoots straight up with
                // strength 10.
                crashDirection = new Vector3(0f, 10f, 0f);
                // randomize
                float circleRadius2 = 2.0f;
                float circleRadius3 = 5.0f;
                waterCrashPos2Init = new Vector2(Convert.ToSingle(r.NextDouble()) * circleRadius2, Convert.ToSingle(r.NextDouble()) * circleRadius2);
                waterCrashPos3Init = new Vector2(Convert.ToSingle(r.NextDouble()) * circleRadius3, Convert.ToSingle(r.NextDouble()) * circleRadius3);
                waterCrashPos4Init = new Vector2(Convert.ToSingle(r.NextDouble()) * circleRadius3, Convert.ToSingle(r.NextDouble()) * circleRadius3);
                // The crash position's X and Z are added to the offsets, making the points
                // world-space ground positions.
                this.waterCrashPos1 = waterCrashPos1Init + new Vector2(position.X, position.Z);
                this.waterCrashPos2 = waterCrashPos2Init + new Vector2(position.X, position.Z);
                this.waterCrashPos3 = waterCrashPos3Init + new Vector2(position.X, position.Z);
                this.waterCrashPos4 = waterCrashPos4Init + new Vector2(position.X, position.Z);

            }

        }

        /// <summary>
        /// Clears every active flag together, so Update and Draw skip all work until the next
        /// Start.
        /// </summary>
        public void Stop()
        {
            smokeCounter = 0;
            crashActive = false;
            waterCrashActive = false;
            firstCrashFrame = false;
        }

        /// <summary>
        /// Playback pushes recorded state in directly instead of accumulating time; waterCrashPos4
        /// is left unchanged because the recording carries only points 2 and 3.
        /// </summary>
        public void UpdateFromReplay(Vector3 crashPos, Vector2 crashPosWater2, Vector2 crashPosWater3, TimeSpan newCrashTime , bool crashAct, bool impactAct, CrashType ct)
        {
            this.initPosition = crashPos;
            this.waterCrashPos1 = new Vector2(crashPos.X,crashPos.Z); // makes initPos + waterCrashPos1 = this.initPos + this.waterCrashPos1 = equal to original position
            this.waterCrashPos2 = crashPosWater2;
            this.waterCrashPos3 = crashPosWater3;
            this.crashTime = newCrashTime;
            this.crashActive = crashAct;
            this.impactActive = impactAct;
            this.type = ct;
            // Recomputes the derived values from the replayed crashTime; while the crash is
            // active, this overwrites the impactAct value passed in.
            Update();
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void UpdateWithGameTime(GameTime gameTime)
        {
            if (crashActive == true)
            {
                // Time advances only while a crash runs, so crashTime stays frozen once Stop is
                // called.
                crashTime += gameTime.ElapsedGameTime;
            }
            Update();
        }

        /// <summary>
        /// Example: at crashTime 3.2 s, smokeCounter = round(3.2 / 0.5) = 6, which is clamped to
        /// 200 after 100 s. During the first second, impactActive is true and drawTime equals the
        /// elapsed seconds; after that, drawTime wraps every 100 s, so 130.5 s gives 30.5. A water
        /// crash stops itself once the minutes component of crashTime exceeds 2.
        /// </summary>
        public void Update()
        {
            if (crashActive == true)
            {
                // compute smoke particle count
                smokeCounter = Convert.ToInt32(crashTime.TotalSeconds / timeToSpawnSmokeParticle);
                if (smokeCounter > smokeParticleCount) smokeCounter = smokeParticleCount;
                // get the correct drawTime
                if (crashTime < TimeSpan.FromSeconds(1))
                {
                    impactActive = true;
                    drawTime = Convert.ToSingle(crashTime.TotalSeconds);
                }
                else
                {
                    drawTime = Convert.ToSingle(crashTime.TotalSeconds % 100);
                    impactActive = false;
                }
                // Water Crash
                if (type == CrashType.Water && crashTime.Minutes > 2) this.Stop(); // Stop Crash
            }
        }

        public void Draw(Camera camera, Vector3 sunPosition)
        {
            // Calculate drawing position in crash-local-space
            Vector3 CamPosition = camera.cameraPosition - initPosition;
            // Both vectors are taken relative to initPosition, because the world matrix only
            // translates the buffer's origin-based vertices to that point.
            Vector3 DirectionalLight = sunPosition - initPosition;

            if (crashActive == true)
            {
                // Set Effect Parameters
                effect.Parameters["CamPosition"].SetValue(new Vector4(CamPosition, 0));
                effect.Parameters["DirectionalLight"].SetValue(new Vector4(DirectionalLight, 0));
                // Only Dirt selects the dirt texture; every other crash type takes the water
                // texture with Water set to true.
                if (type == CrashType.Dirt)
                {
                    effect.Parameters["SpriteTexture"].SetValue(textureCrashDirt);
                    effect.Parameters["Water"].SetValue(false);
                }
                else // Water and Air - totally the same
                {
                    effect.Parameters["SpriteTexture"].SetValue(textureCrashWater);
                    effect.Parameters["Water"].SetValue(true);
                }
                // Rebuilt on each call so a new initPosition from Start or from a replay takes
                // effect at once.
                world = Matrix.CreateTranslation(initPosition);
                effect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                effect.Parameters["Proj"].SetValue(camera.cameraProjectionMatrix);
                effect.Parameters["ViewportHeight"].SetValue(device.Viewport.Height);
                effect.Parameters["ViewportWidth"].SetValue(device.Viewport.Width);
                effect.Parameters["crashDirection"].SetValue(crashDirection);
                effect.Parameters["smokeDirection"].SetValue(new Vector3(30.0f, 30.0f, 0f));
                effect.Parameters["time"].SetValue(drawTime);
                effect.Parameters["crashMaxHeight"].SetValue(crashMaxHeight);
                effect.Parameters["BrightSky"].SetValue(new Vector3(0.68f, 0.85f, 0.9f));
            }
        }
    } // Crash
} // Namespace
