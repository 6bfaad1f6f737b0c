/*
 * Draws one scaled, positioned model with a shadow-mapped shader, and separately draws 120 light
 * quads placed at fixed offsets from that model's position. Init must run before any drawing: it
 * stores the device, fixes the position and builds the light geometry (four vertices and six
 * indices per light) into GPU buffers. LoadContent loads private clones of the two shaders, the
 * textures and the model, and points every mesh part at the shadow shader. Each frame, Draw
 * renders the model. DrawRacingLights renders either every light after the first six or only the
 * light pairs a Racing object selects, with blinking and additive blending.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace FlightAdventure2
{
    /// <summary>
    /// Nothing here is drawable until both Init and LoadContent have run, because the device, model
    /// and effects are only assigned there.
    /// </summary>
    public class Pylons
    {
        
        public Model model = null;
        public Vector3 position;
        /// <summary>
        /// Draw applies these as yaw = Y, pitch = X, roll = Z, all in radians.
        /// </summary>
        public Vector3 rotation = Vector3.Zero;
        /// <summary>
        /// Init overrides this default with 100, and the scale only affects the model: light
        /// offsets are added unscaled.
        /// </summary>
        public float scale = 1.0f;
        /// <summary>
        /// Rebuilt at the start of every Draw call, so any value written from outside is
        /// overwritten before use.
        /// </summary>
        public Matrix world;
        
        /// <summary>
        /// After RemapModel this single clone is the effect of every mesh part, so parameters set
        /// once in Draw reach all parts.
        /// </summary>
        public Effect effect = null;

        public Effect lightEffect = null;
        public Texture2D texture = null;
        public Texture2D lightTexture = null;
        /// <summary>
        /// Assigned only by Init; both draw methods dereference it.
        /// </summary>
        GraphicsDevice device;

        /// <summary>
        /// 120 lights form 60 pairs, giving 480 vertices and 720 indices. It must match the number
        /// of offsets filled in Init and stay even, because corners are assigned one pair at a
        /// time.
        /// </summary>
        int lightNum  = 120;
        DynamicVertexBuffer lightVertices;
        TreeVertex[] lightVertexPositions;
        int[] lightIndices;
        IndexBuffer indexBuffer;

        public bool lightsOn = true;

        /// <summary>
        /// Only position is set here; device and buffers stay null until Init.
        /// </summary>
        public Pylons()
        {
            position = new Vector3();
        }

        public void Init(GraphicsDevice Device)
        {
            device = Device;
            // A fixed world position replaces whatever the caller set; every light below is placed
            // relative to it.
            position = new Vector3(5452.0f, 27.1f, -3682.4f);
            rotation = new Vector3(0.0f, 0.0f, 0.0f);
            scale = 100.0f;

            //--------------------------------------------------------------------

            lightVertexPositions = new TreeVertex[lightNum*4];

            // Offsets are listed in pairs (2k, 2k+1) whose two members lie a few units apart, e.g.
            // entries 0 and 1 are 3.6 apart along x. DrawRacingLights selects lights by pair
            // index.
            Vector3[] LightPositions = new Vector3[lightNum];
            LightPositions[0] = new Vector3(-1.8f, 1f, 0.3f);
            LightPositions[1] = new Vector3(1.8f, 1f, 0.3f);
            LightPositions[2] = new Vector3(92.7f, 6.2f, 63.4f);
            LightPositions[3] = new Vector3(92.1f, 6.2f, 59.8f);
            LightPositions[4] = new Vector3(166.1f, 36.0f, -154.0f);
            LightPositions[5] = new Vector3(162.4f, 36.0f, -153.9f);
            LightPositions[6] = new Vector3(-271.6f, 8.4f, -379.4f);
            LightPositions[7] = new Vector3(-267.9f, 8.4f, -379.4f);
            LightPositions[8] = new Vector3(-403.1f, 0.7f, -574.6f);
            LightPositions[9] = new Vector3(-399.6f, 0.7f, -575.5f);
            LightPositions[10] = new Vector3(-460.1f, -3.8f, -748.5f);
            LightPositions[11] = new Vector3(-456.6f, -3.8f, -749.7f);
            LightPositions[12] = new Vector3(-647.5f, 2.2f, -1112.4f);
            LightPositions[13] = new Vector3(-644.1f, 2.2f, -1110.9f);
            LightPositions[14] = new Vector3(-439.2f, 0.7f, -1257.6f);
            LightPositions[15] = new Vector3(-437.3f, 0.7f, -1254.4f);
            LightPositions[16] = new Vector3(61.4f, -3.9f, -1197.2f);
            LightPositions[17] = new Vector3(61.8f, -3.9f, -1193.5f);
            LightPositions[18] = new Vector3(253.7f, -11.6f, -1331.5f);
            LightPositions[19] = new Vector3(255.5f, -11.6f, -1328.3f);
            LightPositions[20] = new Vector3(501.4f, 1.4f, -1349.5f);
            LightPositions[21] = new Vector3(503.7f, 1.4f, -1346.7f);
            LightPositions[22] = new Vector3(836.5f, -11.6f, -1692.3f);
            LightPositions[23] = new Vector3(839.9f, -11.6f, -1690.8f);
            LightPositions[24] = new Vector3(1055.2f, -8.6f, -2124.5f);
            LightPositions[25] = new Vector3(1058.9f, -8.6f, -2124.5f);
            LightPositions[26] = new Vector3(1148.5f, -1.7f, -2326.7f);
            LightPositions[27] = new Vector3(1152.2f, -1.7f, -2326.7f);
            LightPositions[28] = new Vector3(1104.7f, -1.7f, -2639.3f);
            LightPositions[29] = new Vector3(1108.4f, -1.7f, -2639.3f);
            LightPositions[30] = new Vector3(987.9f, -5.6f, -2819.3f);
            LightPositions[31] = new Vector3(987.2f, -5.6f, -2815.7f);
            LightPositions[32] = new Vector3(-628.7f, -5.7f, 1694.2f);
            LightPositions[33] = new Vector3(-632.0f, -5.7f, 1695.9f);
            LightPositions[34] = new Vector3(-448.2f, -11.2f, 1836.1f);
            LightPositions[35] = new Vector3(-450.0f, -11.3f, 1839.3f);
            LightPositions[36] = new Vector3(-324.8f, -12.2f, 1852.6f);
            LightPositions[37] = new Vector3(-322.6f, -12.2f, 1855.5f);
            LightPositions[38] = new Vector3(-209.5f, -11.6f, 1775.0f);
            LightPositions[39] = new Vector3(-209.5f, -11.6f, 1778.7f);
            LightPositions[40] = new Vector3(100.8f, -9.7f, 2090.3f);
            LightPositions[41] = new Vector3(100.9f, -9.7f, 2094.0f);
            LightPositions[42] = new Vector3(239.7f, -9.0f, 2147.9f);
            LightPositions[43] = new Vector3(237.0f, -9.0f, 2150.5f);
            LightPositions[44] = new Vector3(605.7f, 12.6f, 2586.4f);
            LightPositions[45] = new Vector3(603.8f, 12.6f, 2589.6f);
            LightPositions[46] = new Vector3(74.0f, -2.4f, 2647.8f);
            LightPositions[47] = new Vector3(73.9f, -2.4f, 2651.5f);
            LightPositions[48] = new Vector3(-329.1f, -6.8f, 3002.3f);
            LightPositions[49] = new Vector3(-327.6f, -6.8f, 3005.7f);
            LightPositions[50] = new Vector3(-650.4f, -10.6f, 3235.8f);
            LightPositions[51] = new Vector3(-649.3f, -10.6f, 3239.3f);
            LightPositions[52] = new Vector3(-898.1f, 28.3f, 3249.2f);
            LightPositions[53] = new Vector3(-898.0f, 28.3f, 3252.9f);
            LightPositions[54] = new Vector3(-958.0f, 83.9f, 610.9f);
            LightPositions[55] = new Vector3(-961.5f, 83.9f, 609.7f);
            LightPositions[56] = new Vector3(-1220.4f, 51.1f, 935.8f);
            LightPositions[57] = new Vector3(-1223.2f, 51.1f, 933.4f);
            LightPositions[58] = new Vector3(-1352.0f, 50.5f, 989.6f);
            LightPositions[59] = new Vector3(-1351.9f, 50.5f, 985.9f);
            LightPositions[60] = new Vector3(-1562.0f, 60.7f, 735.4f);
            LightPositions[61] = new Vector3(-1558.3f, 60.6f, 735.0f);
            LightPositions[62] = new Vector3(-1621.1f, 51.5f, 571.4f);
            LightPositions[63] = new Vector3(-1618.1f, 51.4f, 569.3f);
            LightPositions[64] = new Vector3(-1709.9f, 53.2f, 479.1f);
            LightPositions[65] = new Vector3(-1706.2f, 53.2f, 479.0f);
            LightPositions[66] = new Vector3(-1734.2f, 92.7f, 316.6f);
            LightPositions[67] = new Vector3(-1730.6f, 92.7f, 316.5f);
            LightPositions[68] = new Vector3(303.2f, 5.4f, 147.2f);
            LightPositions[69] = new Vector3(303.3f, 5.4f, 150.9f);
            LightPositions[70] = new Vector3(542.3f, 5.0f, 150.0f);
            LightPositions[71] = new Vector3(539.9f, 5.0f, 152.8f);
            LightPositions[72] = new Vector3(649.4f, 69.0f, 293.6f);
            LightPositions[73] = new Vector3(645.7f, 69.0f, 293.5f);
            LightPositions[74] = new Vector3(612.2f, 43.9f, 525.7f);
            LightPositions[75] = new Vector3(609.6f, 43.9f, 523.1f);
            LightPositions[76] = new Vector3(351.9f, 21.4f, 590.5f);
            LightPositions[77] = new Vector3(351.2f, 21.4f, 586.9f);
            LightPositions[78] = new Vector3(17.3f, 7.5f, 576.5f);
            LightPositions[79] = new Vector3(19.7f, 7.5f, 573.6f);
            LightPositions[80] = new Vector3(-223.8f, 15.4f, 265.4f);
            LightPositions[81] = new Vector3(-221.5f, 15.4f, 262.6f);
            LightPositions[82] = new Vector3(-419.8f, 2.9f, -194.3f);
            LightPositions[83] = new Vector3(-418.0f, 2.9f, -197.5f);
            LightPositions[84] = new Vector3(-681.7f, 7.9f, -282.0f);
            LightPositions[85] = new Vector3(-679.9f, 7.9f, -285.2f);
            LightPositions[86] = new Vector3(-899.0f, 15.4f, -574.5f);
            LightPositions[87] = new Vector3(-897.8f, 15.4f, -578.0f);
            LightPositions[88] = new Vector3(-1141.9f, 10.7f, -458.1f);
            LightPositions[89] = new Vector3(-1145.6f, 10.7f, -458.0f);
            LightPositions[90] = new Vector3(-1365.0f, 20.0f, -292.4f);
            LightPositions[91] = new Vector3(-1365.5f, 20.0f, -296.0f);
            LightPositions[92] = new Vector3(-1609.2f, 53.0f, -279.5f);
            LightPositions[93] = new Vector3(-1610.9f, 53.0f, -282.8f);
            LightPositions[94] = new Vector3(-1669.1f, 29.6f, -138.4f);
            LightPositions[95] = new Vector3(-1672.0f, 29.6f, -140.7f);
            LightPositions[96] = new Vector3(-1769.6f, 21.6f, 14.9f);
            LightPositions[97] = new Vector3(-1773.1f, 21.6f, 13.7f);
            LightPositions[98] = new Vector3(-1856.8f, 71.9f, 138.0f);
            LightPositions[99] = new Vector3(-1859.1f, 71.9f, 135.1f);
            LightPositions[100] = new Vector3(-1644.0f, 3.5f, 3089.7f);
            LightPositions[101] = new Vector3(-1640.3f, 3.5f, 3089.7f);
            LightPositions[102] = new Vector3(-1684.1f, 0.9f, 2894.7f);
            LightPositions[103] = new Vector3(-1681.4f, 0.9f, 2892.2f);
            LightPositions[104] = new Vector3(-1799.4f, 26.5f, 2781.6f);
            LightPositions[105] = new Vector3(-1796.7f, 26.5f, 2779.2f);
            LightPositions[106] = new Vector3(-2085.3f, 13.0f, 2468.4f);
            LightPositions[107] = new Vector3(-2082.5f, 13.0f, 2465.9f);
            LightPositions[108] = new Vector3(-2268.1f, 11.1f, 2210.4f);
            LightPositions[109] = new Vector3(-2264.9f, 11.1f, 2208.6f);
            LightPositions[110] = new Vector3(-2363.7f, 27.9f, 1551.9f);
            LightPositions[111] = new Vector3(-2360.4f, 27.9f, 1550.2f);
            LightPositions[112] = new Vector3(-2522.8f, -8.6f, 1268.9f);
            LightPositions[113] = new Vector3(-2519.6f, -8.6f, 1267.1f);
            LightPositions[114] = new Vector3(-2571.9f, 13.9f, 921.3f);
            LightPositions[115] = new Vector3(-2568.5f, 13.9f, 920.0f);
            LightPositions[116] = new Vector3(-2818.5f, 14.7f, 284.1f);
            LightPositions[117] = new Vector3(-2814.8f, 14.7f, 283.7f);
            LightPositions[118] = new Vector3(-2785.1f, 43.4f, -207.3f);
            LightPositions[119] = new Vector3(-2781.4f, 43.4f, -207.8f);

            // All four vertices of a light get the same world position; they differ only in the
            // Corner values set below.
            for (int i = 0; i < lightNum; i++)
            {
                lightVertexPositions[i * 4].Position = position + LightPositions[i];
                lightVertexPositions[i * 4 + 1].Position = position + LightPositions[i];
                lightVertexPositions[i * 4 + 2].Position = position + LightPositions[i];
                lightVertexPositions[i * 4 + 3].Position = position + LightPositions[i];
            }

            // One iteration per pair: vertices i*8..i*8+3 belong to the pair's first light, and
            // i*8+4..i*8+7 to its second. Corner x,y run through (0,0),(2,0),(2,2),(0,2) in the
            // order the indices use. The first light carries z=1, w=0 and the second z=0, w=2, so
            // the two members of a pair are tagged differently. An odd lightNum would leave the
            // last light's corners at zero.
            for (int i = 0; i < lightNum / 2; i++)
            {
                //x derecha, y arriba, z cerca/lejos
                lightVertexPositions[i * 8].Corner     = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(0.0f, 0.0f, 1.0f, 0);
                lightVertexPositions[i * 8 + 1].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(2.0f, 0.0f, 1.0f, 0);
                lightVertexPositions[i * 8 + 2].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(2.0f, 2.0f, 1.0f, 0);
                lightVertexPositions[i * 8 + 3].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(0.0f, 2.0f, 1.0f, 0);
                lightVertexPositions[i * 8 + 4].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(0.0f, 0.0f, 0.0f, 2.0f);
                lightVertexPositions[i * 8 + 5].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(2.0f, 0.0f, 0.0f, 2.0f);
                lightVertexPositions[i * 8 + 6].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(2.0f, 2.0f, 0.0f, 2.0f);
                lightVertexPositions[i * 8 + 7].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Byte4(0.0f, 2.0f, 0.0f, 2.0f);
            }

            lightIndices = new int[lightNum * 6];

            // Two triangles per light, (4i, 4i+1, 4i+2) and (4i, 4i+2, 4i+3); light 1, for
            // example, uses 4,5,6 and 4,6,7. Indices for light 0 start at vertex 0, so the draw
            // call's baseVertex can shift the same index run onto any later light.
            for (int i = 0; i < lightNum; i++)
            {
                lightIndices[i * 6] = i * 4;
                lightIndices[i * 6 + 1] = i * 4 + 1;
                lightIndices[i * 6 + 2] = i * 4 + 2;
                lightIndices[i * 6 + 3] = i * 4;
                lightIndices[i * 6 + 4] = i * 4 + 2;
                lightIndices[i * 6 + 5] = i * 4 + 3;
            }

            // Both buffers are sized exactly to the arrays and uploaded once here; nothing shown
            // rewrites them afterwards.
            lightVertices = new DynamicVertexBuffer(device, TreeVertex.VertexDeclaration, lightNum * 4, BufferUsage.WriteOnly);
            lightVertices.SetData(lightVertexPositions);
            indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, lightIndices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(lightIndices);
            
        }

        public void LoadContent(ContentManager Content)
        {

            //Efecto
            Effect effectAux  = Content.Load<Effect>("Effects\\EnvironmentShadowShader");
            // ContentManager hands back one cached instance per asset name, so cloning lets this
            // object set its own parameter values without changing other users of the same shader.
            this.effect = effectAux.Clone();

            Effect lightEffectAux = Content.Load<Effect>("Effects\\AircraftShader");
            this.lightEffect = lightEffectAux.Clone();

            lightTexture = Content.Load<Texture2D>("Effects\\Light4_s");

            //Modelo
            model = Content.Load<Model>("Buildings\\Track7_conv");
            texture = Content.Load<Texture2D>("Buildings\\Airport_Basics_marker5");

            // This must happen before Draw, because mesh.Draw renders each part with whatever
            // effect the part currently holds.
            RemapModel(model, effect);
            effect.CurrentTechnique = effect.Techniques["BuildingWithShadow"];
        }


        public void Draw(Camera camera, RasterizerState rasterizer, AircraftObject aircraft, AircraftObject aircraft2, 
                    Terrain terrain, Vector3 sunPosition, Camera shadowCamera1, Camera shadowCamera2, Texture shadowTexture1, Texture shadowTexture2, 
                    bool useSecondShadow)
        {
            double angleRight = 0;
            if (camera.insideAircraft)
            {
                double costCamUp = Vector3.Dot(camera.cameraRight, Vector3.UnitY);
                angleRight = Math.Acos(costCamUp);
                angleRight = angleRight - (Math.PI / 2);
                if (camera.cameraUp.Y < 0)
                    angleRight = Math.PI - angleRight;
            }

            
            // Row-vector order: rotate, then scale, then translate, so the position itself is
            // never scaled.
            world = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(position);

            // Resets device state, since DrawRacingLights leaves additive blending, read-only
            // depth and no culling set on the device.
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = rasterizer;

            effect.CurrentTechnique = effect.Techniques["BuildingWithShadow"];
            effect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition.X, camera.cameraPosition.Y, camera.cameraPosition.Z, 0));
            effect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0));
            effect.Parameters["ObjectTexture"].SetValue(texture);
            effect.Parameters["ObjectScale"].SetValue(scale);
            effect.Parameters["ObjectPosition"].SetValue(position);
            // Measured from the first aircraft's position to the sun position, in world units.
            effect.Parameters["aircraftSunDistance"].SetValue((aircraft.position - sunPosition).Length());
            // Second-shadow values are written only when useSecondShadow is true. Otherwise
            // aircraft2, shadowCamera2 and shadowTexture2 are never read, and the shader keeps
            // whatever values it was last given.
            if(useSecondShadow)
                effect.Parameters["aircraftSunDistance2"].SetValue((aircraft2.position - sunPosition).Length());
            effect.Parameters["SkyTexture"].SetValue(terrain.sky);

            effect.Parameters["Model"].SetValue(world);
            // Includes world because the mesh vertices are in model space, unlike the light
            // vertices, which Init stored already in world space.
            effect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            
            // Maps the model's vertices into the first shadow camera's clip space so the shader
            // can look them up in ShadowTexture1.
            effect.Parameters["LightViewProj1"].SetValue(world * shadowCamera1.cameraViewMatrix * shadowCamera1.cameraProjectionMatrix);
            effect.Parameters["useSecondShadow"].SetValue(useSecondShadow);
            if (useSecondShadow)
                effect.Parameters["LightViewProj2"].SetValue(world * shadowCamera2.cameraViewMatrix * shadowCamera2.cameraProjectionMatrix);                    
            effect.Parameters["ShadowTexture1"].SetValue(shadowTexture1);
            if (useSecondShadow)
                effect.Parameters["ShadowTexture2"].SetValue(shadowTexture2);
            // mesh.Draw below renders each part with its assigned effect, which is this same
            // clone, so every value set above applies to all meshes.
            effect.CurrentTechnique.Passes[0].Apply();
            
            //Draw
            foreach (ModelMesh mesh in model.Meshes)
            {
                mesh.Draw();
            }
        }



        /// <summary>
        /// Draws the blinking light quads. With all set it draws lights 6 to 119; otherwise it
        /// draws only the pairs race reports, and nothing if that count is zero.
        /// </summary>
        public void DrawRacingLights(Camera camera, Vector3 sunPosition, Racing race, float time, bool all)
        {
            double angleRight = 0;
            // Rolls the sprites with the cockpit view. Acos of the dot of cameraRight with world
            // up gives 0..π, which minus π/2 becomes -π/2..π/2, and it is mirrored when the camera
            // is upside down. Example: right tilted 30° upward gives dot 0.5, acos π/3, angle
            // -π/6. Outside the aircraft it stays 0. cameraRight must be unit length to keep the
            // dot inside Acos's domain.
            if (camera.insideAircraft)
            {
                double costCamUp = Vector3.Dot(camera.cameraRight, Vector3.UnitY);
                angleRight = Math.Acos(costCamUp);
                angleRight = angleRight - (Math.PI / 2);
                if (camera.cameraUp.Y < 0)
                    angleRight = Math.PI - angleRight;
            }


            lightEffect.CurrentTechnique = lightEffect.Techniques["Light"];
            lightEffect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition.X, camera.cameraPosition.Y, camera.cameraPosition.Z, 0));
            lightEffect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0));

            lightEffect.Parameters["SpriteTexture"].SetValue(lightTexture);
            // No world matrix, because the light vertices already hold world positions.
            lightEffect.Parameters["ModelViewProj"].SetValue(camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            lightEffect.Parameters["Proj"].SetValue(camera.cameraProjectionMatrix);
            // With a 16:9 viewport this is (0.5/1.778, -0.5) ≈ (0.281, -0.5).
            lightEffect.Parameters["ViewportScale"].SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
            // (sin(2t)+1)/2 oscillates between 0 and 1 with period π in the units of time. t = 0
            // gives 0.5, and t = π/4 gives sin(π/2) = 1, so 1.
            lightEffect.Parameters["Visibility"].SetValue((Convert.ToSingle(Math.Sin((Convert.ToDouble(time) * 2))) + 1) / 2);
            lightEffect.Parameters["rotation"].SetValue(Convert.ToSingle(-angleRight));
          
            device.SetVertexBuffer(lightVertices);
            device.Indices = indexBuffer;
            
            // No culling, so the quads show whichever way their winding faces.
            device.RasterizerState = RasterizerState.CullNone;

            lightEffect.Parameters["AlphaTestDirection"].SetValue(-1f);
            
            
            // Additive blending with depth testing but no depth writes, so overlapping lights add
            // up instead of hiding each other, while solid geometry drawn earlier still hides
            // them.
            device.BlendState = BlendState.Additive;
            device.DepthStencilState = DepthStencilState.DepthRead;

            // The pass is applied once before the draw calls below, which use whatever state it
            // set.
            lightEffect.CurrentTechnique.Passes[0].Apply();

            if (all)
            {
                // baseVertex 24 skips lights 0 to 5 (three pairs). 456 vertices and (120-6)*2 =
                // 228 triangles cover the remaining 114 lights, 6 through 119.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 6 * 4, 0, (lightNum - 6) * 4, 0, (lightNum - 6) * 2);
            }
            else
            {
                // Pair p from race maps to pair p+3, matching the three pairs skipped above.
                // Example: base 0 with 2 pairs gives baseVertex 24, 16 vertices and 8 triangles,
                // which are lights 6 to 9. GetLightBase() + 3 + pair count must not exceed 60, or
                // the range runs past the buffer.
                if (race.GetNumberOfLightPairs() > 0)
                {
                    //draw inline
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, (race.GetLightBase() + 3) * 2 * 4, 0, race.GetNumberOfLightPairs() * 2 * 4, 0, race.GetNumberOfLightPairs() * 2 * 2); 
                }
            }
            
        }

        /// <summary>
        /// Replaces the effect of every part of every mesh with the one given instance, dropping
        /// the effects the parts held before. Because the instance is shared, later parameter
        /// changes apply to all parts at once.
        /// </summary>
        public static void RemapModel(Model model, Effect effect)
        {
            for (int meshCounter = 0; meshCounter < model.Meshes.Count; meshCounter++)
            {
                ModelMesh mesh = model.Meshes[meshCounter];

                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
            }
        }
        
    }
}
