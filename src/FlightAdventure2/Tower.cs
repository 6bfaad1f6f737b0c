/*
 * Draws the airport control tower with the building shadow shader in two calls that a caller makes
 * separately. Draw renders the opaque mesh, and DrawAlpha renders two further meshes with
 * non-premultiplied blending and a separate alpha texture. Both calls build the same world matrix
 * from the fixed placement set in Init and share one cloned effect, so values written by Draw,
 * such as ObjectScale and ObjectPosition, are still in the effect when DrawAlpha runs. Init must
 * come before drawing because it stores the device.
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
    class Tower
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

        public Tower()
        {
            position = new Vector3();
        }

        /// <summary>
        /// Fixes the tower at (5401.1, 25, -3775.5), yawed 306.5 degrees and scaled to 0.2; there
        /// is no position parameter, so another placement needs the fields changed after this call.
        /// </summary>
        public void Init(GraphicsDevice Device)
        {
            device = Device;
            position = new Vector3(5401.1f, 25f, -3775.5f);
            positionAdd = Vector3.Zero;
            AlphaAdd = new Vector3(-2.702f, -1.71f, -1.94f);
            rotation = new Vector3(0, MathHelper.ToRadians(306.5f), 0);
            scale = 0.2f;
        }

        public void LoadContent(ContentManager Content)
        {
            Effect _effect = Content.Load<Effect>("Effects\\EnvironmentShadowShader");
            // Each tower gets its own copy of the shader, so its parameter values are independent
            // of other buildings.
            effect = _effect.Clone();
            model = Content.Load<Model>("Buildings\\tower4_conv");
            // texture is the opaque skin and is also copied by hangars; textureAlpha is bound only
            // in DrawAlpha.
            texture = Content.Load<Texture2D>("Buildings\\air_traffic_tower_2");
            textureAlpha = Content.Load<Texture2D>("Buildings\\air_traffic_tower_alpha");

            RemapModel(model, effect);
            effect.CurrentTechnique = effect.Techniques["BuildingWithShadow"];
        }

        public void Draw(Camera camera, RasterizerState rasterizer, AircraftObject aircraft, AircraftObject aircraft2, Terrain terrain, Vector3 sunPosition, Camera shadowCamera1, Camera shadowCamera2, Texture shadowTexture1, Texture shadowTexture2, bool useSecondShadow)
        {
            // Rotation, then uniform scale, then translation; with scale 0.2 a point one unit from
            // the model origin lands 0.2 units from position.
            world = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                * Matrix.CreateScale(scale)
                * Matrix.CreateTranslation(position);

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
            // Second-shadow values are written only when useSecondShadow is true, so aircraft2,
            // shadowCamera2 and shadowTexture2 are not dereferenced otherwise and may be null.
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
            // Only mesh 2 is drawn here; meshes 0 and 1 are left to DrawAlpha.
            model.Meshes[2].Draw();
        }

        /// <summary>
        /// Draws the transparent parts; it does not set ObjectScale or ObjectPosition, so the
        /// shader uses the values Draw last wrote into the same effect.
        /// </summary>
        public void DrawAlpha(Camera camera, RasterizerState rasterizer, AircraftObject aircraft, AircraftObject aircraft2, Terrain terrain, Vector3 sunPosition, Camera shadowCamera1, Camera shadowCamera2, Texture shadowTexture1, Texture shadowTexture2, bool useSecondShadow)
        {
            world = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                * Matrix.CreateScale(scale)
                * Matrix.CreateTranslation(position);

            device.DepthStencilState = DepthStencilState.Default;

            effect.CurrentTechnique = effect.Techniques["BuildingWithShadow"];

            effect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition.X, camera.cameraPosition.Y, camera.cameraPosition.Z, 0));
            effect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0));
            // Switches the shared ObjectTexture slot to the alpha texture; Draw switches it back
            // on its next call.
            effect.Parameters["ObjectTexture"].SetValue(textureAlpha);
            effect.Parameters["aircraftSunDistance"].SetValue((aircraft.position - sunPosition).Length());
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

            // The non-premultiplied blend stays on the device after this method returns, so the
            // next object must set its own blend state, as Draw in these classes does.
            device.BlendState = BlendState.NonPremultiplied;
            device.RasterizerState = rasterizer;
            effect.CurrentTechnique.Passes[0].Apply();
            // Mesh 1 is drawn before mesh 0; with blending and depth writes both on, swapping them
            // can change which one shows through the other.
            model.Meshes[1].Draw();
            model.Meshes[0].Draw();
        }

        /// <summary>
        /// Binds the given effect to every part of every mesh; it must run after the model is
        /// loaded and before the first draw.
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
