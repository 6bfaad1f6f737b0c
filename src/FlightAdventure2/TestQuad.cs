/*
 * Builds a unit square in the x-y plane and fills an effect's parameters to render it at a set
 * position, rotation and scale. Init creates four vertices and six indices and can move the
 * default position. Draw builds the world matrix and writes it, the combined camera matrix, the
 * camera and light vectors and the texture into QuadEffect. QuadEffect must be assigned before
 * Draw is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    class TestQuad
    {
        public int NumberVertices;  // Number of vertices
        public int NumberIndices;      // Number of indices in our array

        private VertexBuffer vertexbuffer;
        private IndexBuffer indexBuffer;
        private GraphicsDevice device = null;
        /// <summary>
        /// Default placement; Init with bDiff true moves it to z -200 instead.
        /// </summary>
        public Vector3 position = new Vector3(300, 100, -400);
        public Vector3 rotation = Vector3.Zero;
        /// <summary>
        /// Uniform scale, so the unit square becomes 100 by 100 world units.
        /// </summary>
        public float scale = 100;
        public Effect QuadEffect = null;

        public TestQuad()
        {
        }


        public void Init(GraphicsDevice Device, bool bDiff)
        {
            if (bDiff)
            {
                position = new Vector3(300, 100, -200);
            }
            device = Device; // We need the graphics card 
            
            // Create Vertex Buffer
            NumberVertices = 4; 
            VertexPositionNormalTexture[] Vertexen = new VertexPositionNormalTexture[NumberVertices];

            // Create Index Buffer (the order we use to draw the vertices)
            NumberIndices = 6;
            int[] indizesArray = new int[6];

            // The square spans (0,0) to (1,1) with normal +z, and v is flipped against y: y 0
            // samples v 1 and y 1 samples v 0.
            Vertexen[0] = new VertexPositionNormalTexture(new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector2(0.0f, 1.0f));
            Vertexen[1] = new VertexPositionNormalTexture(new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector2(0.0f, 0.0f));
            Vertexen[2] = new VertexPositionNormalTexture(new Vector3(1, 1, 0), new Vector3(0, 0, 1), new Vector2(1.0f, 0.0f));
            Vertexen[3] = new VertexPositionNormalTexture(new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector2(1.0f, 1.0f));
            indizesArray[0] = 0; indizesArray[1] = 1; indizesArray[2] = 2;
            indizesArray[3] = 2; indizesArray[4] = 3; indizesArray[5] = 0;


            this.vertexbuffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, Vertexen.Length, BufferUsage.WriteOnly);
            this.vertexbuffer.SetData(Vertexen, 0, Vertexen.Length);

            // typeof(int) gives 32-bit indices, matching the int array.
            this.indexBuffer = new IndexBuffer(device, typeof(int), NumberIndices, BufferUsage.WriteOnly);
            this.indexBuffer.SetData(indizesArray);

        }

        public void Draw(Camera camera, Vector3 sunPosition, Texture2D texture) 
        {            
            // Yaw turns about Y, pitch about X and roll about Z. Because the scale is uniform,
            // rotating before scaling gives the same result as the reverse order. The world matrix
            // is then multiplied by view and projection, in that order, for ModelViewProj.
            Matrix WorldT = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(position);
            QuadEffect.Parameters["Model"].SetValue(WorldT);
            QuadEffect.Parameters["ModelViewProj"].SetValue(WorldT * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            // The camera and light positions are passed as 4-vectors with w = 0.
            QuadEffect.Parameters["CamPosition"].SetValue(new Vector4(camera.cameraPosition.X, camera.cameraPosition.Y, camera.cameraPosition.Z, 0));
            QuadEffect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0));            
            QuadEffect.Parameters["SpriteTexture"].SetValue(texture);
            QuadEffect.Parameters["Glas"].SetValue(0);
        }

    }    
}
