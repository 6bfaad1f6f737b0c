using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    /// <summary>
    /// A short text such as "Gate cleared" shown over the scene for a few seconds, in the HUD
    /// font. A new message replaces the one shown.
    /// </summary>
    public class StatusMessage
    {
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        string text = "";
        float secondsLeft = 0;
        int verticalOffset = 0;

        // The text sits centred a little above the middle of the 1280x720 screen; the offset of
        // ShowMessage moves it down (positive) or up (negative) from there.
        const float centreX = 640.0f;
        const float baseY = 250.0f;

        public void Init(GraphicsDevice device)
        {
            spriteBatch = new SpriteBatch(device);
        }

        public void LoadContent(ContentManager content, SpriteFont font)
        {
            spriteFont = font;
        }

        public void ShowMessage(string message, float seconds)
        {
            ShowMessage(message, seconds, 0);
        }

        /// <param name="offsetY">Pixels below (positive) or above (negative) the usual place.</param>
        public void ShowMessage(string message, float seconds, int offsetY)
        {
            text = message;
            secondsLeft = seconds;
            verticalOffset = offsetY;
        }

        public bool Visible
        {
            get { return secondsLeft > 0; }
        }

        public void Update(GameTime gameTime)
        {
            if (secondsLeft > 0)
                secondsLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public void Draw()
        {
            if (!Visible || spriteFont == null)
                return;

            Vector2 size = spriteFont.MeasureString(text);
            Vector2 position = new Vector2(centreX - size.X / 2.0f, baseY + verticalOffset);
            // The last half second fades the text out.
            float alpha = Math.Min(1.0f, secondsLeft * 2.0f);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.DrawString(spriteFont, text, position + new Vector2(2, 2), Color.Black * alpha);
            spriteBatch.DrawString(spriteFont, text, position, Color.White * alpha);
            spriteBatch.End();
        }
    }
}
