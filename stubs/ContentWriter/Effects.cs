// Writes blank placeholder art for the game, a stand-in for the content tools: the two effects,
// in MonoGame's compiled form for OpenGL (MGFX version 10, profile 0, shaders as GLSL source).
// Each has every parameter the code sets, with the type it passes (an int passed as float, bool
// as bool), and every technique it names with one pass; the shaders transform the position and
// draw the sampled texture, models lit from the sun's direction, the map with dots at the aircraft.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ContentWriter
{
    static class Effects
    {
        public static void Write(Output output)
        {
            output.Write("Effects/AircraftShader.xnb", Xnb.Build("Microsoft.Xna.Framework.Content.EffectReader", w =>
            {
                byte[] code = AircraftShader();
                w.Write(code.Length);
                w.Write(code);
            }));
            output.Write("Effects/EnvironmentShadowShader.xnb", Xnb.Build("Microsoft.Xna.Framework.Content.EffectReader", w =>
            {
                byte[] code = EnvironmentShadowShader();
                w.Write(code.Length);
                w.Write(code);
            }));
        }

        /// <summary>Aircraft, sprites (smoke, trees, race lights) and the menu cube.</summary>
        static byte[] AircraftShader()
        {
            Mgfx e = new Mgfx("AircraftShader");
            e.Matrix("ModelViewProj", 0);
            e.Matrix("Model", 4);
            e.Matrix("Proj", 8);
            e.Vector("CamPosition", 4);
            e.Vector("DirectionalLight", 4);
            e.Texture("MeshTexture");
            e.Texture("SpriteTexture");
            e.Float("Cockpit");
            e.Float("Glas", -1, 1);
            e.Bool("Inside");
            e.Bool("Shadow");
            e.Bool("debug");
            e.Float("Visibility", -1, 0);
            e.Vector("ambient", 3);
            e.Vector("ViewportScale", 2);
            e.Float("rotation");
            e.Float("time");
            e.Float("timeStart");
            e.Float("maxAge");
            e.Float("size", 12);
            e.Vector("fire", 2);
            e.Vector("smokeDirection", 3);
            e.Float("AlphaTestDirection");

            // VertexPositionNormalTexture models and the menu cube, lit.
            int model = e.VertexShader(Lit, "vs_v0", VertexElementUsage.Position, 0,
                                       "vs_v1", VertexElementUsage.Normal, 0, "vs_v2", VertexElementUsage.TextureCoordinate, 0);
            // ParticleVertex smoke and fire: a quad of half size 'size' around POSITION1.
            int particle = e.VertexShader(Billboard("vs_uniforms_vec4[12].x"), "vs_v0", VertexElementUsage.Position, 0,
                                          "vs_v1", VertexElementUsage.Position, 1);
            // TreeVertex trees and race lights: the half size (world units of 10 m) grows with
            // the size class in Corner.z (trees 8 to 15, lights 0 or 1).
            int sprite = e.VertexShader(Billboard("0.2 + 0.1 * vs_v0.z"), "vs_v0", VertexElementUsage.Position, 0,
                                        "vs_v1", VertexElementUsage.Position, 1);

            // Visibility fades the aircraft (and the propeller disc); Glas makes the canopy see-through.
            int mesh = e.PixelShader(@"
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    float alpha = c.a * clamp(ps_uniforms_vec4[0].x, 0.0, 1.0) * (1.0 - 0.7 * ps_uniforms_vec4[1].x);
    gl_FragColor = vec4(c.rgb * vFrontColor.rgb, alpha);", "MeshTexture", false);
            int flat = e.PixelShader(@"
    gl_FragColor = vec4(vec3(0.6) * vFrontColor.rgb, clamp(ps_uniforms_vec4[0].x, 0.0, 1.0));", null, false);
            int texture = e.PixelShader(@"
    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy);", "SpriteTexture", false);
            // The menu page on an opaque slate backdrop, faded in with Visibility.
            int menu = e.PixelShader(@"
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    gl_FragColor = vec4(mix(vec3(0.75, 0.78, 0.82), c.rgb, c.a), clamp(ps_uniforms_vec4[0].x, 0.0, 1.0));", "SpriteTexture", false);

            e.Technique("SimpleLight", model, mesh);
            e.Technique("SimpleLightNoZBuffer", model, mesh);
            e.Technique("SimpleLightNoTex", model, flat);
            e.Technique("Menu", model, menu);
            e.Technique("Smoke", particle, texture);
            e.Technique("PointSprite", sprite, texture);
            e.Technique("Light", sprite, texture);
            return e.ToArray();
        }

        /// <summary>Terrain, sky, map, airport and buildings.</summary>
        static byte[] EnvironmentShadowShader()
        {
            Mgfx e = new Mgfx("EnvironmentShadowShader");
            e.Matrix("ModelViewProj", 0);
            e.Matrix("Model", 4);
            e.Matrix("LightViewProj1");
            e.Matrix("LightViewProj2");
            e.Vector("CamPosition", 4);
            e.Vector("DirectionalLight", 4);
            foreach (string name in new[] { "MaterialColor", "AmbientColor", "SpecularColor", "BrightSky", "DarkSky", "ObjectPosition" })
                e.Vector(name, 3);
            e.Vector("AircraftPosition", 3, -1, 0);
            e.Vector("AircraftOpponentPosition", 3, -1, 1);
            e.Vector("TexCorrection", 4, 8);
            foreach (string name in new[] { "Time", "SeaLevel", "ObjectScale", "aircraftSunDistance", "aircraftSunDistance2" })
                e.Float(name);
            e.Bool("showOpponent", 2);
            foreach (string name in new[] { "demo", "useSecondShadow", "usePixelFog", "textureAvailable",
                                            "useTerrainTexture", "useCoarseAirport" })
                e.Bool(name);
            foreach (string name in new[] { "WaterSurface", "SurfaceTexture2_Detail", "SurfaceTexture2", "SurfaceTexture3",
                                            "SurfaceTexture4", "SurfaceTexture", "AirportTexture", "ObjectTexture",
                                            "ShadowTexture1", "ShadowTexture2" })
                e.Texture(name);
            e.Texture("SkyTexture", true);

            // Buildings, airport and map: VertexPositionNormalTexture, lit.
            int model = e.VertexShader(Lit, "vs_v0", VertexElementUsage.Position, 0,
                                       "vs_v1", VertexElementUsage.Normal, 0, "vs_v2", VertexElementUsage.TextureCoordinate, 0);
            // Terrain cells (TerrainVertex, position only) and the horizon: one texture repeat a cell.
            int terrain = e.VertexShader(@"
    vec4 p = vec4(vs_v0.xyz, 1.0);
    gl_Position = TRANSFORM(p, 0);
    vFrontColor = vec4(1.0);
    vTexCoord0 = vec4(TRANSFORM(p, 4).xz / 512.0, 0.0, 0.0);", "vs_v0", VertexElementUsage.Position, 0);
            // Map quarter: the quad shifted by TexCorrection; its map position (x, z) passed on in zw.
            int mapQuarter = e.VertexShader(@"
    vec4 p = vec4(vs_v0.xyz + vs_uniforms_vec4[8].xyz, 1.0);
    gl_Position = TRANSFORM(p, 0);
    vFrontColor = vec4(1.0);
    vTexCoord0 = vec4(vs_v2.xy, p.xz);", "vs_v0", VertexElementUsage.Position, 0, "vs_v2", VertexElementUsage.TextureCoordinate, 0);
            // Sky box: the cube texture looked up in the direction of the vertex.
            int sky = e.VertexShader(@"
    gl_Position = TRANSFORM(vec4(vs_v0.xyz, 1.0), 0);
    vFrontColor = vec4(1.0);
    vTexCoord0 = vec4(vs_v0.xyz, 0.0);", "vs_v0", VertexElementUsage.Position, 0);

            int ground = e.PixelShader(@"
    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy);", "SurfaceTexture3", false);
            // The map's land, with a yellow dot at the aircraft and a red one at the opponent if shown.
            int mapColour = e.PixelShader(@"
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    if (distance(vTexCoord0.zw, ps_uniforms_vec4[0].xz) < 8.0)
        c = vec4(1.0, 0.9, 0.0, 1.0);
    if (ps_uniforms_vec4[2].x > 0.5 && distance(vTexCoord0.zw, ps_uniforms_vec4[1].xz) < 8.0)
        c = vec4(1.0, 0.1, 0.1, 1.0);
    gl_FragColor = c;", "SurfaceTexture3", false);
            int skyColour = e.PixelShader(@"
    gl_FragColor = textureCube(ps_s0, vTexCoord0.xyz);", "SkyTexture", true);
            int airport = e.PixelShader(@"
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    gl_FragColor = vec4(c.rgb * vFrontColor.rgb, c.a);", "SurfaceTexture", false);
            int building = e.PixelShader(@"
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    gl_FragColor = vec4(c.rgb * vFrontColor.rgb, c.a);", "ObjectTexture", false);

            e.Technique("SimpleLight", terrain, ground);
            e.Technique("Sky", sky, skyColour);
            e.Technique("Map", mapQuarter, mapColour, true);
            e.Technique("SimpleLightNoCulling", model, airport);
            e.Technique("BuildingWithShadow", model, building);
            return e.ToArray();
        }

        /// <summary>
        /// A model vertex shader body (Model at register 4), lit from the game's sun direction
        /// (25 degrees up, Terrain.Init), fixed as not every caller sets DirectionalLight.
        /// </summary>
        const string Lit = @"
    vec4 p = vec4(vs_v0.xyz, 1.0);
    gl_Position = TRANSFORM(p, 0);
    vec3 normal = normalize(TRANSFORM(vec4(vs_v1.xyz, 0.0), 4).xyz);
    float shade = 0.6 + 0.4 * max(dot(normal, vec3(-0.881, 0.423, -0.212)), 0.0);
    vFrontColor = vec4(shade, shade, shade, 1.0);
    vTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);";

        /// <summary>
        /// A screen-facing quad: Corner (POSITION0, 0 or 2 in x and y) spreads the corners of a
        /// quad of the given half size around POSITION1, scaled by Proj (register 8) as if in view space.
        /// </summary>
        static string Billboard(string halfSize)
        {
            return @"
    vec2 corner = vs_v0.xy - 1.0;
    float halfSize = " + halfSize + @";
    gl_Position = TRANSFORM(vec4(vs_v1.xyz, 1.0), 0);
    gl_Position.x += corner.x * halfSize * vs_uniforms_vec4[8].x;
    gl_Position.y += corner.y * halfSize * vs_uniforms_vec4[9].y;
    vFrontColor = vec4(1.0);
    vTexCoord0 = vec4(vs_v0.x * 0.5, 1.0 - vs_v0.y * 0.5, 0.0, 0.0);";
        }

        /// <summary>
        /// An effect in MonoGame's MGFX form as Effect.ReadEffect reads it. Two constant buffers:
        /// vs_uniforms_vec4 and ps_uniforms_vec4, one vec4 register per scalar or vector and four
        /// per matrix (SetValue(Matrix) stores columns, so component i is dot(p, register i)).
        /// </summary>
        class Mgfx
        {
            const int ParamScalar = 0, ParamVector = 1, ParamMatrix = 2, ParamObject = 3;
            const int TypeBool = 1, TypeSingle = 3, TypeTexture2D = 7, TypeTextureCube = 9;

            readonly string name;
            readonly MemoryStream parameters = new MemoryStream();
            readonly List<string> parameterNames = new List<string>();
            readonly List<int[]> vsBuffer = new List<int[]>(), psBuffer = new List<int[]>();  // parameter, register, registers
            readonly List<byte[]> shaders = new List<byte[]>();
            readonly MemoryStream techniques = new MemoryStream();
            int techniqueCount;

            public Mgfx(string name)
            {
                this.name = name;
            }

            static int Registers(List<int[]> buffer)
            {
                int count = 0;
                foreach (int[] entry in buffer)
                    count = Math.Max(count, entry[1] + entry[2]);
                return count;
            }

            /// <summary>
            /// Writes a parameter; vsRegister or psRegister puts it in the vertex or pixel shaders'
            /// uniforms, one register a row.
            /// </summary>
            void Parameter(string parameterName, int parameterClass, int type, int rows, int columns,
                           int vsRegister = -1, int psRegister = -1)
            {
                if (vsRegister >= 0)
                    vsBuffer.Add(new[] { parameterNames.Count, vsRegister, rows });
                if (psRegister >= 0)
                    psBuffer.Add(new[] { parameterNames.Count, psRegister, rows });
                BinaryWriter w = new BinaryWriter(parameters);
                w.Write((byte)parameterClass);
                w.Write((byte)type);
                w.Write(parameterName);
                w.Write("");          // semantic
                w.Write(0);           // annotations
                w.Write((byte)rows);
                w.Write((byte)columns);
                w.Write(0);           // elements
                w.Write(0);           // structure members
                if (type == TypeBool || type == TypeSingle)
                    for (int i = 0; i < rows * columns; i++)
                        w.Write(0f);  // OpenGL reads bool and int data as floats too
                parameterNames.Add(parameterName);
            }

            /// <summary>A float4x4; vsRegister puts it in the vertex shaders' uniforms.</summary>
            public void Matrix(string parameterName, int vsRegister = -1)
            {
                Parameter(parameterName, ParamMatrix, TypeSingle, 4, 4, vsRegister);
            }

            public void Vector(string parameterName, int size, int vsRegister = -1, int psRegister = -1)
            {
                Parameter(parameterName, ParamVector, TypeSingle, 1, size, vsRegister, psRegister);
            }

            /// <summary>
            /// A float, which SetValue(int) and SetValue(float) both take; vsRegister or psRegister
            /// puts it in the vertex or pixel shaders' uniforms.
            /// </summary>
            public void Float(string parameterName, int vsRegister = -1, int psRegister = -1)
            {
                Parameter(parameterName, ParamScalar, TypeSingle, 1, 1, vsRegister, psRegister);
            }

            public void Bool(string parameterName, int psRegister = -1)
            {
                Parameter(parameterName, ParamScalar, TypeBool, 1, 1, -1, psRegister);
            }

            public void Texture(string parameterName, bool cube = false)
            {
                Parameter(parameterName, ParamObject, cube ? TypeTextureCube : TypeTexture2D, 0, 0);
            }

            /// <summary>Adds a vertex shader (body of main, then name, usage, index per attribute); returns its index.</summary>
            public int VertexShader(string body, params object[] attributes)
            {
                StringBuilder glsl = new StringBuilder();
                glsl.Append("// " + name + "\n#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n");
                glsl.Append("uniform vec4 vs_uniforms_vec4[" + Registers(vsBuffer) + "];\nuniform vec4 posFixup;\n");
                glsl.Append("#define TRANSFORM(p, r) vec4(dot(p, vs_uniforms_vec4[r]), dot(p, vs_uniforms_vec4[r + 1]), " +
                            "dot(p, vs_uniforms_vec4[r + 2]), dot(p, vs_uniforms_vec4[r + 3]))\n");
                for (int i = 0; i < attributes.Length; i += 3)
                    glsl.Append("attribute vec4 " + attributes[i] + ";\n");
                glsl.Append("varying vec4 vTexCoord0;\nvarying vec4 vFrontColor;\nvoid main()\n{" + body + "\n");
                glsl.Append("    gl_Position.y = gl_Position.y * posFixup.y;\n");
                glsl.Append("    gl_Position.xy += posFixup.zw * gl_Position.ww;\n");
                glsl.Append("    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");

                return Shader(true, glsl.ToString(), null, false, w =>
                {
                    w.Write((byte)(attributes.Length / 3));
                    for (int i = 0; i < attributes.Length; i += 3)
                    {
                        w.Write((string)attributes[i]);
                        w.Write((byte)(VertexElementUsage)attributes[i + 1]);
                        w.Write((byte)(int)attributes[i + 2]);
                        w.Write((short)(i / 3));  // location; MonoGame asks GL for it at link
                    }
                });
            }

            /// <summary>Adds a pixel shader sampling one texture parameter as ps_s0 (or none); returns its index.</summary>
            public int PixelShader(string body, string textureParameter, bool cube)
            {
                StringBuilder glsl = new StringBuilder();
                glsl.Append("// " + name + "\n#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n");
                if (psBuffer.Count > 0)
                    glsl.Append("uniform vec4 ps_uniforms_vec4[" + Registers(psBuffer) + "];\n");
                if (textureParameter != null)
                    glsl.Append("uniform " + (cube ? "samplerCube" : "sampler2D") + " ps_s0;\n");
                glsl.Append("varying vec4 vTexCoord0;\nvarying vec4 vFrontColor;\nvoid main()\n{" + body + "\n}\n");
                return Shader(false, glsl.ToString(), textureParameter, cube, w => w.Write((byte)0));
            }

            int Shader(bool vertex, string glsl, string textureParameter, bool cube, Action<BinaryWriter> attributes)
            {
                MemoryStream shader = new MemoryStream();
                BinaryWriter w = new BinaryWriter(shader);
                byte[] code = Encoding.ASCII.GetBytes(glsl);
                w.Write(vertex);
                w.Write(code.Length);
                w.Write(code);
                if (textureParameter == null)
                    w.Write((byte)0);
                else
                {
                    w.Write((byte)1);
                    w.Write((byte)(cube ? 1 : 0));  // sampler type
                    w.Write((byte)0);               // texture slot
                    w.Write((byte)0);               // sampler slot
                    w.Write(false);                 // no sampler state
                    w.Write("ps_s0");
                    w.Write((byte)parameterNames.IndexOf(textureParameter));
                }
                bool usesBuffer = vertex || psBuffer.Count > 0;
                w.Write((byte)(usesBuffer ? 1 : 0));
                if (usesBuffer)
                    w.Write((byte)(vertex ? 0 : 1));  // constant buffer 0 is the vertex one, 1 the pixel one
                attributes(w);
                shaders.Add(shader.ToArray());
                return shaders.Count - 1;
            }

            /// <summary>A technique of one pass; noCulling gives the pass a rasterizer state that culls nothing.</summary>
            public void Technique(string techniqueName, int vertexShader, int pixelShader, bool noCulling = false)
            {
                BinaryWriter w = new BinaryWriter(techniques);
                w.Write(techniqueName);
                w.Write(0);                 // annotations
                w.Write(1);                 // one pass
                w.Write("P0");
                w.Write(0);                 // annotations
                w.Write(vertexShader);
                w.Write(pixelShader);
                w.Write(false);             // no blend or depth state
                w.Write(false);
                w.Write(noCulling);
                if (noCulling)
                {
                    w.Write((byte)CullMode.None);
                    w.Write(0f);            // depth bias
                    w.Write((byte)FillMode.Solid);
                    w.Write(true);          // multisample antialias
                    w.Write(false);         // scissor test
                    w.Write(0f);            // slope scale depth bias
                }
                techniqueCount++;
            }

            public byte[] ToArray()
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter w = new BinaryWriter(body);
                w.Write(psBuffer.Count > 0 ? 2 : 1);
                WriteBuffer(w, "vs_uniforms_vec4", vsBuffer);
                if (psBuffer.Count > 0)
                    WriteBuffer(w, "ps_uniforms_vec4", psBuffer);
                w.Write(shaders.Count);
                foreach (byte[] shader in shaders)
                    w.Write(shader);
                w.Write(parameterNames.Count);
                w.Write(parameters.ToArray());
                w.Write(techniqueCount);
                w.Write(techniques.ToArray());
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
                byte[] bytes = body.ToArray();

                // Header: signature, version 10, profile 0 (OpenGL), and a key MonoGame caches the
                // effect by, so it must differ between effects: a hash of the rest.
                int key = unchecked((int)2166136261);
                foreach (byte b in bytes)
                    key = unchecked((key ^ b) * 16777619);
                MemoryStream file = new MemoryStream();
                BinaryWriter f = new BinaryWriter(file);
                f.Write(Encoding.ASCII.GetBytes("MGFX"));
                f.Write((byte)10);
                f.Write((byte)0);
                f.Write(key);
                f.Write(bytes);
                return file.ToArray();
            }

            static void WriteBuffer(BinaryWriter w, string bufferName, List<int[]> buffer)
            {
                w.Write(bufferName);
                w.Write((short)(Registers(buffer) * 16));
                w.Write(buffer.Count);
                foreach (int[] entry in buffer)
                {
                    w.Write(entry[0]);
                    w.Write((ushort)(entry[1] * 16));
                }
            }
        }
    }
}
