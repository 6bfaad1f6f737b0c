/*
 * Shows the seven-entry instructions/credits list and routes the A button to the matching page.
 * Entries 0 to 5 all open the same instructions page, first handing it the chosen index and having
 * it load its picture, and entry 6 opens the credits page. B goes back to the instructions/options
 * menu, and Start sets the exit flag. Draw writes the seven labels on mainMenuYs rows 1 to 7 and
 * places a green arrow beside the row for the current selection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageInstructionsCredits : UIPage
    {
        public int settingsMenuSelectionIndex = 0;
        /// <summary>
        /// Must match the seven labels in Draw and the seven switch cases, and it is the entry
        /// count passed to NextOption.
        /// </summary>
        private int settingsMenuEntries = 7;

        public override void Update(GameTime gameTime, FAGamePadState gamepad,
                                     UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            if (gamepad.downSingle) settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.upSingle)   settingsMenuSelectionIndex = NextOption(false, settingsMenuSelectionIndex, settingsMenuEntries);

            // A, Start and B are checked in that order within one update, so if A and B arrive
            // together, B's assignment of nextUIPage is the one that remains.
            if (gamepad.ASingle)
            {
                switch (settingsMenuSelectionIndex) // Activated when user pushes 'A' button
                {
                    case 0:
                        // The list index is copied straight to the instructions page, so list row
                        // n shows instruction picture n. The index is set before
                        // LoadCurrentPicture so that the call sees the new selection rather than
                        // the one left over from the last visit.
                        pageContainer.UIPageInstructions.settingsMenuSelectionIndex = 0;
                        pageContainer.UIPageInstructions.LoadCurrentPicture();
                        nextUIPage = pageContainer.UIPageInstructions;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 1:
                        pageContainer.UIPageInstructions.settingsMenuSelectionIndex = 1;
                        pageContainer.UIPageInstructions.LoadCurrentPicture();
                        nextUIPage = pageContainer.UIPageInstructions;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 2:
                        pageContainer.UIPageInstructions.settingsMenuSelectionIndex = 2;
                        pageContainer.UIPageInstructions.LoadCurrentPicture();
                        nextUIPage = pageContainer.UIPageInstructions;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 3:
                        pageContainer.UIPageInstructions.settingsMenuSelectionIndex = 3;
                        pageContainer.UIPageInstructions.LoadCurrentPicture();
                        nextUIPage = pageContainer.UIPageInstructions;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 4:
                        pageContainer.UIPageInstructions.settingsMenuSelectionIndex = 4;
                        pageContainer.UIPageInstructions.LoadCurrentPicture();
                        nextUIPage = pageContainer.UIPageInstructions;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 5:
                        pageContainer.UIPageInstructions.settingsMenuSelectionIndex = 5;
                        pageContainer.UIPageInstructions.LoadCurrentPicture();
                        nextUIPage = pageContainer.UIPageInstructions;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;

                    // The only entry that does not go through the instructions page, and B on the
                    // credits page leads back here.
                    case 6:     // Credits
                        nextUIPage = pageContainer.UIPageCredits;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                }
            }

            // Cancel
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            if (gamepad.BSingle)
            {
                nextUIPage = pageContainer.UIPageInstructionsOptionsMenu;
                nextPageRequest = true;
                turnLeft = false;
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();
            DrawSelectAndBack();

            // Draw name of menu
            spriteBatch.DrawString(spriteFont, "Instructions / Credits", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            // Write menu selection list
            int mx = 200;
            spriteBatch.DrawString(spriteFont, "Aircraft Controls", new Vector2(mx, mainMenuYs[1]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Instruments", new Vector2(mx, mainMenuYs[2]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Steering", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Takeoff + Landing", new Vector2(mx, mainMenuYs[4]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Speed Warning", new Vector2(mx, mainMenuYs[5]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Racing", new Vector2(mx, mainMenuYs[6]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            // Drawn in gold, unlike the white instruction labels, so the one entry leading to a
            // different kind of page stands out.
            spriteBatch.DrawString(spriteFont, "Credits", new Vector2(mx, mainMenuYs[7]), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            // Selection index i maps to mainMenuYs[i+1] because row 0 is not part of the list. For
            // example, index 6 gives mainMenuYs[7], the Credits row, and the 30x30 arrow sits at x
            // = 200 - 35 = 165, 4 pixels below that row's y. This relies on the index staying
            // within 0 to 6.
            Rectangle ReplayArrowGreenCurrent = new Rectangle(mx - 35,
                                                              mainMenuYs[settingsMenuSelectionIndex + 1] + 4,
                                                              30,
                                                              30);
            spriteBatch.Draw(texture, ReplayArrowGreenCurrent,
                             ReplayArrowGreen,
                             Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);
        }
    }
}
