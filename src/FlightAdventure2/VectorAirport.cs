/*
 * Draws the airport ground model around a fixed position, switching three regions between coarse
 * and detailed meshes by camera distance and drawing a further pair of meshes only while the
 * camera is within 1500 units. Init computes the three region centres from position and scale.
 * LoadContent loads the model, two textures and a cloned effect and sets the technique and sky
 * colours once. Draw sets per-frame shader inputs, including textures taken from the terrain, then
 * draws the meshes in groups, setting shader flags between groups.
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
    class VectorAirport
    {
        public Matrix world;

        public Model model = null;
        public Vector3 position = Vector3.Zero;
        public Vector3 rotation = Vector3.Zero;

        public float scale = 8.0f;

        public Effect effect = null;

        public Texture2D texture = null;
        public Texture2D textureCoarse = null;

        GraphicsDevice device;

        /// <summary>
        /// Region centres in world space, fixed in Init; they ignore rotation, and changing
        /// position or scale later does not move them.
        /// </summary>
        Vector3 centerUpper = Vector3.Zero;
        Vector3 centerMiddle = Vector3.Zero;
        Vector3 centerLower = Vector3.Zero;

        bool ShowUpperDetail = false;
        bool ShowMiddleDetail = false;
        bool ShowLowerDetail = false;

        /// <summary>
        /// Camera-to-centre distance below which a region swaps to its detailed mesh; it is
        /// measured in 3D, so camera height counts too.
        /// </summary>
        float detailSwitchDistance = 50.0f;

        public VectorAirport()
        {
        }

        public void Init(GraphicsDevice Device)
        {
            device = Device;
            position = new Vector3(5352f, 25f, -3808f);
            rotation = new Vector3(0f, 0f, 0f);
            scale = 8.0f;

            centerUpper = position;
            centerMiddle = position;
            centerLower = position;

            // With scale 8 the X and Z offsets are (28, 24), (56, 64) and (84, 104), giving
            // centres (5380, 25, -3784), (5408, 25, -3744) and (5436, 25, -3704).
            centerUpper.X += 3.5f * scale;
            centerUpper.Z += 3.0f * scale;

            centerMiddle.X += 7.0f * scale;
            centerMiddle.Z += 8.0f * scale;

            centerLower.X += 10.5f * scale;
            centerLower.Z += 13.0f * scale;
        }

        public void LoadContent(ContentManager Content)
        {
            
            Effect _effect = Content.Load<Effect>("Effects\\EnvironmentShadowShader");
            effect = _effect.Clone();
            model = Content.Load<Model>("Buildings\\airport20_conv");
            texture = Content.Load<Texture2D>("Buildings\\Airport_Basics_marker5");
            textureCoarse = Content.Load<Texture2D>("Buildings\\Airport_D_Texture8");
            

            RemapModel(model, effect);
            // The technique is set only here; Draw never changes it.
            effect.CurrentTechnique = effect.Techniques["SimpleLightNoCulling"];

            // Draw never overwrites the sky colours, so these values stay in this cloned effect
            // for every frame.
            effect.Parameters["BrightSky"].SetValue(new Vector3(0.68f, 0.85f, 0.9f));
            effect.Parameters["DarkSky"].SetValue(new Vector3(0.4f, 0.48f, 0.8f));
        }

        /// <summary>
        /// Single-shadow overload: passes false and nulls for the second shadow camera and texture,
        /// which the main overload reads only when useSecondShadow is true.
        /// </summary>
        public void Draw(Camera camera, RasterizerState rasterizer, Terrain terrain, Matrix Shadow1, Matrix Shadow2, Matrix Shadow3, Camera shadowCamera1, Texture2D shadowTexture1)
        {
            Draw(camera, rasterizer, terrain, false, Shadow1, Shadow2, Shadow3, shadowCamera1, shadowTexture1, null, null);
        }

        public void Draw(Camera camera, RasterizerState rasterizer, Terrain terrain, bool useSecondShadow, Matrix Shadow1, Matrix Shadow2, Matrix Shadow3, Camera shadowCamera1, Texture2D shadowTexture1, Camera shadowCamera2, Texture2D shadowTexture2)
        {
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = rasterizer;

            effect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition.X, camera.cameraPosition.Y, camera.cameraPosition.Z, 0));

            //shadow stuff
            effect.Parameters["useSecondShadow"].SetValue(useSecondShadow);
            effect.Parameters["ShadowTexture1"].SetValue(shadowTexture1);
            if (useSecondShadow)
            {
                effect.Parameters["ShadowTexture2"].SetValue(shadowTexture2);
            }

            effect.Parameters["textureAvailable"].SetValue(true);

            effect.Parameters["SurfaceTexture"].SetValue(texture);
            effect.Parameters["AirportTexture"].SetValue(textureCoarse);
            // When the terrain returns no fine texture, useTerrainTexture is turned off below, so
            // the shader is told not to use it.
            Texture2D fineTexture = terrain.surface.GetFineTexture(10, 8);
            effect.Parameters["SurfaceTexture2"].SetValue(fineTexture);
            effect.Parameters["SurfaceTexture3"].SetValue(terrain.surface.GetCoarseTexture(10, 8));
            effect.Parameters["SkyTexture"].SetValue(terrain.sky);
            effect.Parameters["SurfaceTexture2_Detail"].SetValue(terrain.detail);
            effect.Parameters["TexCorrection"].SetValue(new Vector4(5, 4, 1, 1));
            if (fineTexture == null)
            {
                effect.Parameters["useTerrainTexture"].SetValue(false);
            }
            else
            {
                effect.Parameters["useTerrainTexture"].SetValue(true);
            }
            effect.Parameters["usePixelFog"].SetValue(true);
            // The float is cast first, so the shader parameter receives the integer -50.
            effect.Parameters["SeaLevel"].SetValue((int)-50f);

            // Each flag is true only when the camera is strictly closer than 50 units to that
            // region's centre, so 49.9 counts but 50 does not.
            if ((camera.cameraPosition - centerUpper).Length() < detailSwitchDistance)
            {
                ShowUpperDetail = true;
            }
            else
            {
                ShowUpperDetail = false;
            }

            if ((camera.cameraPosition - centerMiddle).Length() < detailSwitchDistance)
            {
                ShowMiddleDetail = true;
            }
            else
            {
                ShowMiddleDetail = false;
            }

            if ((camera.cameraPosition - centerLower).Length() < detailSwitchDistance)
            {
                ShowLowerDetail = true;
            }
            else
            {
                ShowLowerDetail = false;
            }

            world = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                * Matrix.CreateScale(scale)
                * Matrix.CreateTranslation(position);

            effect.Parameters["Model"].SetValue(world);
            effect.Parameters["ModelViewProj"].SetValue(Matrix.Multiply(Matrix.Multiply(world, camera.cameraViewMatrix), camera.cameraProjectionMatrix));
            effect.Parameters["LightViewProj1"].SetValue(Matrix.Multiply(Matrix.Multiply(world, shadowCamera1.cameraViewMatrix), shadowCamera1.cameraProjectionMatrix));

            if (useSecondShadow)
            {
                effect.Parameters["LightViewProj2"].SetValue(Matrix.Multiply(Matrix.Multiply(world, shadowCamera2.cameraViewMatrix), shadowCamera2.cameraProjectionMatrix));
            }

            // Each region is drawn by exactly one of its two meshes: lower by 2 or 5, middle by 3
            // or 6, upper by 4 or 7. The coarse set is drawn with useCoarseAirport on and the
            // detailed set with it off.
            effect.Parameters["useCoarseAirport"].SetValue(true);
            effect.CurrentTechnique.Passes[0].Apply();

            //Draw terrain with airport texture only
            if (!ShowLowerDetail)
            {
                model.Meshes[2].Draw(); 
            }
            if (!ShowMiddleDetail)
            {
                model.Meshes[3].Draw();
            }
            if (!ShowUpperDetail)
            {
                model.Meshes[4].Draw();
            }

            effect.Parameters["useCoarseAirport"].SetValue(false);
            effect.CurrentTechnique.Passes[0].Apply();

            if (ShowLowerDetail)
            {
                model.Meshes[5].Draw();
            }
            if (ShowMiddleDetail)
            {
                model.Meshes[6].Draw();
            }
            if (ShowUpperDetail)
            {
                model.Meshes[7].Draw();
            }

            // Distance to the middle centre decides whether meshes 1 and 0 are drawn at all; at
            // 1500 units or more neither is.
            float len = (camera.cameraPosition - centerMiddle).Length();
            if (len < 1500)
            {
                // Mesh 1 uses the unshifted world matrix; only mesh 0 uses the offset computed
                // below.
                model.Meshes[1].Draw();

                // Beyond 75 units mesh 0 sinks by (len - 50) / 100, so at 575 units it is drawn
                // 5.25 units below position and at 1499 units 14.49 below.
                if (len > detailSwitchDistance * 1.5f)
                {
                    len -= detailSwitchDistance;
                    len /= 100;
                    world = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                    * Matrix.CreateScale(scale)
                    * Matrix.CreateTranslation(new Vector3(position.X, position.Y - len, position.Z));

                    // Only Model and ModelViewProj are refreshed for the shifted matrix, and the
                    // world field keeps this shifted value after Draw returns.
                    effect.Parameters["Model"].SetValue(world);
                    effect.Parameters["ModelViewProj"].SetValue(Matrix.Multiply(Matrix.Multiply(world, camera.cameraViewMatrix), camera.cameraProjectionMatrix));
                    effect.CurrentTechnique.Passes[0].Apply();
                }
                else
                {
                    //move airport skyboxes up or down, depending on camera height.
                    float skyboxAdd = camera.cameraPosition.Y - 25;
                    // Height above 25 is divided by 100, and anything under 0.1 counts as zero. A
                    // camera at Y 45 gives 0.2, putting mesh 0 0.04 above position, while a camera
                    // at or below Y 25 leaves it 0.24 above.
                    if (skyboxAdd < 0.1f)
                    {
                        skyboxAdd = 0;
                    }
                    else
                    {
                        skyboxAdd /= 100;
                    }
                    world = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                    * Matrix.CreateScale(scale)
                    * Matrix.CreateTranslation(new Vector3(position.X, position.Y + 0.24f - skyboxAdd, position.Z));

                    effect.Parameters["Model"].SetValue(world);
                    effect.Parameters["ModelViewProj"].SetValue(Matrix.Multiply(Matrix.Multiply(world, camera.cameraViewMatrix), camera.cameraProjectionMatrix));
                    effect.CurrentTechnique.Passes[0].Apply();
                }
                model.Meshes[0].Draw();
            }
        }

        /// <summary>
        /// Binds the given effect to every part of every mesh, so the mesh draws in Draw all use
        /// the cloned effect; it must run after the model is loaded.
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
