/*
 * Describes one terrain surface tile: its world quad coordinates, load status and texture. The
 * loader and renderer query it to find a tile that is ready, or still loading, at a given
 * position. Reset restores the constructor defaults so the object can be reused for another
 * position. SetTexture copies a packed byte array into the texture's levels.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    public class SurfaceQuad
    {
        public SurfaceQuadStatus status;
        public Texture2D texture;
        public bool dummy;

        public int WorldQuadX = 0;
        public int WorldQuadY = 0;
        // The pic Nr of the landclass picture
        public int picNumber = 999;
        // If True, we have already loaded then short and scale it. It can be used by the Quad Renderer
        public bool TextureAvailable = false;
        public byte PicNumberTest = 0;

        public SurfaceQuad()
        {
            this.WorldQuadX = 0;
            this.WorldQuadY = 0;
            this.picNumber = 999;
            this.status = SurfaceQuadStatus.notReady;
            this.TextureAvailable = false;
            this.dummy = false;
        }
        public void Reset()
        {
            this.WorldQuadX = 0;
            this.WorldQuadY = 0;
            this.picNumber = 999;
            this.status = SurfaceQuadStatus.notReady;
            this.TextureAvailable = false;
            this.dummy = false;
        }

        /// <summary>
        /// The texture flag survives only when loading has finished; any other status clears it.
        /// </summary>
        public void ResetTextureAvailability()
        {
            if (this.status != SurfaceQuadStatus.loadingFinished)
            {
                this.TextureAvailable = false;
            }
        }

        public bool IsQuadReadyAtWorldQuadPos(int wqX, int wqY, int picNr)
        {
            bool ret = false;
            // A picNr of 999 matches any picture; any other value is compared with PicNumberTest,
            // not with picNumber.
            if (wqX == this.WorldQuadX &&
                 wqY == this.WorldQuadY &&
                  (status == SurfaceQuadStatus.ready || status == SurfaceQuadStatus.loadingFinished) &&
                     (picNr == 999 || Convert.ToInt32(this.PicNumberTest) == picNr))
            {
                ret = true; 
            }
            return ret;
        }

        public bool IsQuadAtThisPositionLoading(int wqX, int wqY)
        {
            bool ret = false;
            if (wqX == this.WorldQuadX &&
               wqY == this.WorldQuadY &&
                    status == SurfaceQuadStatus.loadPending)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Reads ten consecutive level blocks from bytes, with the width halving at each level.
        /// Level i starts where level i-1 ended and holds width*width/2 bytes. E.g. level 0 is
        /// 2048*1024 = 2,097,152 bytes, level 1 is 1024*512 = 524,288 bytes at offset 2,097,152,
        /// and the last level is 8 bytes for width 4.
        /// </summary>
        public void SetTexture(ref byte[] bytes, Texture2D testTex)
        {
            int maxTextures = 10;
            int start = 0;
            int width = 2048;
            
            for (int i = 0; i < maxTextures; i++)
            {
                int size = width * (width / 2); 

                // An exception from one level is swallowed, and the loop still advances to the
                // next level's offset.
                try
                {
                    this.texture.SetData(i, null, bytes, start, size);
                }
                catch
                {
                }

               width /= 2;

                start += size;
            }
        }
    }
}
