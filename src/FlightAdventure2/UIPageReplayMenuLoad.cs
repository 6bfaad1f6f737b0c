using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

namespace FlightAdventure2
{
    /*
     * `UIPageReplayMenuLoad` handles the replay load ui page. Found in the "FlightAdventure2" namespace, it inherits from `UIPage`
     */
    public class UIPageReplayMenuLoad : UIPage
    {
        //this page displays the available load slots. The user can load a replay from one of them
        //the user can start the replay when the loading has finished.

        public bool failedLoadAttempt = false; // set when the last load attempt failed.
        public bool previousMenuWasReplayPage = true; // true if invoked from the main replay menu.  otherwise the back button does not return to it.
        public bool fileDescriptionsAvailable = false; // set to `true` once the file storage slots overview has been loaded and all descriptions are available for reading.
        public bool userFailedToLogIn = false; // when `true` the user couldn't log in; the page returns to the previous menu.
        public bool userFailedToSelectStorage = false; // when `true` the user couldn't select a storage device; the page returns to the previous menu.
        public bool loadingFinished = false;  // used to detect when the load process is done.
        public bool loadingSuccess = false; // used to detect whether the load process succeeded.

        public UserSettings settings;
        public AircraftObject aircraft; // to access the replay's loading state and to start and check the loading task.
        public GuideInteraction guideObject; // passed to the replay loading methods; its save replay warning is reset when leaving the page


        public int settingsMenuSoundSectionIndex = 0; // the menu displays a cursor (arrow) pointing at one of the file storage slots.
        private int settingsMenuSoundSectionEntries = 8; // this is the current count of available file storage slots, available settings in this selection list.

        /// <summary>
        /// Resets the per-visit state, so each visit waits for a fresh slot overview and allows a
        /// new load and result.
        /// </summary>
        public override void InitVariables()
        {
            base.InitVariables();
            fileDescriptionsAvailable = false;
            userFailedToLogIn = false;
            userFailedToSelectStorage = false;
            loadingFinished = false;
            loadingSuccess = false;
        }

        public override bool SwitchToMultiplayerPossible()
        {
            return false; // switching to a live network multiplayer is not allowed on this page
        }


        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            redrawRequired = true;

            //switch between the available storage slots
            if (gamepad.downSingle) settingsMenuSoundSectionIndex = NextOption(true, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);
            if (gamepad.upSingle) settingsMenuSoundSectionIndex = NextOption(false, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);

