/*
 * Builds one 2048 by 2048 quad in the y = 0 plane, from (0,0) to (2048,2048) in x and z, with its
 * normal up, and draws it using whatever shader state the caller has set. Init fills the vertex
 * and index buffers and keeps the device, and Draw binds and draws them, so Init has to run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace FlightAdventure2
{
    // Klasse für Mini-Map
    class Map
    {
        public int NumberVertices;  // Number of vertices
        public int NumberIndices;      

        private VertexBuffer vertexbuffer;
        private IndexBuffer indexBuffer;
        private GraphicsDevice device = null;
        public Vector3 position = Vector3.Zero;

        public Map()
        {
            // Default Konstruktor            
        }

        public void Init(GraphicsDevice Device)
        {            
            device = Device; // Device übergeben

            NumberVertices = 4; // 4 weil es nur ein Quad ist
            VertexPositionNormalTexture[] Vertexen = new VertexPositionNormalTexture[NumberVertices];
                        
            NumberIndices = 6;
            int[] indizesArray = new int[NumberIndices];


            float LLX = 0;
            float LLZ = 2048f;
            float LRX = 2048f;
            float LRZ = 2048f;

            float URX = 2048f;
            float URZ = 0;

            float ULX = 0;
            float ULZ = 0;

            // UVs are turned against the world axes: u follows z / 2048 and v follows 1 - x /
            // 2048. Example: the corner at x 0, z 2048 gets (1,1), and the one at x 2048, z 0 gets
            // (0,0).
            Vertexen[0] = new VertexPositionNormalTexture(new Vector3(LLX, 0, LLZ), new Vector3(0, 1, 0), new Vector2(1.0f, 1.0f));
            Vertexen[1] = new VertexPositionNormalTexture(new Vector3(LRX, 0, LRZ), new Vector3(0, 1, 0), new Vector2(1.0f, 0.0f));
            Vertexen[2] = new VertexPositionNormalTexture(new Vector3(URX, 0, URZ), new Vector3(0, 1, 0), new Vector2(0.0f, 0.0f));
            Vertexen[3] = new VertexPositionNormalTexture(new Vector3(ULX, 0, ULZ), new Vector3(0, 1, 0), new Vector2(0.0f, 1.0f));
            // Triangles 0,1,2 and 2,3,0 split the quad along the diagonal from vertex 0 to vertex
            // 2.
            indizesArray[0] = 0; indizesArray[1] = 1; indizesArray[2] = 2;
            indizesArray[3] = 2; indizesArray[4] = 3; indizesArray[5] = 0;                  

            this.vertexbuffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, Vertexen.Length, BufferUsage.WriteOnly);
            this.vertexbuffer.SetData(Vertexen, 0, Vertexen.Length);

            this.indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, NumberIndices, BufferUsage.WriteOnly);
            this.indexBuffer.SetData(indizesArray);

        }        
        /// <summary>
        /// Binds both buffers and draws NumberIndices / 3 = 2 triangles.
        /// </summary>
        public void Draw(Camera cam)
        {
            this.device.SetVertexBuffer(this.vertexbuffer);
            this.device.Indices = this.indexBuffer;

            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, NumberVertices, 0, NumberIndices / 3);
        }

    }    
}
