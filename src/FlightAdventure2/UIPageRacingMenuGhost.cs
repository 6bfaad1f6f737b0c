/*
 * Shows the choice between racing the clock and racing a stored ghost for the selected track, then
 * loads the ghost when that option is picked. Update and Draw both branch on loadingGhostActive:
 * while it is false they run and draw the menu, and while it is true Update polls
 * racing.CheckLoadingFinished and Draw shows a spinning dial with a progress bar. When
 * racing.loadingActive drops, a successful load enables the ghost and moves to the ghost options
 * page, while a failed one disables it and shows the menu again. ghostAvailable is set by the
 * track selection page before it switches here.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace FlightAdventure2
{
    /// <summary>
    /// Presents the menu options for ghost racing menus on tracks.
    /// </summary>
    public class UIPageRacingMenuGhost : UIPage
    {
        /// <summary>
        /// Highlighted entry: 0 is race against time and 1 is race against ghost. Update resets it
        /// to 0 whenever only one entry is allowed.
        /// </summary>
        public int settingsMenuRacingIndex = 0;
        /// <summary>
        /// Count of selectable entries passed to NextOption. Update recomputes it every frame as 1
        /// or 2.
        /// </summary>
        private int settingsMenuRacingEntries = 1;

        /// <summary>
        /// Assigned by the track selection page from racing.IsGhostAvailableForTrack. When it is
        /// false, Update allows only the first entry and Draw greys out the ghost line.
        /// </summary>
        public bool ghostAvailable = false;

        public UserSettings settings;

        public Multiplayer multiplayer;

        public GuideInteraction guide;

        public AircraftObject opponentAircraft;

        public Racing racing;

        /// <summary>
        /// Becomes true when a load attempt ends, whether it succeeded or failed. It is cleared by
        /// InitVariables and again when a new load starts.
        /// </summary>
        public bool loadingGhostDone = false;

        /// <summary>
        /// While true, Update ignores all menu input and only polls the loader, and Draw shows the
        /// loading screen instead of the menu.
        /// </summary>
        public bool loadingGhostActive = false;

        /// <summary>
        /// Clears only the done flag. loadingGhostActive keeps whatever value it had.
        /// </summary>
        public override void InitVariables()
        {
            base.InitVariables();

            loadingGhostDone = false;
        }

        /// <summary>
        /// This page never offers a switch to multiplayer.
        /// </summary>
        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }

        /// <summary>
        /// Allows the page to update itself, process interaction, and draw itself
        /// </summary>
        /// <param name="gameTime">A time slice</param>
        /// <param name="gamepad">Gamepad state and interaction object</param>
        /// <param name="pageContainer">The page container to which this page belongs</param>
        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            redrawRequired = true;

            if (loadingGhostActive == false)
            {
                // Runs every frame before any input is handled, but only while no load is in
                // progress.
                CheckValidSignIn_ValidDevice(racing, guide, pageContainer);

                // display ghost race option only if ghost is available
                if ((ghostAvailable == false) || (racing.RaceInfoAvailable == false))
                {
                    // If the ghost entry was highlighted and the ghost has since become
                    // unavailable, index 1 would point past the single remaining entry. The cursor
                    // is pulled back to 0 so that A cannot start a ghost load.
                    settingsMenuRacingEntries = 1;
                    if (settingsMenuRacingIndex > 0) settingsMenuRacingIndex = 0;
                }
                else
                {
                    // A second entry is allowed only when a ghost exists and race info is
                    // available.
                    settingsMenuRacingEntries = 2;
                }

                // ---- menu navigation -----------------
                // down
                if (gamepad.downSingle)
                { settingsMenuRacingIndex = NextOption(true, settingsMenuRacingIndex, settingsMenuRacingEntries); }
                // up
                if (gamepad.upSingle)
                { settingsMenuRacingIndex = NextOption(false, settingsMenuRacingIndex, settingsMenuRacingEntries); }

                // ---- go back to system menus -----------
                // start
                if (gamepad.StartSingle)
                {
                    // Start leaves the menu system entirely.
                    exitMenus = true;
                }
                // back
                if (gamepad.BSingle)
                {
                    // B returns to track selection. turnLeft false is used when going back, and
                    // true when moving forward.
                    nextUIPage = pageContainer.UIPageRacingMenuSelectTrack;
                    nextPageRequest = true;
                    turnLeft = false;
                }

                // ---- select option -----------
                // A
                if (gamepad.ASingle)
                {
                    switch (settingsMenuRacingIndex)
                    {
                        case 0: // race on time against time
                            // For a race against time, the race state is reset, the remote side is
                            // marked as having given up, and the ghost is disabled so the race
                            // runs alone. startRace then asks for the race to begin.
                            racing.NewRace();                 // just reset all the race relevant variables
                            racing.RemoteGivesUp();
                            settings.ghostEnabled = false;
                            startRace = true;
                            break;
                        case 1: // race against ghost
                            // Rewinds the opponent replay progress before the load begins.
                            // LoadGhost only starts the load; the else branch below polls for
                            // completion on later frames.
                            opponentAircraft.replay.fileProgress = 0f;
                            racing.LoadGhost(guide, opponentAircraft);
                            loadingGhostActive = true;
                            loadingGhostDone = false;
                            break;
                    }
                }
            }
            else
            {
                redrawRequired = true;

                // Polled once per frame. guide is passed by ref, so the loader may replace the
                // reference held by this page.
                racing.CheckLoadingFinished(ref guide);

                // An inactive loader means the attempt has ended. Both flags are switched so that
                // later frames return to normal menu handling.
                if (racing.loadingActive == false)
                {
                    loadingGhostActive = false;
                    loadingGhostDone = true;

                    // On success the ghost is enabled, the opponent's look is unpaused, and the
                    // page moves forward to the ghost options page. On failure the ghost is
                    // disabled and the menu is shown again.
                    if (racing.loadingOK)
                    {
                        settings.ghostEnabled = true;
                        opponentAircraft.pauseLook = false;
                        nextUIPage = pageContainer.UIPageRacingMenuGhostOptions;
                        nextPageRequest = true;
                        turnLeft = true;
                    }
                    else
                    {
                        settings.ghostEnabled = false;
                        opponentAircraft.pauseLook = false;
                        loadingGhostActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the page on the fly - FAST
        /// </summary>
        public override void Draw()
        {
            // X position of the menu text. The cursor arrow is drawn 35 pixels to its left.
            int spacing = 200;

            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            if (loadingGhostActive == false)
            {
                DrawSelectAndBack();

                // title
                spriteBatch.DrawString(spriteFont, "SinglePlayer Racing Options", new Vector2(10.0f, 10.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

                // Menu lines sit at mainMenuYs[1] and mainMenuYs[2], one slot below the index,
                // which matches the index + 1 lookup used for the cursor.
                spriteBatch.DrawString(spriteFont, "Race against time", new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                if (ghostAvailable == true)
                {
                    spriteBatch.DrawString(spriteFont, "Race against ghost", new Vector2(spacing, UIPage.mainMenuYs[2]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                    if (settingsMenuRacingIndex == 1)
                    {
                        int tm;

                        // display ghost statistics
                        spriteBatch.DrawString(spriteFont, "Ghost pilot:", new Vector2(199.0f, 210.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                        // The ghost name and time are looked up by racing.currentTrack, which the
                        // track selection page set before switching here.
                        spriteBatch.DrawString(spriteFont, racing.ghostName[racing.currentTrack], new Vector2(199.0f, 244.0f), Color.White, 0.0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);

                        // A time of zero or less is treated as an unfinished ghost race.
                        if (racing.ghostWinningTime[racing.currentTrack] > 0)
                        {
                            // Multiplying by 100/30 turns the stored count into centiseconds, then
                            // the countdown offset is subtracted. For example, 2700 gives 9000,
                            // and with an offset of 0 that is shown as 01:30:00.
                            tm = Convert.ToInt32(Convert.ToDouble(racing.ghostWinningTime[racing.currentTrack]) * 100.0 / 30.0) - racing.countdown.centiSecondsOffset;
                            spriteBatch.DrawString(spriteFont, "Ghost track time:", new Vector2(199.0f, 317.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                            // The fields are minutes (tm / 6000), seconds (remainder within 60),
                            // and hundredths (tm % 100).
                            spriteBatch.DrawString(spriteFont, String.Format("{0:d2}:{1:d2}:{2:d2}", tm / 6000, (tm / 100) % 60, tm % 100), new Vector2(199.0f, 354.0f), Color.White, 0.0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);
                        }
                        else
                        {
                            spriteBatch.DrawString(spriteFont, "Ghost track time:", new Vector2(199.0f, 317.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                            spriteBatch.DrawString(spriteFont, "- race not finished -", new Vector2(199.0f, 354.0f), Color.White, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.5f);
                        }
                    }
                }
                else
                {
                    // Without a ghost, the entry is drawn in grey along with a hint that a timed
                    // race must be finished first.
                    spriteBatch.DrawString(spriteFont, "Race against ghost", new Vector2(spacing, UIPage.mainMenuYs[2]), Color.Gray, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(spriteFont, "Race once against time", new Vector2(170.0f, 228.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(spriteFont, "     to save a ghost", new Vector2(170.0f, 264.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                }

                // menu cursor arrow
                Rectangle pos = new Rectangle(spacing - 35, UIPage.mainMenuYs[settingsMenuRacingIndex + 1] + 4, 30, 30);
                spriteBatch.Draw(texture, pos, UIPage.ReplayArrowGreen, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);
            }
            else
            {
                // Loading status...

                ++loadingAngle;

                // Keeps the dial angle within 0 to 360 degrees as it advances one degree per
                // frame.
                if (loadingAngle > 360)
                {
                    loadingAngle -= 360;
                }

                // shadow of loading dial
                spriteBatch.Draw(texture, new Rectangle(512, 342, System.Convert.ToInt32(size), System.Convert.ToInt32(size)), UIPage.HeadingBaseOrigin, new Color(Color.Black.R, Color.Black.G, Color.Black.B, 0.5f), 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.3f);

                spriteBatch.Draw(texture, new Rectangle(500, 330, System.Convert.ToInt32(size), System.Convert.ToInt32(size)), UIPage.HeadingBaseOrigin, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.2f);
                // The digit ring turns by loadingAngle around the point (89, 90) and is placed 76
                // and 75 pixels into the dial.
                spriteBatch.Draw(texture, new Rectangle(System.Convert.ToInt32(76.0f) + 500, System.Convert.ToInt32(75.0f) + 330, System.Convert.ToInt32(size), System.Convert.ToInt32(size)), UIPage.HeadingDigitOrigin, Color.White, MathHelper.ToRadians(loadingAngle), new Vector2(89.0f, 90.0f), SpriteEffects.None, 0.1f);
                spriteBatch.Draw(texture, new Rectangle(System.Convert.ToInt32(3.0f) + 500, System.Convert.ToInt32(-1.0f) + 330, System.Convert.ToInt32(size), System.Convert.ToInt32(size)), UIPage.HeadingTopOrigin, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);

                spriteBatch.DrawString(spriteFont, "Loading ghost", new Vector2(10.0f, 10.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, "please wait...", new Vector2(235.0f, 190.0f), Color.Gold, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

                // Width in pixels of the filled part of the 600-pixel bar. A fileProgress of 0.25
                // gives 150 pixels of green, followed by 450 pixels of grey starting at x 189.
                int frw = Convert.ToInt32(600.0f * racing.fileProgress);

                // Each part is drawn only when it has some width, so a bar at 0 or 1 draws only
                // one region.
                if (racing.fileProgress > 0.0f)
                {
                    spriteBatch.Draw(texture, new Rectangle(39, 254, frw, 30), UIPage.ReplayRegionGreen, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.5f);
                }
                if (racing.fileProgress < 1.0f)
                {
                    spriteBatch.Draw(texture, new Rectangle(39 + frw, 254, 600 - frw, 30), UIPage.ReplayRegionGrey, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.5f);
                }
                // The pointer marks the boundary between the two parts, shifted 2 pixels left and
                // raised 6 pixels above the bar.
                spriteBatch.Draw(texture, new Rectangle(39 + frw - 2, 248, UIPage.ReplayRegionPointer.Width, UIPage.ReplayRegionPointer.Height), UIPage.ReplayRegionPointer, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);
            }
        }
    }
}
