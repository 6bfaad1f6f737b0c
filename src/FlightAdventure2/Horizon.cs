/*
 * Builds a flat ring of ground around a square play area and draws it. Init lays four strips in
 * the y = 0 plane around the square that spans x 0..GameRadius and z -GameRadius..0. It writes 16
 * vertices and 24 indices into GPU buffers and keeps the device. Draw binds those buffers and
 * issues eight triangles. Init must run before Draw, since the device and buffers are unset until
 * then, and Draw sets no shader or transform of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    // Klasse um den Horizont darzustellen
    class Horizon
    {
        public int NumberVertices;  // Anzahl der Vertices
        public int NumberIndices;      

        private VertexBuffer vertexbuffer;
        private IndexBuffer indexBuffer;
        private GraphicsDevice device = null;
        public Vector3 position = Vector3.Zero;

        public Horizon()
        {
            // Default Konstruktor            
        }


        /// <summary>
        /// cellGridWith sets the inner square and ViewDistance the strip width. Example:
        /// cellGridWith 256 and ViewDistance 1000 give GameRadius 1024 and a doubled width of 2000,
        /// so the top strip spans x 0..3024 and z -3021.952..-1021.952 once okay is added.
        /// </summary>
        public void Init(GraphicsDevice Device, int ViewDistance, int cellGridWith)
        {
            int GameRadiusX = cellGridWith * 4; // Radius in x
            int GameRadiusZ = cellGridWith * 4; // Radius in z
            // Doubling makes each strip twice as wide as the ViewDistance passed in.
            ViewDistance *= 2;
            // Each strip is moved by this amount so that it reaches across its edge of the inner
            // square and overlaps it, instead of only touching it.
            float okay = 2.0479999f;

            device = Device; // Device durchreichen

            NumberVertices = 16; // Vertices werden vier mal exsistieren = 16 s
            VertexPositionNormalTexture[] Vertexen = new VertexPositionNormalTexture[NumberVertices]; //VertiuBuffer wird erstellt 
            NumberIndices = 24; // Anzahl der indices wird gesetzt
            int[] indizesArray = new int[24];//Initialisirerung des IndexBuffers

            //--------------------- Ebene 4-oben
            float _LLX = 0f;
            // Top strip: x 0..R+V on the far side, z below -R, so it also fills the corner at x >
            // R.
            float _LLZ = -(GameRadiusX + ViewDistance) + okay; //Ausschneidung
            float _LRX = GameRadiusZ + ViewDistance;
            float _LRZ = -(GameRadiusX + ViewDistance) + okay;

            float _URX = GameRadiusZ + ViewDistance;
            float _URZ = (Convert.ToSingle(-GameRadiusX)) + okay;
            
            float _ULX = 0f;
            float _ULZ = (Convert.ToSingle(-GameRadiusX)) + okay;

            // These are repeat counts, not 0..1 coordinates, so with a wrapping sampler the
            // texture tiles 700 times along the strip's long side (R+V) and 300 times along its
            // short side (V). Later strips swap _minUV and _maxUV so that 700 stays on each
            // strip's long side.
            float _minUV = 700f;
            float _maxUV = 300f;
            // Shifts this strip's v coordinates by a tenth of a repeat; the other strips apply the
            // same shift on their own axis and with their own sign.
            float _UVOffset = 0.1f;//Ausschneidung

            // Vertices run LL, LR, UR, UL around the rectangle, so indices 0,1,2 and 2,3,0 split
            // it along the LL-UR diagonal.
            Vertexen[0] = new VertexPositionNormalTexture(new Vector3(_LLX, 0, _LLZ), new Vector3(0, 1, 0), new Vector2(0, 0 + _UVOffset));
            Vertexen[1] = new VertexPositionNormalTexture(new Vector3(_LRX, 0, _LRZ), new Vector3(0, 1, 0), new Vector2(_minUV, 0 + _UVOffset));
            Vertexen[2] = new VertexPositionNormalTexture(new Vector3(_URX, 0, _URZ), new Vector3(0, 1, 0), new Vector2(_minUV, (_maxUV) + _UVOffset));
            Vertexen[3] = new VertexPositionNormalTexture(new Vector3(_ULX, 0, _ULZ), new Vector3(0, 1, 0), new Vector2(0, (_maxUV) + _UVOffset));
            indizesArray[0] = 0; indizesArray[1] = 1; indizesArray[2] = 2;
            indizesArray[3] = 2; indizesArray[4] = 3; indizesArray[5] = 0;

            //--------------------- Ebene 1-rechts
            _LLX = GameRadiusZ - okay;//Ausschneidung
            // Right strip: x R-okay..R-okay+V and z -R..V, covering the right side and the corner
            // at x > R, z > 0. With R 1024 and V 2000 it spans x 1021.952..3021.952.
            _LLZ = -GameRadiusX;

            _LRX = GameRadiusZ - okay + ViewDistance;
            _LRZ = -GameRadiusX; // Überlapung des Großen quads mit den kleinen um nähte zu schließen--------------------- Von ganz oben bis hierrein 
            
            _URX = GameRadiusZ - okay + ViewDistance;
            _URZ = ViewDistance; 
            
            _ULX = GameRadiusZ - okay;
            _ULZ = ViewDistance;
            
            // Swapped: here u runs over the short x side (300) and v over the long z side (700).
            _maxUV = 700f;
            _minUV = 300f;
            
            _UVOffset = 0.1f;
            Vertexen[4] = new VertexPositionNormalTexture(new Vector3(_LLX, 0, _LLZ), new Vector3(0, 1, 0), new Vector2(-_UVOffset, 0));
            Vertexen[5] = new VertexPositionNormalTexture(new Vector3(_LRX, 0, _LRZ), new Vector3(0, 1, 0), new Vector2(_minUV - _UVOffset, 0));
            Vertexen[6] = new VertexPositionNormalTexture(new Vector3(_URX, 0, _URZ), new Vector3(0, 1, 0), new Vector2(_minUV - _UVOffset, _maxUV));
            Vertexen[7] = new VertexPositionNormalTexture(new Vector3(_ULX, 0, _ULZ), new Vector3(0, 1, 0), new Vector2(-_UVOffset, _maxUV));

            indizesArray[6] = 4; indizesArray[7] = 5; indizesArray[8] = 6;
            indizesArray[9] = 7; indizesArray[10] = 4; indizesArray[11] = 6;

            //--------------------- Ebene 2-hinten
            _LLX = -ViewDistance;
            // Back strip: x -V..R and z -okay..V-okay, covering the near side and the corner at x
            // < 0, z > 0.
            _LLZ = -okay;
            
            _LRX = GameRadiusZ;
            _LRZ = -okay; //Uberlapuung 
            
            _URX = GameRadiusZ;
            _URZ = ViewDistance - okay; 
            
            _ULX = -ViewDistance;
            _ULZ = ViewDistance - okay;
            
            _minUV = 700f;
            _maxUV = 300f;
            _UVOffset = 0.1f;
            Vertexen[8] = new VertexPositionNormalTexture(new Vector3(_LLX, 0, _LLZ), new Vector3(0, 1, 0), new Vector2(0, -_UVOffset));
            Vertexen[9] = new VertexPositionNormalTexture(new Vector3(_LRX, 0, _LRZ), new Vector3(0, 1, 0), new Vector2(_minUV, -_UVOffset));
            Vertexen[10] = new VertexPositionNormalTexture(new Vector3(_URX, 0, _URZ), new Vector3(0, 1, 0), new Vector2(_minUV, _maxUV - _UVOffset));
            Vertexen[11] = new VertexPositionNormalTexture(new Vector3(_ULX, 0, _ULZ), new Vector3(0, 1, 0), new Vector2(0, _maxUV - _UVOffset));

            indizesArray[12] = 8; indizesArray[13] = 9; indizesArray[14] = 10;
            indizesArray[15] = 11; indizesArray[16] = 8; indizesArray[17] = 10; 

            //--------------------- Ebene 3-links
            _LLX = -ViewDistance + okay; //Ausschneidung
            // Left strip: x -V+okay..okay and z -(R+V)..0, covering the left side and the corner
            // at x < 0, z < -R. Each of the four strips thus covers one side plus one corner.
            _LLZ = -(GameRadiusX + ViewDistance);

            _LRX = okay;
            _LRZ = -(GameRadiusX + ViewDistance);

            _URX = okay;
            _URZ = 0;

            _ULX = -ViewDistance + okay;
            _ULZ = 0;

            _maxUV = 700f;
            _minUV = 300f;

            _UVOffset = 0.1f;//Ausschneidung
            Vertexen[12] = new VertexPositionNormalTexture(new Vector3(_LLX, 0, _LLZ), new Vector3(0, 1, 0), new Vector2(0 + _UVOffset, 0));
            Vertexen[13] = new VertexPositionNormalTexture(new Vector3(_LRX, 0, _LRZ), new Vector3(0, 1, 0), new Vector2(_minUV + _UVOffset, 0));
            Vertexen[14] = new VertexPositionNormalTexture(new Vector3(_URX, 0, _URZ), new Vector3(0, 1, 0), new Vector2(_minUV + _UVOffset, (_maxUV)));
            Vertexen[15] = new VertexPositionNormalTexture(new Vector3(_ULX, 0, _ULZ), new Vector3(0, 1, 0), new Vector2(0 + _UVOffset, (_maxUV)));

            indizesArray[18] = 12; indizesArray[19] = 13; indizesArray[20] = 14;
            indizesArray[21] = 15; indizesArray[22] = 12; indizesArray[23] = 14;


            // Both buffers are sized from the arrays above, so NumberVertices and NumberIndices
            // must keep matching them for Draw's counts to stay in range.
            this.vertexbuffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, Vertexen.Length, BufferUsage.WriteOnly);
            this.vertexbuffer.SetData(Vertexen, 0, Vertexen.Length);

            this.indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, NumberIndices, BufferUsage.WriteOnly);
            this.indexBuffer.SetData(indizesArray);

        }
        /// <summary>
        /// Binds both buffers and draws NumberIndices / 3 = 8 triangles over the 16 vertices.
        /// </summary>
        public void Draw()
        {
            this.device.SetVertexBuffer(this.vertexbuffer);
            this.device.Indices = this.indexBuffer;

            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, NumberVertices, 0, NumberIndices / 3);
        }

    }    
}
