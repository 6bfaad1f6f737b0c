/*
 * Shows six instruction pictures and lets the player page through them, with the selection index
 * choosing which of the picture show's textures l1 to l6 is loaded. LoadCurrentPicture resets the
 * show and loads the picture for the current index. Update moves the index on direction or A
 * presses and then loads the matching picture. Start ends the menus and B asks the page container
 * to switch to its instructions/credits page. Draw pulses the next/back controls from a frame
 * counter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageInstructions : UIPage
    {
        /// <summary>
        /// Public so other pages can reset it; the instructions/options menu sets it to 0 and loads
        /// picture l1 before opening its first entry.
        /// </summary>
        public int settingsMenuSelectionIndex = 0;
        /// <summary>
        /// Six entries, one for each case in the picture switches: indexes 0 to 5 map to l1 to l6.
        /// </summary>
        private int settingsMenuEntries = 6;
        /// <summary>
        /// Frame counter kept in 0..359 by the modulo in Update; it drives the pulse in Draw.
        /// </summary>
        private int degrees = 0;
        public PictureShow pictureShow;

        public void LoadCurrentPicture()
        {
            // Resets the show before loading, which the switch in Update does not do. An index
            // outside 0..5 loads nothing.
            pictureShow.ResetStartPicture();
            switch (settingsMenuSelectionIndex)
            {
                case 0:
                    pictureShow.LoadNextPicture(PictureShow.textureChoice.l1);
                    break;
                case 1:
                    pictureShow.LoadNextPicture(PictureShow.textureChoice.l2);
                    break;
                case 2:
                    pictureShow.LoadNextPicture(PictureShow.textureChoice.l3);
                    break;
                case 3:
                    pictureShow.LoadNextPicture(PictureShow.textureChoice.l4);
                    break;
                case 4:
                    pictureShow.LoadNextPicture(PictureShow.textureChoice.l5);
                    break;
                case 5:
                    pictureShow.LoadNextPicture(PictureShow.textureChoice.l6);
                    break;
            }
        }
        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            // These four picture-show modes are cleared on every update, before the base update
            // runs, so none of them stays set while this page is active.
            pictureShow.terrainLoadingActive = false;
            pictureShow.StartScreenActive = false;
            pictureShow.terrainSelectActive = false;
            pictureShow.salesScreenActive = false;
            base.Update(gameTime, gamepad, pageContainer);
            
            degrees++;
            degrees %= 360;
            // Down, right and A all pass true to NextOption, and up and left pass false, so A also
            // steps through the pages.
            if (gamepad.downSingle) settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.upSingle) settingsMenuSelectionIndex = NextOption(false, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.rightSingle) settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.leftSingle) settingsMenuSelectionIndex = NextOption(false  , settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.ASingle)
            {
                settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            }

            // Reloads after any of the five navigation presses, using the index as already changed
            // above.
            if (gamepad.downSingle || gamepad.upSingle || gamepad.ASingle || gamepad.leftSingle || gamepad.rightSingle)
            {

                switch (settingsMenuSelectionIndex)
                {
                    case 0:
                        pictureShow.LoadNextPicture(PictureShow.textureChoice.l1);
                        break;
                    case 1:
                        pictureShow.LoadNextPicture(PictureShow.textureChoice.l2);
                        break;
                    case 2:
                        pictureShow.LoadNextPicture(PictureShow.textureChoice.l3);
                        break;
                    case 3:
                        pictureShow.LoadNextPicture(PictureShow.textureChoice.l4);
                        break;
                    case 4:
                        pictureShow.LoadNextPicture(PictureShow.textureChoice.l5);
                        break;
                    case 5:
                        pictureShow.LoadNextPicture(PictureShow.textureChoice.l6);
                        break;
                }
            }

            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            if (gamepad.BSingle)
            {
                nextUIPage = pageContainer.UIPageInstructionsCredits;
                nextPageRequest = true;
                turnLeft = false;
            }
            // Set on every update because the pulse in Draw changes each frame.
            redrawRequired = true;
        }

        public override void Draw()
        {
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            // Because of degrees * 3, abs(sin) repeats every 60 updates: degrees 0 gives 0, 30
            // gives sin 90° = 1, and 60 gives 0 again. The wrap at 360 lands on 1080°, a multiple
            // of 180°, so the value stays continuous.
            DrawNextAndBack(Convert.ToSingle(Math.Abs(Math.Sin(MathHelper.ToRadians(degrees * 3)))));
            spriteBatch.End();
        }
    }
}
