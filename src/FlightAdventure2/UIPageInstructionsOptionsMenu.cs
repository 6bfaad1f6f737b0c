/*
 * Runs a seven-entry menu whose selection index maps to labels drawn at mainMenuYs[1] to
 * mainMenuYs[7]. Update moves the index with up and down, ends the menus on Start and returns to
 * the main page on B. On A it acts on the selected entry: entries 0 to 3 request a switch to
 * another page of the container, 4 asks the guide for a storage device, and 5 and 6 set the
 * reset-flight and exit-game flags. Draw paints the background, the labels and an arrow beside the
 * selected label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    public class UIPageInstructionsOptionsMenu : UIPage
    {
        public GuideInteraction guide;  // used for accessing the Storage Device selection dialog box
        public int settingsMenuSelectionIndex = 0;
        /// <summary>
        /// Seven entries, matching the seven cases under A and the seven labels in Draw.
        /// </summary>
        private int settingsMenuEntries = 7;

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            if (gamepad.downSingle) settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.upSingle) settingsMenuSelectionIndex = NextOption(false, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            if (gamepad.BSingle)
            {
                nextUIPage = pageContainer.UIPageMain;
                nextPageRequest = true;
                // B switches back with turnLeft false, while every page switch under A sets it
                // true.
                turnLeft = false;
            }
            if (gamepad.ASingle)
            {
                switch (settingsMenuSelectionIndex)
                {
                    case 0: // Instructions / Credits
                        nextUIPage = pageContainer.UIPageInstructionsCredits;
                        // Puts the instructions page back on its first picture (index 0, texture
                        // l1) each time this entry is chosen, so its paging starts from the
                        // beginning.
                        pageContainer.UIPageInstructions.settingsMenuSelectionIndex = 0;
                        pageContainer.UIPageInstructions.pictureShow.LoadNextPicture(PictureShow.textureChoice.l1);
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
			        case 1: // Tips
                        nextUIPage = pageContainer.UIPageTips;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 2: // Options
                        nextUIPage = pageContainer.UIPageOptionsMenu;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 3: // Replay
                        nextUIPage = pageContainer.UIPageReplayMenu;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 4: // Select Storage Device
                        // The current device is cleared first, so EnsureDeviceSelected starts from
                        // no device. The dialog message is built from the guide's player index and
                        // the loading-settings strings.
                        guide.storageDevice = null;
                        guide.EnsureDeviceSelected(new GuideMessageInfo(guide.playerIndex, FlightAdventure2.Properties.Strings.LoadingSettings, FlightAdventure2.Properties.Strings.SelectStorageSettings, MessageBoxIcon.Warning));
                         break;
                    case 5: // Reset Flight
                        // Cases 5 and 6 only set flags; no page switch is requested.
                        resetFlight = true;
                        break;
                    case 6: // Exit Game
                        exitGame = true;
                        break;
                }
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();
            DrawSelectAndBack();

            spriteBatch.DrawString(spriteFont, "Instructions / Options", new Vector2(10, 10), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            // Shared x for all seven labels; the arrow is positioned relative to it.
            int menuItemX = 200;
            spriteBatch.DrawString(spriteFont, "Instructions / Credits", new Vector2(menuItemX, UIPage.mainMenuYs[1]), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Tips + Hints", new Vector2(menuItemX, UIPage.mainMenuYs[2]), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "OPTIONS Menu", new Vector2(menuItemX, UIPage.mainMenuYs[3]), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Replay", new Vector2(menuItemX, UIPage.mainMenuYs[4]), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Select Storage Device", new Vector2(menuItemX, UIPage.mainMenuYs[5]), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "RESET Flight", new Vector2(menuItemX, UIPage.mainMenuYs[6]), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "EXIT Game", new Vector2(menuItemX, UIPage.mainMenuYs[7]), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0);
            // Pfeil
            Rectangle dest = new Rectangle(menuItemX - 35, UIPage.mainMenuYs[settingsMenuSelectionIndex + 1] + 4, 30, 30);
            // The destination above sits 35 pixels left of the labels and 4 pixels below the
            // label's y. It uses mainMenuYs[index + 1] because the labels start at slot 1: index 0
            // points at mainMenuYs[1], and index 6 points at mainMenuYs[7].
            spriteBatch.Draw(
                texture,
                dest,
                new Rectangle?(UIPage.ReplayArrowGreen), Color.White, 0f,
                new Vector2(0, 0), SpriteEffects.None, 0f);
        }

    }
}
