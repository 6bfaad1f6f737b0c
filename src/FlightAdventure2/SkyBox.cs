/*
 * Builds a closed box around the origin whose six faces all have normals pointing inward, and
 * draws it. Init uses ViewDistance as the half-width in x and z and as the ceiling height, with
 * the floor fixed at -groundLevel. It fills 24 vertices and 36 indices. Draw binds those buffers
 * and issues 12 triangles with the caller's current shader state. Init must run before Draw, since
 * the device and buffers are unset until then.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    class SkyBox
    {
        public int NumberVertices;  // Number of vertices
        public int NumberIndices;      // Number of indices in our array

        private VertexBuffer vertexbuffer;
        private IndexBuffer indexBuffer;
        private GraphicsDevice device = null;
        public Vector3 position = Vector3.Zero;

        public SkyBox()
        {
            // Default constructor
        }


        public void Init(GraphicsDevice Device, int ViewDistance)
        {
            device = Device; // We need the graphics card
            // The floor sits this far below y = 0, so with ViewDistance 1000 the box spans x and z
            // -1000..1000 and y -10..1000.
            int groundLevel = 10;

            // Create Vertex Buffer
            NumberVertices = 24; // 4 vertices for each wall
            VertexPositionNormalTexture[] Vertexen = new VertexPositionNormalTexture[NumberVertices];

            // Create Index Buffer (the order we use to draw the vertices)
            NumberIndices = 36; // Is 3*n where n is the number of triangles
            int[] indizesArray = new int[NumberIndices];

            // Each wall lists its vertices as the bottom pair, then the top pair, so its triangles
            // are 0,1,2 and 2,1,3 rather than a loop around the rectangle. This wall lies at z =
            // +ViewDistance, and its normal -z faces into the box. Every UV in the box is (0,0),
            // so any bound texture contributes a single texel colour.
            Vertexen[0] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, -groundLevel, ViewDistance), new Vector3(0.0f, 0.0f, -1.0f), new Vector2(0.0f, 0.0f));
            Vertexen[1] = new VertexPositionNormalTexture(new Vector3(ViewDistance, -groundLevel, ViewDistance), new Vector3(0.0f, 0.0f, -1.0f), new Vector2(0.0f, 0.0f));
            Vertexen[2] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, ViewDistance, ViewDistance), new Vector3(0.0f, 0.0f, -1.0f), new Vector2(0.0f, 0.0f));
            Vertexen[3] = new VertexPositionNormalTexture(new Vector3(ViewDistance, ViewDistance, ViewDistance), new Vector3(0.0f, 0.0f, -1.0f), new Vector2(0.0f, 0.0f));

            indizesArray[0] = 0; indizesArray[1] = 1; indizesArray[2] = 2;
            indizesArray[3] = 2; indizesArray[4] = 1; indizesArray[5] = 3;

            // Wall at x = +ViewDistance with normal -x, using the same bottom-pair, top-pair
            // layout, hence 4,5,6 and 7,6,5.
            Vertexen[4] = new VertexPositionNormalTexture(new Vector3(ViewDistance, -groundLevel, ViewDistance), new Vector3(-1.0f, 0.0f, 0.0f), new Vector2(0.0f, 0.0f));
            Vertexen[5] = new VertexPositionNormalTexture(new Vector3(ViewDistance, -groundLevel, -ViewDistance), new Vector3(-1.0f, 0.0f, 0.0f), new Vector2(0.0f, 0.0f));
            Vertexen[6] = new VertexPositionNormalTexture(new Vector3(ViewDistance, ViewDistance, ViewDistance), new Vector3(-1.0f, 0.0f, 0.0f), new Vector2(0.0f, 0.0f));
            Vertexen[7] = new VertexPositionNormalTexture(new Vector3(ViewDistance, ViewDistance, -ViewDistance), new Vector3(-1.0f, 0.0f, 0.0f), new Vector2(0.0f, 0.0f));

            indizesArray[6] = 4; indizesArray[7] = 5; indizesArray[8] = 6;
            indizesArray[9] = 7; indizesArray[10] = 6; indizesArray[11] = 5;
            
            // Wall at z = -ViewDistance with normal +z.
            Vertexen[8] = new VertexPositionNormalTexture(new Vector3(ViewDistance, -groundLevel, -ViewDistance), new Vector3(0.0f, 0.0f, 1.0f), new Vector2(0.0f, 0.0f));
            Vertexen[9] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, -groundLevel, -ViewDistance), new Vector3(0, 0, 1), new Vector2(0.0f, 0.0f));
            Vertexen[10] = new VertexPositionNormalTexture(new Vector3(ViewDistance, ViewDistance, -ViewDistance), new Vector3(0, 0, 1), new Vector2(0.0f, 0.0f));
            Vertexen[11] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, ViewDistance, -ViewDistance), new Vector3(0, 0, 1), new Vector2(0.0f, 0.0f));
                        
            indizesArray[12] = 8; indizesArray[13] = 9; indizesArray[14] = 10;
            indizesArray[15] = 11; indizesArray[16] = 10; indizesArray[17] = 9;

            // Wall at x = -ViewDistance with normal +x.
            Vertexen[12] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, -groundLevel, -ViewDistance), new Vector3(1, 0, 0), new Vector2(0.0f, 0.0f));
            Vertexen[13] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, -groundLevel, ViewDistance), new Vector3(1, 0, 0), new Vector2(0.0f, 0.0f));
            Vertexen[14] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, ViewDistance, -ViewDistance), new Vector3(1, 0, 0), new Vector2(0.0f, 0.0f));
            Vertexen[15] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, ViewDistance, ViewDistance), new Vector3(1, 0, 0), new Vector2(0.0f, 0.0f));

            indizesArray[18] = 12; indizesArray[19] = 13; indizesArray[20] = 14;
            indizesArray[21] = 15; indizesArray[22] = 14; indizesArray[23] = 13;

            // Ceiling at y = ViewDistance with its normal pointing down. These vertices go around
            // the rectangle, so the split is 16,17,18 and 18,19,16.
            Vertexen[16] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, ViewDistance, -ViewDistance), new Vector3(0, -1, 0), new Vector2(0.0f, 0.0f));
            Vertexen[17] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, ViewDistance, ViewDistance), new Vector3(0, -1, 0), new Vector2(0.0f, 0.0f));
            Vertexen[18] = new VertexPositionNormalTexture(new Vector3(ViewDistance, ViewDistance, ViewDistance), new Vector3(0, -1, 0), new Vector2(0.0f, 0.0f));
            Vertexen[19] = new VertexPositionNormalTexture(new Vector3(ViewDistance, ViewDistance, -ViewDistance), new Vector3(0, -1, 0), new Vector2(0.0f, 0.0f));

            indizesArray[24] = 16; indizesArray[25] = 17; indizesArray[26] = 18;
            indizesArray[27] = 18; indizesArray[28] = 19; indizesArray[29] = 16;

            // Floor at y = -groundLevel with its normal up. Its triangles 20,22,21 and 22,20,23
            // run in the reverse of the ceiling's order for the matching corners, because the
            // floor faces the other way.
            Vertexen[20] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, -groundLevel, -ViewDistance), new Vector3(0, 1, 0), new Vector2(0.0f, 0.0f));
            Vertexen[21] = new VertexPositionNormalTexture(new Vector3(-ViewDistance, -groundLevel, ViewDistance), new Vector3(0, 1, 0), new Vector2(0.0f, 0.0f));
            Vertexen[22] = new VertexPositionNormalTexture(new Vector3(ViewDistance, -groundLevel, ViewDistance), new Vector3(0, 1, 0), new Vector2(0.0f, 0.0f));
            Vertexen[23] = new VertexPositionNormalTexture(new Vector3(ViewDistance, -groundLevel, -ViewDistance), new Vector3(0, 1, 0), new Vector2(0.0f, 0.0f));

            indizesArray[30] = 20; indizesArray[31] = 22; indizesArray[32] = 21;
            indizesArray[33] = 22; indizesArray[34] = 20; indizesArray[35] = 23;

            // Buffer sizes come from the arrays, so NumberVertices and NumberIndices must keep
            // matching them for Draw's counts to stay in range.
            this.vertexbuffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, Vertexen.Length, BufferUsage.WriteOnly);
            this.vertexbuffer.SetData(Vertexen, 0, Vertexen.Length);

            this.indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, NumberIndices, BufferUsage.WriteOnly);            
            this.indexBuffer.SetData(indizesArray);

        }

        /// <summary>
        /// Stores the point component by component in the public position field; the box vertices
        /// themselves stay centred on the origin.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            position.X = pos.X;
            position.Y = pos.Y;
            position.Z = pos.Z;
        }

        /// <summary>
        /// Binds both buffers and draws NumberIndices / 3 = 12 triangles over all 24 vertices.
        /// </summary>
        public void Draw()
        {
            this.device.SetVertexBuffer(this.vertexbuffer);
            this.device.Indices = this.indexBuffer;            
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, NumberVertices, 0, NumberIndices / 3);
        }

    }    
}
