// Writes blank placeholder art for the game, a stand-in for the content tools: the models, each
// mesh a box in model space (the game draws meshes by index with its own world matrices and puts
// its own effect on every part), with as many meshes as the code indexes.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ContentWriter
{
    static class Models
    {
        public static void Write(Output output)
        {
            // The game culls counter-clockwise faces for the aircraft and the pylons (XNA's
            // default), clockwise ones for the airport, tower and hangars (FAGame.Draw.cs).
            output.Write("Aircraft/Mustang_29_conv.xnb", Model(Mustang, true));
            output.Write("Buildings/airport20_conv.xnb", Model(Airport, false));
            output.Write("Buildings/tower4_conv.xnb", Model(Tower, false));
            output.Write("Buildings/Hangar N3_conv.xnb", Model(Hangar, false));
            output.Write("Buildings/Track7_conv.xnb", Model(Track, true));
            output.Write("Sphere.xnb", Model(new[] { Box(-1, -1, -1, 1, 1, 1) }, true));
        }

        /// <summary>
        /// The P-51 in design units (metres, drawn at scale 0.1): spinner at the origin, +X toward
        /// the tail, Y up, +Z the left wing. One box per mesh index, placed by the part's role in
        /// AircraftModel; the pilot's head (4.2, 0.68, 0) stays clear of all but the canopy glass.
        /// </summary>
        static readonly Vector3[][] Mustang =
        {
            Box(0.3f, -0.85f, -0.45f, 9.5f, 0.45f, 0.45f),     // 0 fuselage shell
            Box(8.2f, 0.3f, 0.4f, 8.9f, 0.37f, 1.94f),         // 1 left stabiliser
            Box(8.2f, 0.3f, -1.94f, 8.9f, 0.37f, -0.4f),       // 2 right stabiliser
            Box(8.9f, 0.31f, 0.4f, 9.2f, 0.36f, 1.9f),         // 3 left elevator
            Box(8.9f, 0.31f, -1.9f, 9.2f, 0.36f, -0.4f),       // 4 right elevator
            Box(2.3f, -0.8f, 0f, 4.9f, 0.44f, 0.44f),          // 5 middle fuselage left
            Box(2.3f, -0.8f, -0.44f, 4.9f, 0.44f, 0f),         // 6 middle fuselage right
            Box(6.5f, -0.6f, -0.35f, 9.49f, 0.44f, 0.35f),     // 7 tail section
            Box(0.31f, -0.7f, -0.42f, 2.3f, 0.44f, 0.42f),     // 8 engine section
            Box(4.9f, -0.8f, -0.4f, 6.5f, 0.44f, 0.4f),        // 9 rear fuselage
            Box(4.4f, -0.5f, -3.2f, 4.85f, -0.44f, -0.45f),    // 10 right flap (damaged set)
            Box(2.9f, -0.42f, 3.5f, 4.4f, -0.2f, 5.5f),        // 11 outer wing left
            Box(2.8f, -0.42f, -1.9f, 4.4f, -0.2f, -0.45f),     // 12 inner wing right
            Box(2.85f, -0.42f, -3.5f, 4.4f, -0.2f, -1.9f),     // 13 middle wing right
            Box(4.4f, -0.5f, 0.45f, 4.85f, -0.44f, 3.2f),      // 14 left flap (damaged set)
            Box(2.8f, -0.42f, 0.45f, 4.4f, -0.2f, 1.9f),       // 15 inner wing left
            Box(2.85f, -0.42f, 1.9f, 4.4f, -0.2f, 3.5f),       // 16 middle wing left
            Box(2.9f, -0.42f, -5.5f, 4.4f, -0.2f, -3.5f),      // 17 outer wing right
            Box(7.2f, -0.62f, -0.15f, 7.6f, -0.58f, -0.01f),   // 18 tail wheel case right
            Box(7.2f, -0.62f, 0.01f, 7.6f, -0.58f, 0.15f),     // 19 tail wheel case left
            Box(2.9f, -0.46f, -1.9f, 3.3f, -0.43f, -1.1f),     // 20 right wheel case (outer)
            Box(2.6f, -0.48f, -1.0f, 3.3f, -0.45f, -0.3f),     // 21 right wheel case
            Box(2.6f, -0.48f, 0.3f, 3.3f, -0.45f, 1.0f),       // 22 left wheel case
            Box(2.9f, -0.46f, 1.1f, 3.3f, -0.43f, 1.9f),       // 23 left wheel case (outer)
            Box(2.95f, -2.1f, 1.65f, 3.3f, -1.4f, 1.85f),      // 24 left wheel
            Box(2.95f, -2.1f, -1.85f, 3.3f, -1.4f, -1.65f),    // 25 right wheel
            Box(-0.12f, -1.7f, -1.7f, -0.1f, 1.7f, 1.7f),      // 26 see-through propeller disc
            Box(3.04f, -1.5f, -1.8f, 3.12f, -0.5f, -1.74f),    // 27 right wheel connector
            Box(8.6f, 0.4f, -0.05f, 9.14f, 1.65f, 0.05f),      // 28 fin
            Box(4.4f, -0.44f, -5.3f, 4.8f, -0.38f, -3.25f),    // 29 right aileron
            Box(4.4f, -0.5f, -3.2f, 4.85f, -0.44f, -0.45f),    // 30 right flap
            Box(3.9f, -0.4f, -0.03f, 3.95f, 0.1f, 0.03f),      // 31 cockpit stick
            Box(9.14f, 0.3f, -0.05f, 9.6f, 1.64f, 0.05f),      // 32 rudder
            Box(3.04f, -1.5f, 1.74f, 3.12f, -0.5f, 1.8f),      // 33 left wheel connector
            Box(3.2f, -0.38f, 2.4f, 3.7f, -0.26f, 2.7f),       // 34 gun breeches
            Box(7.45f, -0.95f, -0.06f, 7.75f, -0.65f, 0.06f),  // 35 tail wheel
            Box(4.4f, -0.44f, 3.25f, 4.8f, -0.38f, 5.3f),      // 36 left aileron
            Box(2.6f, -0.34f, 2.45f, 3.2f, -0.3f, 2.5f),       // 37 gun barrel
            Box(2.6f, -0.34f, 2.55f, 3.2f, -0.3f, 2.6f),       // 38 gun barrel
            Box(2.6f, -0.34f, 2.65f, 3.2f, -0.3f, 2.7f),       // 39 gun barrel
            Box(3.7f, -0.36f, 2.4f, 3.9f, -0.28f, 2.7f),       // 40 gun feed
            Box(3.9f, -0.36f, 2.5f, 4.1f, -0.28f, 2.6f),       // 41 gun ammunition loop
            Box(4.4f, -0.5f, 0.45f, 4.85f, -0.44f, 3.2f),      // 42 left flap
            Box(4.9f, 0f, -0.35f, 5.0f, 0.6f, 0.35f),          // 43 cockpit wall behind the seat
            Box(-0.14f, -1.7f, -0.1f, -0.08f, 1.7f, 0.1f),     // 44 solid propeller
            Box(3.5f, -0.45f, -0.35f, 5.0f, -0.4f, 0.35f),     // 45 cockpit floor
            Box(3.6f, 0.45f, -0.38f, 4.0f, 0.95f, 0.38f),      // 46 windscreen glass
            Box(2.7f, -0.42f, -5.5f, 4.4f, -0.2f, -0.45f),     // 47 right wing
            Box(2.7f, -0.42f, 0.45f, 4.4f, -0.2f, 5.5f),       // 48 left wing
            Box(2.9f, -0.5f, -1.5f, 3.4f, -0.42f, 1.5f),       // 49 gear bay
            Box(3.5f, -0.6f, -0.3f, 5.0f, -0.45f, 0.3f),       // 50 cockpit bottom
            Box(5.0f, 0.45f, -0.3f, 5.6f, 0.8f, 0.3f),         // 51 rear windows
            Box(3.55f, 0.1f, -0.35f, 3.65f, 0.5f, 0.35f),      // 52 instrument panel
            Box(4.0f, 0.45f, -0.38f, 5.0f, 1.0f, 0.38f),       // 53 canopy glass
            Box(4.0f, 0.3f, 0.36f, 4.8f, 0.45f, 0.38f),        // 54 left side window
            Box(4.0f, 0.3f, -0.38f, 4.8f, 0.45f, -0.36f),      // 55 right side windows
        };

        /// <summary>
        /// The airport at scale 8 (VectorAirport): 2-4 coarse and 5-7 detailed ground of the lower,
        /// middle and upper sections around the centres it uses, thin plates whose top is the
        /// airport's height (y 25, just above the terrain); 1 a small building and 0 a low box,
        /// both off the sections.
        /// </summary>
        static readonly Vector3[][] Airport =
        {
            Box(0.5f, 0f, 14f, 1.5f, 0.4f, 15f),               // 0
            Box(12.5f, 0f, 2f, 13.5f, 0.5f, 3f),               // 1
            Box(7f, -0.01f, 10.5f, 14f, 0f, 16f),               // 2 lower, coarse
            Box(3.5f, -0.01f, 5.5f, 10.5f, 0f, 10.5f),          // 3 middle, coarse
            Box(0f, -0.01f, 0f, 7f, 0f, 5.5f),                  // 4 upper, coarse
            Box(7f, -0.01f, 10.5f, 14f, 0f, 16f),               // 5 lower, detailed
            Box(3.5f, -0.01f, 5.5f, 10.5f, 0f, 10.5f),          // 6 middle, detailed
            Box(0f, -0.01f, 0f, 7f, 0f, 5.5f),                  // 7 upper, detailed
        };

        /// <summary>The control tower at scale 0.2: 2 the body, 1 the glass cab, 0 its roof.</summary>
        static readonly Vector3[][] Tower =
        {
            Box(-2.7f, 10f, -2.7f, 2.7f, 10.4f, 2.7f),
            Box(-2.5f, 8f, -2.5f, 2.5f, 10f, 2.5f),
            Box(-2f, -2f, -2f, 2f, 8f, 2f),
        };

        /// <summary>A hangar at scale 0.5: 1 the hall, 0 a door drawn only close by.</summary>
        static readonly Vector3[][] Hangar =
        {
            Box(-4f, 0f, 4f, 4f, 3f, 4.2f),
            Box(-5f, -1f, -4f, 5f, 3.5f, 4f),
        };

        /// <summary>The race track at scale 100: one pylon at its origin.</summary>
        static readonly Vector3[][] Track =
        {
            Box(-0.002f, -0.021f, -0.002f, 0.002f, 0.03f, 0.002f),
        };

        /// <summary>A box given by its lowest and highest corner.</summary>
        static Vector3[] Box(float x0, float y0, float z0, float x1, float y1, float z1)
        {
            return new[] { new Vector3(x0, y0, z0), new Vector3(x1, y1, z1) };
        }

        /// <summary>
        /// A Model .xnb: one bone, one mesh per box with one part, all parts sharing one vertex
        /// buffer (VertexPositionNormalTexture, 24 vertices a box), one index buffer of one box's 36
        /// indices (each part offsets its vertices) and one BasicEffect the game replaces. Front
        /// faces are wound clockwise or counter-clockwise, as the game's culling for it needs.
        /// </summary>
        static byte[] Model(Vector3[][] boxes, bool clockwise)
        {
            // Faces as outward normal and two edges with u x v = normal, so corners 0-3 run
            // counter-clockwise seen from outside; the triangles are wound as the model's front.
            Vector3[] normals = { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
            Vector3[] us = { Vector3.UnitY, Vector3.UnitZ, Vector3.UnitZ, Vector3.UnitX, Vector3.UnitX, Vector3.UnitY };
            Vector3[] vs = { Vector3.UnitZ, Vector3.UnitY, Vector3.UnitX, Vector3.UnitZ, Vector3.UnitY, Vector3.UnitX };
            float[] cornerU = { -1, 1, 1, -1 }, cornerV = { -1, -1, 1, 1 };

            MemoryStream vertexData = new MemoryStream();
            BinaryWriter v = new BinaryWriter(vertexData);
            foreach (Vector3[] box in boxes)
            {
                Vector3 centre = (box[0] + box[1]) / 2, half = (box[1] - box[0]) / 2;
                for (int f = 0; f < 6; f++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        Vector3 p = centre + (normals[f] + cornerU[c] * us[f] + cornerV[c] * vs[f]) * half;
                        v.Write(p.X); v.Write(p.Y); v.Write(p.Z);
                        v.Write(normals[f].X); v.Write(normals[f].Y); v.Write(normals[f].Z);
                        v.Write((cornerU[c] + 1) / 2); v.Write((1 - cornerV[c]) / 2);
                    }
                }
            }
            List<ushort> indices = new List<ushort>();
            for (int f = 0; f < 6; f++)
                foreach (int c in clockwise ? new[] { 0, 2, 1, 0, 3, 2 } : new[] { 0, 1, 2, 0, 2, 3 })
                    indices.Add((ushort)(f * 4 + c));

            string[] readers =
            {
                "Microsoft.Xna.Framework.Content.ModelReader",
                "Microsoft.Xna.Framework.Content.VertexDeclarationReader",
                "Microsoft.Xna.Framework.Content.VertexBufferReader",
                "Microsoft.Xna.Framework.Content.IndexBufferReader",
                "Microsoft.Xna.Framework.Content.BasicEffectReader",
            };
            return Xnb.Build(readers, w =>
            {
                w.Write(1u);                   // bones: the root, named null, identity
                w.Write((byte)0);
                WriteMatrix(w, Matrix.Identity);
                w.Write((byte)0);              // its parent: none
                w.Write(0u);                   // its children: none

                w.Write(boxes.Length);
                for (int i = 0; i < boxes.Length; i++)
                {
                    Vector3 centre = (boxes[i][0] + boxes[i][1]) / 2;
                    w.Write((byte)0);          // name: null
                    w.Write((byte)1);          // parent bone: the root
                    w.Write(centre.X); w.Write(centre.Y); w.Write(centre.Z);
                    w.Write((boxes[i][1] - centre).Length());
                    w.Write((byte)0);          // tag: null
                    w.Write(1);                // one part
                    w.Write(i * 24);           // vertex offset
                    w.Write(24);               // vertex count
                    w.Write(0);                // start index
                    w.Write(12);               // primitive count
                    w.Write((byte)0);          // tag: null
                    w.Write((byte)1);          // shared resources 1-3: vertices, indices, effect
                    w.Write((byte)2);
                    w.Write((byte)3);
                }
                w.Write((byte)1);              // root bone
                w.Write((byte)0);              // tag: null
            },
            w =>
            {
                Xnb.Write7BitEncodedInt(w, 3); // VertexBufferReader, its declaration read raw
                w.Write(32);
                w.Write(3);
                WriteElement(w, 0, VertexElementFormat.Vector3, VertexElementUsage.Position);
                WriteElement(w, 12, VertexElementFormat.Vector3, VertexElementUsage.Normal);
                WriteElement(w, 24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate);
                w.Write((uint)(boxes.Length * 24));
                w.Write(vertexData.ToArray());
            },
            w =>
            {
                Xnb.Write7BitEncodedInt(w, 4); // IndexBufferReader, 16-bit indices
                w.Write(true);
                w.Write(indices.Count * 2);
                foreach (ushort index in indices)
                    w.Write(index);
            },
            w =>
            {
                Xnb.Write7BitEncodedInt(w, 5); // BasicEffectReader: no texture, grey, opaque
                w.Write("");
                foreach (float value in new[] { 0.6f, 0.6f, 0.6f, 0f, 0f, 0f, 0f, 0f, 0f, 16f, 1f })
                    w.Write(value);
                w.Write(false);
            });
        }

        static void WriteElement(BinaryWriter w, int offset, VertexElementFormat format, VertexElementUsage usage)
        {
            w.Write(offset);
            w.Write((int)format);
            w.Write((int)usage);
            w.Write(0);
        }

        static void WriteMatrix(BinaryWriter w, Matrix m)
        {
            foreach (float value in new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                                            m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 })
                w.Write(value);
        }
    }
}
