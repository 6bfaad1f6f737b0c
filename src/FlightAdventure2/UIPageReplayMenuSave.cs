using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

namespace FlightAdventure2
{
    /*
     * `UIPageReplayMenuSave` handles the replay save ui page. Found in the "FlightAdventure2" namespace, it inherits from `UIPage`
     */
    public class UIPageReplayMenuSave : UIPage
    {
        //this page displays the available save slots. The user can save their current replay in one of them
        //the user can leave this menu when the saving has finished.

        public bool previousMenuWasReplayPage = true; // set to `true` to indicate that this page was accessed from the main replay menu.  this ensures that the correct continue information is displayed
        public bool fileDescriptionsAvailable = false; // set to `true` once the file storage slots overview has been loaded and all descriptions are available for reading.
        public bool userFailedToLogIn = false; // when `true` the user couldn't log in; the page returns to the previous menu.
        public bool userFailedToSelectStorage = false; // when `true` the user couldn't select a storage device; the page returns to the previous menu.
        public bool savingFinished = false;
        public bool savingSuccess = false;

        public UserSettings settings;
        public AircraftObject aircraft; // to access the replay's saving state and to start and check the saving task.
        public GuideInteraction guideObject; // passed to the replay saving methods; its save replay warning is reset when leaving the page

        public int settingsMenuSoundSectionIndex = 0; // the menu displays a cursor (arrow) pointing at one of the file storage slots.
        private int settingsMenuSoundSectionEntries = 8; // this is the current count of available file storage slots, available settings in this selection list.

        public override bool SwitchToMultiplayerPossible()
        {
            return false; // switching to a live network multiplayer is not allowed on this page
        }

        /// <summary>
        /// Runs once per frame. Slot choice and exit keys are handled only while no save and no
        /// name request are running. Otherwise the frame only checks whether the save has finished.
        /// </summary>
        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // The spinner and progress bar change every frame, so the page is always redrawn.
            redrawRequired = true;

            //switch between the available storage slots
            if (gamepad.downSingle) settingsMenuSoundSectionIndex = NextOption(true, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);
            // The cursor moves even while a save is running. The new index is only used when A is
            // pressed, which cannot happen mid-save.
            if (gamepad.upSingle) settingsMenuSoundSectionIndex = NextOption(false, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);

            // Back, Start and A are ignored while saving or while the replay name is being
            // requested, so the page cannot be left or a second save started before the first one
            // ends.
            if (!aircraft.replay.savingActive && !aircraft.replay.replayNameRequestActive)
            {
                // A failed login or storage selection takes the same exit path as pressing B, so
                // the page leaves by itself on the next idle frame.
                if (gamepad.BSingle || userFailedToLogIn || userFailedToSelectStorage)
                {
                    // back and exit button
                    if (previousMenuWasReplayPage)
                    {
                        nextUIPage = pageContainer.UIPageReplayMenu;
                        nextPageRequest = true;
                        turnLeft = false;
                    }
                    else
                    {
                        // When the page was not opened from the replay menu, back leads to the
                        // end-of-race replay options instead.
                        nextUIPage = pageContainer.UIPageRacingMenuEndRaceReplayOptions;
                        nextPageRequest = true;
                        turnLeft = false;
                    }
                    // The warning flag is cleared on every exit so the save replay warning can be
                    // shown again later.
                    guideObject.saveReplayWarningDisplayed = false;
                }

                if (gamepad.StartSingle && previousMenuWasReplayPage) // exit immediately after race - only pressable from the normal replay menu
                {
                    exitMenus = true;
                }

                //save the file in the selected slot

                if (gamepad.ASingle && fileDescriptionsAvailable && !savingFinished)
                {
                    // The slot must be set before SaveInCurrentSlot is called, because the save
                    // uses fileSlot. After one save has finished, A starts no further save on this
                    // page.
                    aircraft.replay.fileSlot = settingsMenuSoundSectionIndex;
                    aircraft.replay.SaveInCurrentSlot(guideObject);
                }

            }
            else
            {
                // Completion is only polled once the name request has ended.
                if (!aircraft.replay.replayNameRequestActive)
                {
                    aircraft.replay.CheckSavingFinished(ref guideObject);
                    // CheckSavingFinished clears savingActive when the task ends. The outcome is
                    // then copied once into savingFinished and savingSuccess.
                    if (!aircraft.replay.savingActive)
                    {
                        savingFinished = true;
                        savingSuccess = aircraft.replay.savingOK;
                    }
                }
            }

        }


