/*
 * A help page that explains why some aircraft parts are missing from a replay. Update only watches
 * for the B button to close the page and asks for a redraw every frame. Draw clears the page to
 * transparent, draws the low background, and writes a fixed title and seven lines of text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    public class UIPageMissingPartsInfo : UIPage
    {
        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // Set on every Update, so the static text is redrawn each frame and not only after
            // input.
            redrawRequired = true;

            // user input
            if (gamepad.BSingle)
            {
                closeUI = true;
            }

            // Called after the B check, so the button is read before the pad's button flags are
            // reset.
            gamepad.ResetButtons();
        }

        public override void Draw()
        {
            // Clearing to transparent rather than a solid colour lets whatever lies under this
            // page stay visible around the low background.
            device.Clear(Color.Transparent);

            DrawLowBack();

            spriteBatch.DrawString(spriteFont, "Where are my aircraft parts?", new Vector2(10.0f, 10.0f), Color.White);

            // Left margin of the body text; each following line uses the next row of mainMenuYs,
            // from 1 through 7.
            int d = 10;

            spriteBatch.DrawString(spriteFont, "The replay buffer for damaged aircraft", new Vector2(d, UIPage.mainMenuYs[1]), Color.White);

            spriteBatch.DrawString(spriteFont, "parts is limited to about 45 seconds", new Vector2(d, UIPage.mainMenuYs[2]), Color.White);

            spriteBatch.DrawString(spriteFont, "in case of a complete destruction.", new Vector2(d, UIPage.mainMenuYs[3]), Color.White);

            spriteBatch.DrawString(spriteFont, "After that time of recording, previous", new Vector2(d, UIPage.mainMenuYs[4]), Color.White);

            spriteBatch.DrawString(spriteFont, "positions of parts can not be stored", new Vector2(d, UIPage.mainMenuYs[5]), Color.White);

            spriteBatch.DrawString(spriteFont, "anymore. These parts are then not drawn", new Vector2(d, UIPage.mainMenuYs[6]), Color.White);

            spriteBatch.DrawString(spriteFont, "at all.", new Vector2(d, UIPage.mainMenuYs[7]), Color.White);

        }
    }
}
