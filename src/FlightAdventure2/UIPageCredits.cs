/*
 * Draws a static credits screen and, on input, either leaves the menus (Start) or returns to the
 * instructions/credits list (B). Update runs the base page update first, moves a selection index
 * with up and down, and sets the page-change flags that the page container reads. Draw clears to a
 * solid color and paints the shared background and a back-only button strip. It then lays out
 * fixed text rows keyed to the shared mainMenuYs row positions, plus a picture cut from the shared
 * texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageCredits : UIPage
    {
        public int settingsMenuSelectionIndex = 0;
        private int settingsMenuEntries = 2;

        public override void Update(GameTime gameTime, FAGamePadState gamepad,
                                     UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            if (gamepad.downSingle) settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.upSingle)   settingsMenuSelectionIndex = NextOption(false, settingsMenuSelectionIndex, settingsMenuEntries);

            // Cancel
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            // B returns to the instructions/credits list with turnLeft false, while the pages
            // reached going forward from that list set it true.
            if (gamepad.BSingle)
            {
                nextUIPage = pageContainer.UIPageInstructionsCredits;
                nextPageRequest = true;
                turnLeft = false;
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();

            // Uses the back-only strip rather than the select-and-back strip the list pages use,
            // because this page has nothing to select.
            DrawLowBack();

            // Draw name of menu
            spriteBatch.DrawString(spriteFont, "Credits", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            // Write menu selection list
            int mx = 20;
            spriteBatch.DrawString(spriteFont, "Game:", new Vector2(mx, mainMenuYs[1]), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Kestrel + Harbor Games GbR", new Vector2(mx+100, mainMenuYs[1]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            // The licence lines use scale 0.9 and step 35 pixels around the mainMenuYs[3] row,
            // starting one step above it, so the five lines span mainMenuYs[3]-35 to
            // mainMenuYs[3]+105.
            spriteBatch.DrawString(spriteFont, "Produced under license from", new Vector2(mx, mainMenuYs[3]-35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Boeing Management Company.", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "P-51 Mustang and Boeing are", new Vector2(mx, mainMenuYs[3]+35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
            spriteBatch.DrawString(spriteFont, "among the trademarks owned", new Vector2(mx, mainMenuYs[3]+70), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
            spriteBatch.DrawString(spriteFont, "by Boeing.", new Vector2(mx, mainMenuYs[3] + 105), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);

            spriteBatch.DrawString(spriteFont, "Music:", new Vector2(mx, mainMenuYs[6] + 20), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Track 1+2 by TUNEWORKS.EXAMPLE", new Vector2(mx + 100, mainMenuYs[6]+20), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "www.tuneworks.example", new Vector2(mx + 100, mainMenuYs[7] + 15), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            // Anchored 8 pixels above the top of AMainMenuSelectDest, so it sits just over that
            // rectangle instead of on a mainMenuYs row.
            spriteBatch.DrawString(spriteFont, "V2.1", new Vector2(mx + 580, AMainMenuSelectDest.Top - 8), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);

            // Copies a 120x115 region at (758,403) of the shared texture into a destination
            // rectangle of the same size, so the picture is drawn unscaled with its corner at
            // (490,180).
            spriteBatch.Draw(texture, new Rectangle(490, 180, 120, 115),
                             new Rectangle(758, 403, 120, 115),
                             Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);
        }
    }
}