        /// <summary>
        /// Only one state is drawn, checked in this order: slot overview still loading, save
        /// finished, save in progress, slot selection.
        /// </summary>
        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            spriteBatch.DrawString(spriteFont,"Saving replay", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            if (!fileDescriptionsAvailable)
            {
                spriteBatch.DrawString(spriteFont, "please wait...", new Vector2(10, 80), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            }
            else if (savingFinished)
            {
                DrawBack();
                if (savingSuccess)
                {
                    spriteBatch.DrawString(spriteFont, "Saving complete.", new Vector2(200, 200), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont, "Saving replay could not be completed.", new Vector2(60, 188), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "Please ensure your storage device", new Vector2(60, 228), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "is connected properly.", new Vector2(60, 268), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                }
            }
            else
            {
                if (aircraft.replay.savingActive)
                {
                    // The spinner turns one degree per frame and is kept within 0 to 360.
                    loadingAngle ++;
                    if (loadingAngle > 360) { loadingAngle -= 360; }

                    spriteBatch.Draw(texture, new Rectangle(512, 342, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingBaseOrigin),
                                new Color((float)Color.Black.R, (float)Color.Black.G, (float)Color.Black.B, .5f), 0, new Vector2(0, 0), SpriteEffects.None, 0.3f);
                    spriteBatch.Draw(texture, new Rectangle(500, 330, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingBaseOrigin),
                                Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.2f);
                    // The dial is drawn at an offset of 76,75 inside the base and turns about its
                    // own point 89,90, so it spins in place.
                    spriteBatch.Draw(texture, new Rectangle(Convert.ToInt32(76) + 500, Convert.ToInt32(75) + 330, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingDigitOrigin),
                                Color.White, MathHelper.ToRadians(loadingAngle), new Vector2(89, 90), SpriteEffects.None, 0.1f);
                    spriteBatch.Draw(texture, new Rectangle(Convert.ToInt32(3) + 500, Convert.ToInt32(-1) + 330, Convert.ToInt32(size), Convert.ToInt32(size)), new Rectangle?(HeadingTopOrigin),
                                Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);

                    spriteBatch.DrawString(spriteFont, "please wait...", new Vector2(235, 190), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    
                    //now draw the loadig bar
                    int xLoadBar = Convert.ToInt32(600 * aircraft.replay.fileProgress);
                    // fileProgress is a fraction of a 600 px bar. For example, 0.25 gives 150 px
                    // of green and 450 px of grey. Each part is skipped when its width would be
                    // zero.
                    if (aircraft.replay.fileProgress > 0) spriteBatch.Draw(texture, new Rectangle(39, 254, xLoadBar, 30), new Rectangle?(ReplayRegionGreen), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);
                    if (aircraft.replay.fileProgress < 1) spriteBatch.Draw(texture, new Rectangle(39 + xLoadBar, 254, 600 - xLoadBar, 30), new Rectangle?(ReplayRegionGrey), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);

                    // The pointer sits 2 px left of the point where green meets grey.
                    spriteBatch.Draw(texture, new Rectangle(39 + xLoadBar - 2, 248, ReplayRegionPointer.Width, ReplayRegionPointer.Height), new Rectangle?(ReplayRegionPointer), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);
                }
                else
                {
                    DrawSelectAndBack();

                    spriteBatch.DrawString(spriteFont, "Please select a file slot for saving", new Vector2(25, 75), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);


                    //a very lightgray background to indicate the select area of this gui element
                    spriteBatch.Draw(texture, new Rectangle(25, 120, 640, 341), new Rectangle?(ReplayBaseLightGray),
                                    Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 1);

                    //then draw the available files with a darker grey background
                    int replaySummarySingleYOffset = 0;
                    // Rows are 42 px apart starting at y 125, and the arrow uses the same spacing.
                    // For example, slot 3 sits at 125 + 3 × 42 = 251.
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
