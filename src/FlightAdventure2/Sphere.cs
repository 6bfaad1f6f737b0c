/*
 * Draws a list of spheres, each given as (x, y, z, radius), by scaling and placing one loaded
 * sphere model per entry under baseWorld with its own cloned lighting effect. Init stores the
 * device, and LoadContent loads the effect, model and texture and binds the effect to the model.
 * Draw sets the shared shader parameters once and then the transform for each sphere.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    class Sphere
    {
        public Model model = null;
        public Vector3 position;
        public Vector3 aircraftPosition;
        public Vector3 centerOfGravity = Vector3.Zero;
        public Vector3 rotation = Vector3.Zero;
        public Quaternion orientation;
        public float scale = 1.0f;

        public Matrix world;
        private GraphicsDevice device;
        public Effect effect = null;
        public Texture2D texture = null;
        /// <summary>
        /// Frame applied after each sphere's own scale and translation.
        /// </summary>
        public Matrix baseWorld;

        /// <summary>
        /// Each entry's W is used as the model's scale, so the drawn size is W times the model's
        /// own size.
        /// </summary>
        public List<Vector4> spheres;

        public void Init(GraphicsDevice Device)
        {
            this.device = Device;
        }

        public void LoadContent(ContentManager Content)
        {
            Effect baseEffect = Content.Load<Effect>("Effects\\AircraftShader");
            // Clone gives this instance its own parameter values, so the settings made in Draw do
            // not change the effect instance that ContentManager caches and hands to other
            // callers.
            effect = baseEffect.Clone();

            model = Content.Load<Model>("Sphere");
            texture = Content.Load<Texture2D>("Aircraft\\P51_8_small");
            // Must run before drawing so that every mesh part uses this effect.
            RemapModel(model, effect);
            effect.CurrentTechnique = effect.Techniques["SimpleLightNoTex"];

            position = new Vector3(0, 0, 0);
            rotation = new Vector3(0, 0, 0);

            scale = 1.0f;
        }

        public void Draw(Camera camera, Vector3 sunPosition, bool ShadowOnly, float visibility)
        {
            #region prepare effect
            Vector3 cameraPos = camera.cameraPosition;
            effect.CurrentTechnique = effect.Techniques["SimpleLightNoTex"];
            effect.Parameters["CamPosition"].SetValue(new Vector4(cameraPos.X, cameraPos.Y, cameraPos.Z, 0));
            effect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0));
            effect.Parameters["MeshTexture"].SetValue(texture);
            effect.Parameters["Glas"].SetValue(0); // special glass effect for cockpits... not here
            effect.Parameters["Inside"].SetValue(false); //inners light for cockpits
            effect.Parameters["Shadow"].SetValue(ShadowOnly);
            effect.Parameters["Visibility"].SetValue(visibility);
            effect.CurrentTechnique.Passes[0].Apply();
            #endregion

            // With no list, or an empty one, only the effect parameters are set and nothing is
            // drawn.
            if (spheres != null)
            {
                if (spheres.Count > 0)
                {
                    foreach (Vector4 sphereStructure in spheres)
                    {
                        // set temporal position and scale
                        this.position.X = sphereStructure.X;
                        this.position.Y = sphereStructure.Y;
                        this.position.Z = sphereStructure.Z;
                        // position and scale are overwritten for each sphere and keep the last
                        // entry's values after Draw returns.
                        this.scale = sphereStructure.W;

                        // draw sphere
                        world = Matrix.CreateScale(scale) * Matrix.CreateTranslation(position) * baseWorld;
                        effect.Parameters["Model"].SetValue(world);
                        effect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        // Applied again for each sphere so the new Model and ModelViewProj values
                        // reach the device before the meshes draw.
                        effect.CurrentTechnique.Passes[0].Apply();
                        foreach (ModelMesh mesh in model.Meshes)
                        {
                            mesh.Draw();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns the same effect to every part of every mesh, replacing whatever effect the model
        /// was loaded with.
        /// </summary>
        public static void RemapModel(Model model, Effect effect)
        {
            // Reset all model effects
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.Meshes[i];
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
            }
        }
    }
}