            // Input is handled only while no load is running. During a load, the frame only checks
            // whether it has finished.
            if (!aircraft.replay.loadingActive)
            {
                // A failed login or storage selection leaves the page as if B were pressed. When
                // the page was not opened from the replay menu, no next page is requested here.
                if (gamepad.BSingle || userFailedToLogIn || userFailedToSelectStorage)
                {
                    // back button - only returns when this page was entered from the main replay menu.
                    if (previousMenuWasReplayPage)
                    {
                        nextUIPage = pageContainer.UIPageReplayMenu;
                        nextPageRequest = true;
                        turnLeft = false;
                    }
                    // Cleared on every back press so the save replay warning can appear again
                    // later.
                    guideObject.saveReplayWarningDisplayed = false;
                }

                if (gamepad.StartSingle && previousMenuWasReplayPage) // exit immediately after race - only pressable from the normal replay menu
                {
                    exitMenus = true;
                }

                //load the selected slot data - this is only processed when the initial load-overview has been loaded (fileDescriptionsAvailable is true).
                if (gamepad.ASingle && fileDescriptionsAvailable && !loadingFinished)
                {
                    // The slot index must be set before LoadCurrentSlot, which reads the slot to
                    // load from fileSlot. Once a load has finished, A no longer starts another
                    // one.
                    aircraft.replay.fileSlot = settingsMenuSoundSectionIndex;
                    aircraft.replay.LoadCurrentSlot(ref guideObject);
                }

                // After a finished load, A starts the replay only if the load succeeded. After a
                // failure, A does nothing.
                if (gamepad.ASingle && loadingFinished)
                {
                    if (loadingSuccess)
                    {
                        startReplay = true;
                    }
                }

                // After a failed load, B always returns to the main replay menu, whatever
                // previousMenuWasReplayPage says.
                if (gamepad.BSingle && loadingFinished)
                {
                    if (!loadingSuccess)
                    {
                        nextUIPage = pageContainer.UIPageReplayMenu;
                        nextPageRequest = true;
                        turnLeft = false;
                    }
                }

            }
            else
            {
                //check for the loading process to be finished.
                aircraft.replay.CheckLoadingFinished(ref guideObject);
                // CheckLoadingFinished clears loadingActive when the task ends. The result is then
                // recorded once for this visit.
                if (!aircraft.replay.loadingActive)
                {
                    loadingFinished = true;
                    loadingSuccess = aircraft.replay.loadingOK;
                    // Kept separately from loadingSuccess so the failure is still known to others
                    // after this page's flags are reset.
                    failedLoadAttempt = !loadingSuccess;
                }

            }

        }


        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            spriteBatch.DrawString(spriteFont, "Loading replay", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            // Only one state is drawn, checked in this order: slot overview still loading, load
            // finished, load in progress, slot selection.
            if (!fileDescriptionsAvailable)
            {
                spriteBatch.DrawString(spriteFont, "please wait...", new Vector2(200, 200), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            }
            else if (loadingFinished)
            {
                if (loadingSuccess)
                {
                    spriteBatch.DrawString(spriteFont, "Loading complete.", new Vector2(200, 200), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    // The label is placed relative to the shared button positions, 185 px above
                    // where the Back label goes.
                    spriteBatch.DrawString(spriteFont, "Start Replay", new Vector2(BMainMenuBackDest.Left - 145, AMainMenuSelectDest.Top - 8 - 185), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(texture, new Rectangle(220,280, 26,26), new Rectangle?(A), Color.White,
                                       0, new Vector2(0, 0), SpriteEffects.None, 0);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont, "Loading replay could not be completed.", new Vector2(40, 188), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "Please ensure your storage device", new Vector2(40, 228), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "is connected properly.", new Vector2(40, 268), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left - 145, AMainMenuSelectDest.Top - 8 ), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

                    spriteBatch.Draw(texture, new Rectangle(220, 465, 26, 26), new Rectangle?(B), Color.White,
                                       0, new Vector2(0, 0), SpriteEffects.None, 0);
                }
            }
            else
            {
                if (aircraft.replay.loadingActive) 
                {
                    // The spinner turns one degree per frame and is kept within 0 to 360.
                    loadingAngle++;
                    if (loadingAngle > 360) { loadingAngle -= 360; }

                    spriteBatch.Draw(texture, new Rectangle(512, 342, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingBaseOrigin),
                                new Color((float)Color.Black.R, (float)Color.Black.G, (float)Color.Black.B, .5f), 0, new Vector2(0, 0), SpriteEffects.None, 0.3f);
                    spriteBatch.Draw(texture, new Rectangle(500, 330, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingBaseOrigin),
                                Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.2f);
                    // The dial is offset 76,75 inside the base and rotates about its point 89,90.
                    spriteBatch.Draw(texture, new Rectangle(Convert.ToInt32(76) + 500, Convert.ToInt32(75) + 330, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingDigitOrigin),
                                Color.White, MathHelper.ToRadians(loadingAngle), new Vector2(89, 90), SpriteEffects.None, 0.1f);
                    spriteBatch.Draw(texture, new Rectangle(Convert.ToInt32(3) + 500, Convert.ToInt32(-1) + 330, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingTopOrigin),
                                Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);

                    spriteBatch.DrawString(spriteFont, "please wait...", new Vector2(235, 190), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    
                    //now draw the loadig bar
                    int xLoadBar = Convert.ToInt32(600 * aircraft.replay.fileProgress);
                    // fileProgress is a fraction of a 600 px bar. For example, 0.5 gives 300 px of
                    // green and 300 px of grey. A part with zero width is not drawn.
                    if (aircraft.replay.fileProgress > 0) spriteBatch.Draw(texture, new Rectangle(39, 254, xLoadBar, 30), new Rectangle?(ReplayRegionGreen), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);
                    if (aircraft.replay.fileProgress < 1) spriteBatch.Draw(texture, new Rectangle(39 + xLoadBar, 254, 600 - xLoadBar, 30), new Rectangle?(ReplayRegionGrey), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);
                    // The pointer is drawn 2 px left of the green and grey boundary.
                    spriteBatch.Draw(texture, new Rectangle(39 + xLoadBar - 2, 248, ReplayRegionPointer.Width, ReplayRegionPointer.Height), new Rectangle?(ReplayRegionPointer), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);

                }
                else
                {
                    DrawSelectAndBack();

                    spriteBatch.DrawString(spriteFont, "Please select a file slot for loading", new Vector2(25, 75), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);


                    //a very lightgray background to indicate the select area of this gui element
                    spriteBatch.Draw(texture, new Rectangle(25, 120, 640, 341), new Rectangle?(ReplayBaseLightGray),
                                    Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 1);

                    //then draw the available files with a darker grey background
                    int replaySummarySingleYOffset = 0;
                    // One row is drawn per slot, 42 px apart from y 125. The arrow uses the same
                    // 42 px step, so slot 2 points at y 209.
                    for (int t = 0; t < aircraft.replay.maxFiles; t++)
                    {
                        spriteBatch.Draw(texture, new Rectangle(60, 125 + replaySummarySingleYOffset, 600, 36), new Rectangle?(ReplayBaseDarkGray),
                                    Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.8f);
                        spriteBatch.DrawString(spriteFont, aircraft.replay.fileDescriptions[t], new Vector2(65, 119 + replaySummarySingleYOffset), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                        replaySummarySingleYOffset += 42;
                    }

                    //the arrow that is pointing to the currently selected file description
                    Rectangle pointerDestination = new Rectangle(30, 125 + 42 * settingsMenuSoundSectionIndex, 30, 30);
                    spriteBatch.Draw(texture, pointerDestination, new Rectangle?(ReplayArrowGreen),
                                    Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);
                    
                }

            }


        }
    }
}
