/*
 * Shows a two-row replay menu, Load and Save. In the full version, A opens the matching page in
 * the page container. Before switching, it resets that page's status flags and calls the aircraft
 * replay object's prepare method with the guide object, so the target page starts from a clean
 * state. In the demo, A only queues a guide message box. B goes back to the instructions/options
 * menu only when previousMenuWasMainMenu is true, and Start closes the menus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


namespace FlightAdventure2
{
    public class UIPageReplayMenu : UIPage
    {
        public UserSettings settings;
        public GuideInteraction guideObject;
        /// <summary>
        /// Defaults to true. When another page sets it to false, B does nothing on this page.
        /// </summary>
        public bool previousMenuWasMainMenu = true;
        public AircraftObject aircraft;
        public int settingsMenuSoundSectionIndex = 0;
        /// <summary>
        /// Two rows: index 0 is Load and index 1 is Save, drawn at mainMenuYs[1] and mainMenuYs[2].
        /// </summary>
        int settingsMenuSoundSectionEntries = 2;

        /// <summary>
        /// Reports false, so this page does not allow a switch to multiplayer while it is shown.
        /// </summary>
        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);
            // Redraws on every Update so the cursor follows up and down input right away.
            redrawRequired = true;
            if (gamepad.downSingle) settingsMenuSoundSectionIndex = NextOption(true, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);
            if (gamepad.upSingle) settingsMenuSoundSectionIndex = NextOption(false, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);

            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }

            if (gamepad.BSingle)
            {
                if (previousMenuWasMainMenu)
                {
                   
                    nextUIPage = pageContainer.UIPageInstructionsOptionsMenu;
                    nextPageRequest = true;
                    turnLeft = false;
                }
            }

            if (gamepad.ASingle)
            {
                if (isDemoVersion)
                {
                    // The demo queues a warning through the guide object for the player index it
                    // holds, and the page stays where it is.
                    guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Full Version Feature",
                        "For loading or saving replays, please purchase the full version on the marketplace.", MessageBoxIcon.Warning));

                }
                else
                {
                    switch (settingsMenuSoundSectionIndex)
                    {
                        case (0):
                            // The load page's progress and error flags are cleared before
                            // PrepareForLoading runs, so no result from an earlier attempt shows
                            // when the page opens.
                            pageContainer.UIPageReplayMenuLoad.previousMenuWasReplayPage = true;
                            pageContainer.UIPageReplayMenuLoad.fileDescriptionsAvailable = false;
                            pageContainer.UIPageReplayMenuLoad.userFailedToLogIn = false;
                            pageContainer.UIPageReplayMenuLoad.userFailedToSelectStorage = false;
                            pageContainer.UIPageReplayMenuLoad.loadingSuccess = false;
                            pageContainer.UIPageReplayMenuLoad.loadingFinished = false;
                            aircraft.replay.PrepareForLoading(guideObject);
                            nextUIPage = pageContainer.UIPageReplayMenuLoad;
                            nextPageRequest = true;
                            turnLeft = true;
                            break;
                        case (1):

                            // The save page is reset the same way before PrepareForSaving, using
                            // its own savingFinished and savingSuccess flags.
                            pageContainer.UIPageReplayMenuSave.previousMenuWasReplayPage = true;
                            pageContainer.UIPageReplayMenuSave.fileDescriptionsAvailable = false;
                            pageContainer.UIPageReplayMenuSave.userFailedToLogIn = false;
                            pageContainer.UIPageReplayMenuSave.userFailedToSelectStorage = false;
                            pageContainer.UIPageReplayMenuSave.savingFinished = false;
                            pageContainer.UIPageReplayMenuSave.savingSuccess = false;
                            aircraft.replay.PrepareForSaving(guideObject);
                            nextUIPage = pageContainer.UIPageReplayMenuSave;
                            nextPageRequest = true;
                            turnLeft = true;
                            break;
                        case (2):

                            settings.SetNextMusicTitle();
                            
                            redrawRequired = true;
                            break;
                    }
                }
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();
            DrawSelectAndBack();
            spriteBatch.DrawString(spriteFont, "Replay Menu", new Vector2(10, 10),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            int x = 200;
            spriteBatch.DrawString(spriteFont, "Load a Replay", new Vector2(x, mainMenuYs[1]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(spriteFont, "Save a Replay", new Vector2(x, mainMenuYs[2]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            // The cursor sits 35 pixels left of the labels at x = 200, on the row given by the
            // selected index plus one.
            Rectangle r = new Rectangle(x - 35, mainMenuYs[settingsMenuSoundSectionIndex + 1] + 4, 30, 30);
            if (isDemoVersion)
            {
                // In the demo, the same 96 by 138 sprite area used on the aircraft menu is drawn
                // here at double size, 192 by 276, with alpha 0.8, and the cursor turns red.
                spriteBatch.Draw(texture, new Rectangle(240, 100, 192, 276), new Rectangle(924, 402, 96, 138),
                           new Color(1f, 1f, 1f, 0.8f),
                        0, new Vector2(0, 0), SpriteEffects.None, 0);
                spriteBatch.Draw(texture, r, ReplayArrowRed, Color.White, 0,
                   new Vector2(0, 0), SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(texture, r, ReplayArrowGreen, Color.White, 0,
                   new Vector2(0, 0), SpriteEffects.None, 0);
            }
        }
    }
}
