using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    public static class SpriteBatchExtensions
    {
        /// <summary>
        /// Draws a time given in centiseconds as minutes:seconds:hundredths, e.g. 7525 as
        /// 01:15:25, the way the race pages write it.
        /// </summary>
        public static void DrawTime(this SpriteBatch spriteBatch, SpriteFont font, int centiSeconds, Vector2 position, Color color)
        {
            spriteBatch.DrawString(font, string.Format("{0:d2}:{1:d2}:{2:d2}", centiSeconds / 6000, (centiSeconds / 100) % 60, centiSeconds % 100), position, color);
        }
    }
}
