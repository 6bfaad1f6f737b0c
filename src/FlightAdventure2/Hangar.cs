/*
 * Draws a hangar building with the building shadow shader, and lets several hangar instances share
 * one loaded model. An instance given no other hangar in LoadContent loads the model, binds its
 * own cloned effect to every mesh part and does the drawing. An instance given another hangar
 * keeps no model and forwards each Draw call to that hangar, passing its own position as the place
 * to draw. Init must run before Draw, and the tower's LoadContent must run before this LoadContent
 * because the texture comes from the tower.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FlightAdventure2
{
    class Hangar
    {
        public Vector3 position;
        public Vector3 positionAdd;
        public Vector3 AlphaAdd;

        public float scale;
        public Matrix world;

        public Model model = null;
        public Vector3 rotation = Vector3.Zero;

        public Effect effect = null;
        public Texture2D texture = null;
        public Texture2D textureAlpha = null;

        GraphicsDevice device;

        /// <summary>
        /// The hangar that owns the model; null on the instance that loads it, which is the
        /// condition Draw checks to decide whether to forward.
        /// </summary>
        Hangar drawHangar;

        public Hangar()
        {
            position = new Vector3();
        }

        /// <summary>
        /// Uses a fixed yaw of 306.5 degrees, converted to radians, and half scale; the device is
        /// kept because Draw sets blend, depth and rasterizer state on it.
        /// </summary>
        public void Init(GraphicsDevice Device, Vector3 pos)
        {
            device = Device;
            position = pos;
            positionAdd = Vector3.Zero;
            AlphaAdd = new Vector3(-2.702f, -1.71f, -1.94f);
            rotation = new Vector3(0, MathHelper.ToRadians(306.5f), 0);
            scale = 0.5f;
        }

        public void LoadContent(ContentManager Content, Tower tower, Hangar drawHan)
        {
            Effect _effect = Content.Load<Effect>("Effects\\EnvironmentShadowShader");
            // Cloning gives each instance its own parameter values, so the texture and matrices
            // set here do not change what other objects using the same shader asset draw.
            effect = _effect.Clone();

            if (drawHan == null)
            {
                model = Content.Load<Model>("Buildings\\Hangar N3_conv");
            }
            else
            {
                drawHangar = drawHan;
            }
            // Copies the tower's texture reference as it is now; if the tower has not loaded yet
            // this stays null and is never refreshed.
            texture = tower.texture;

            if (drawHan == null)
            {
                RemapModel(model, effect);
            }
            effect.CurrentTechnique = effect.Techniques["BuildingWithShadow"];
        }

        public void Draw(Camera camera, RasterizerState rasterizer, AircraftObject aircraft, AircraftObject aircraft2, Terrain terrain, Vector3 sunPosition, Camera shadowCamera1, Camera shadowCamera2, Texture shadowTexture1, Texture shadowTexture2, bool useSecondShadow, Vector3 drawPosition)
        {
            if (drawHangar != null)
            {
                // The shared hangar draws with its own model and effect but at this instance's
                // position, so one model serves many placements.
                drawHangar.Draw(camera, rasterizer, aircraft, aircraft2, terrain, sunPosition, shadowCamera1, shadowCamera2, shadowTexture1, shadowTexture2, useSecondShadow, position);
            }
            else
            {
                // XNA uses row vectors, so each vertex is rotated, then scaled, then moved to
                // drawPosition rather than to the stored position.
                world = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                    * Matrix.CreateScale(scale)
                    * Matrix.CreateTranslation(drawPosition);

                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;
                device.RasterizerState = rasterizer;

                effect.CurrentTechnique = effect.Techniques["BuildingWithShadow"];

                effect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition.X, camera.cameraPosition.Y, camera.cameraPosition.Z, 0));
                effect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0));
                effect.Parameters["ObjectTexture"].SetValue(texture);
                effect.Parameters["ObjectScale"].SetValue(scale);
                effect.Parameters["ObjectPosition"].SetValue(position);
                effect.Parameters["aircraftSunDistance"].SetValue((aircraft.position - sunPosition).Length());
                // aircraft2, shadowCamera2 and shadowTexture2 are read only when useSecondShadow
                // is true, so callers may pass null for them otherwise.
                if (useSecondShadow)
                {
                    effect.Parameters["aircraftSunDistance2"].SetValue((aircraft2.position - sunPosition).Length());
                }
                
                effect.Parameters["SkyTexture"].SetValue(terrain.sky);

                effect.Parameters["Model"].SetValue(world);
                effect.Parameters["ModelViewProj"].SetValue(Matrix.Multiply(Matrix.Multiply(world, camera.cameraViewMatrix), camera.cameraProjectionMatrix));
                effect.Parameters["LightViewProj1"].SetValue(Matrix.Multiply(Matrix.Multiply(world, shadowCamera1.cameraViewMatrix), shadowCamera1.cameraProjectionMatrix));

                effect.Parameters["useSecondShadow"].SetValue(useSecondShadow);

                if (useSecondShadow)
                {
                    effect.Parameters["LightViewProj2"].SetValue(Matrix.Multiply(Matrix.Multiply(world, shadowCamera2.cameraViewMatrix), shadowCamera2.cameraProjectionMatrix));
                }

                effect.Parameters["ShadowTexture1"].SetValue(shadowTexture1);
                if (useSecondShadow)
                {
                    effect.Parameters["ShadowTexture2"].SetValue(shadowTexture2);
                }

                effect.CurrentTechnique.Passes[0].Apply();
                // Mesh 0 is drawn only when drawPosition is within 250 units of the camera, so at
                // 300 units only mesh 1 appears.
                if ((drawPosition - camera.cameraPosition).Length() < 250f)
                {
                    model.Meshes[0].Draw();
                }
                model.Meshes[1].Draw();
            }
        }

        /// <summary>
        /// Binds the given effect to every part of every mesh; it must run after the model is
        /// loaded and before the first Draw.
        /// </summary>
        public static void RemapModel(Model model, Effect effect)
        {
            for (var index = 0; index < model.Meshes.Count; index++)
            {
                var mesh = model.Meshes[index];
                foreach (var part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
            }
        }
    }
}
