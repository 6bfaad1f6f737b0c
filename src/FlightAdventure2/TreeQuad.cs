/*
 * Tracks one square tile of the tree layer: its grid position, its world-space center, a loading
 * status, and which third of the tile a point falls in. Grid coordinates map to world X and Z in
 * steps of quadLength (256 units), with Z shifted by 8192. The index helpers undo that shift and
 * rescale a world point onto a 200 by 200 data grid. CalcQuadCenter must run after WorldQuadX or
 * WorldQuadY change, because IsQuadVisible reads only the cached center. Reset keeps the grid
 * position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    /// <summary>
    /// Vertex layout of 16 bytes: the Byte4 corner sits at offset 0 and the Vector3 at offset 4,
    /// exposed as Position usages 0 and 1, so the field order must match these offsets.
    /// </summary>
    struct TreeVertex
    {
        public const int SizeInBytes = 16;

        public Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 Corner;
        public Vector3 Position;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
          new VertexElement(0, VertexElementFormat.Byte4, VertexElementUsage.Position, 0),
          new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1));
    }

    public class TreeQuad
    {
        public int WorldQuadX = 0;
        public int WorldQuadY = 0;
        public Vector3 WorldQuadCenter = new Vector3();
        public TreeQuadStatus status;

        public TreeQuad()
        {
            status = TreeQuadStatus.notReady;
            up = false;
            down = false;
            right = false;
            left = false;
            dummy = false;
        }

        public void Reset()
        {
            status = TreeQuadStatus.notReady;
            up = false;
            down = false;
            right = false;
            left = false;
            dummy = false;
        }

        public void CalcQuadCenter()
        {
            // For WorldQuadX = 2 the center X is 2 * 256 + 128 = 640; Z uses the same formula and
            // then subtracts 8192.
            WorldQuadCenter.X = WorldQuadX * quadLength + quadLengthHalf;
            WorldQuadCenter.Z = WorldQuadY * quadLength + quadLengthHalf - 8192;
        }

        public bool IsQuadVisible(ref Camera cam)
        {
            // Tests a sphere at camera height whose radius of 181.5 just exceeds half the tile's
            // diagonal (about 181), so the whole square fits inside it.
            return cam.IsInViewingFrustrum(
                        new Vector3(WorldQuadCenter.X, cam.cameraPosition.Y, WorldQuadCenter.Z), quadRadius);
        }

        public bool IsQuadReadyAtWorldQuadPos(int wqX, int wqY)
        {
            bool onXYPos = false;

            // Only ready and fadeIn count as ready here, so a tile that is still fading in already
            // passes.
            if (wqX == WorldQuadX && wqY == WorldQuadY && (status == TreeQuadStatus.ready || status == TreeQuadStatus.fadeIn))
                onXYPos = true;
            
            return onXYPos;
        }
        
        public bool IsQuadAtThisPositionLoading(int wqX, int wqY)
        {
            bool LoadingAtThisPos = false;

            if (wqX == WorldQuadX && wqY == WorldQuadY && (status == TreeQuadStatus.loadingP0 ||
                                                                status == TreeQuadStatus.loadingT0 ||
                                                                status == TreeQuadStatus.requestDecoding
                                                                ))
                LoadingAtThisPos = true;

            return LoadingAtThisPos;
        }
        
        const float quadDataLength = 200; // PlantsData64x64
        const float quadLength = (200f * 1.28f); // quad + fog
        const float quadLengthHalf = quadLength / 2;
        const float quadRadius = 181.5f;

        const float quadLengthOneThird = quadLength / 3f;
        const float quadLengthTwoThird = quadLengthOneThird * 2f;

        public int GetClosestTreeIndex(float x, float y, int wqX, int wqY)
        {
            int ClosestTreeIndex = 0;
            y += 8192;
            x -= wqX * quadLength;
            y -= wqY * quadLength;
            // Dividing by 1.28 maps the 256-unit tile onto 200 cells, and Convert.ToInt32 rounds
            // to nearest, so local x = 128 gives cell 100.
            x /= 1.28f; // 1.28 is 128 original / 100 fog =  PlantsData64x64
            y /= 1.28f;
            ClosestTreeIndex = Convert.ToInt32(Convert.ToInt32(y) * quadDataLength + Convert.ToInt32(x));
            // Only negative indices are clamped here, so a point past the far edge can yield an
            // index at or above 200 * 200.
            if (ClosestTreeIndex < 0) ClosestTreeIndex = 0;
            return ClosestTreeIndex;
        }

        /// <summary>
        /// Get the Closest Four Trees
        /// ref result int[4]
        /// </summary>
        public void GetClosestTreeIndices(float x, float y, int wqX, int wqY, ref int[] result)
        {
            y += 8192;
            x -= wqX * quadLength;
            y -= wqY * quadLength;
            x /= 1.28f; // 1.28 is 128 original / 100 fog  = PlantsData64x64
            y /= 1.28f;

            result[0] = Convert.ToInt32(Convert.ToInt32(y) * quadDataLength + Convert.ToInt32(x));
            int dx = 1;
            int dy = 1;
            // The neighbour is taken on the side the rounding did not go: x = 100.7 rounds to 101,
            // so dx = -1, and x + dx = 99.7 rounds to 100, which brackets the point.
            if (x % 1 > 0.5) dx = -1;
            if (y % 1 > 0.5) dy = -1;
    
            result[1] = Convert.ToInt32(Convert.ToInt32(y + dy) * quadDataLength + Convert.ToInt32(x));
            result[2] = Convert.ToInt32(Convert.ToInt32(y) * quadDataLength + Convert.ToInt32(x + dx));
            result[3] = Convert.ToInt32(Convert.ToInt32(y + dy) * quadDataLength + Convert.ToInt32(x + dx));

            for (int i = 0; i < 4; ++i)
            {
                if (result[i] < 0)
                    result[i] = 0;
                // Any index outside the 200 by 200 grid is replaced by cell 0 rather than dropped,
                // so result ends with four in-range indices.
                if (result[i] >= 200 * 200)
                    result[i] = 0;
            }
        }

        public void SetPosition(float x, float y)
        {
            up = false;
            down = false;
            left = false;
            right = false;
            y += 8192;
            x -= WorldQuadX * quadLength;
            y -= WorldQuadY * quadLength;

            // Thirds are measured in world units, not data cells: with quadLengthOneThird about
            // 85.3, local x = 50 sets left and x = 200 sets right, while the middle band sets
            // neither.
            if (x < quadLengthOneThird) left = true;
            if (x > quadLengthTwoThird) right = true;
            if (y < quadLengthOneThird) up = true;
            if (y > quadLengthTwoThird) down = true;
        }
        
        public bool up, down, left, right, dummy;
    }
}
