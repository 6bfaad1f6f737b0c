/*
 * Lets the player step through six racing tracks. Each up or down press resets the terrain surface
 * and builds the newly highlighted track, and Draw shows its name plus record holder and time, or
 * a reason why none can be shown. Every frame it turns the pylon lights on and, if a multiplayer
 * session exists, clears all race request and response flags. Pressing A sets the current track
 * and hands over to the multiplayer lobby or to the ghost menu, first telling the ghost menu
 * whether a ghost exists. Start, B and a valid A all restore the camera mode from previousMode
 * before leaving.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace FlightAdventure2
{
    /// <summary>
    /// Presents the menu options for racing menus on tracks.
    /// </summary>
    public class UIPageRacingMenuSelectTrack : UIPage
    {
        /// <summary>
        /// Track index from 0 to 5. The same value goes to CreateNewTrackInstance, SetCurrentTrack
        /// and the track record arrays, and it picks the name shown in Draw.
        /// </summary>
        public int settingsMenuRacingIndex = 0;
        /// <summary>
        /// Six entries, matching the six track names in Draw.
        /// </summary>
        private int settingsMenuRacingEntries = 6;

        public UserSettings settings;

        public Multiplayer multiplayer;

        public Racing racing;

        public Pylons pylons;

        public Terrain terrain;

        public Camera camera;

        public GuideInteraction guide;

        /// <summary>
        /// Camera mode written back to the camera whenever this page is left by Start, B or an
        /// accepted A. It starts as the follow camera with a stable horizon.
        /// </summary>
        public CameraMode previousMode = CameraMode.FollowAircraftStaticCamStableHorizon;

        public override bool SwitchToMultiplayerPossible()
        {
            // This page never offers a switch to multiplayer.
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

            // Runs every frame before the multiplayer flags are cleared and input is handled.
            CheckValidSignIn_ValidDevice(racing, guide, pageContainer);

            // display racing lights as active
            pylons.lightsOn = true;

            // Forces a redraw every frame.
            redrawRequired = true;

            // cancel all multiplayer and propagate to local menu status
            if (multiplayer.SessionExists())
            {
                // These flags are cleared on every frame the page is open. No race request,
                // response, accept or decline survives while a track is being chosen, and a
                // request is only raised again when A is pressed.
                racing.ResetMultiplayerRacingRequestFlags();
                multiplayer.multiplayerInfo.RemoteRaceRequest = false;
                multiplayer.multiplayerInfo.RemoteRaceResponse = false;
                multiplayer.multiplayerInfo.RemoteRaceAccept = false;
                multiplayer.multiplayerInfo.RemoteRaceDecline = false;
            }

            // ---- menu navigation -----------------
            // down
            if (gamepad.downSingle)
            { settingsMenuRacingIndex = NextOption(true, settingsMenuRacingIndex, settingsMenuRacingEntries); }
            // up
            if (gamepad.upSingle)
            { settingsMenuRacingIndex = NextOption(false, settingsMenuRacingIndex, settingsMenuRacingEntries); }

            // ---- menu selection change--------------
            if ((gamepad.downSingle == true) || (gamepad.upSingle == true))
            {
                // Any up or down press rebuilds the scene. The surface is reset first, and then a
                // track instance is created for the index NextOption just produced.
                terrain.surface.Reset();
                racing.CreateNewTrackInstance(settingsMenuRacingIndex);
            }

            // ---- go back to system menus -----------
            // start
            if (gamepad.StartSingle)
            {
                // insideAircraft is derived from the restored mode so that the two camera fields
                // agree.
                camera.cameraMode = previousMode;
                camera.insideAircraft = (camera.cameraMode == CameraMode.InsideAircraft);
                exitMenus = true;
            }
            // back
            if (gamepad.BSingle)
            {
                camera.cameraMode = previousMode;
                camera.insideAircraft = (camera.cameraMode == CameraMode.InsideAircraft);

                // B also resets the surface, and it clears acceptedOnlineRace on the racing menu
                // before going back to it.
                terrain.surface.Reset();

                nextUIPage = pageContainer.UIPageRacingMenu;
                pageContainer.UIPageRacingMenu.acceptedOnlineRace = false;
                nextPageRequest = true;
                turnLeft = false;
            }

            // ---- select option -----------
            // A
            if (gamepad.ASingle)
            {
                //--- in demo mode only allow selection of home run
                if ((!isDemoVersion) || (settingsMenuRacingIndex == 2))
                {
                    camera.cameraMode = previousMode;
                    camera.insideAircraft = (camera.cameraMode == CameraMode.InsideAircraft);

                    terrain.surface.Reset();

                    // The current track must be set before the branches below, because they read
                    // racing.currentTrack.
                    racing.SetCurrentTrack(settingsMenuRacingIndex);

                    // With a session, the page goes to the multiplayer lobby. The lobby's decline
                    // flag is cleared, a local race request is raised, and the chosen track index
                    // is stored in multiplayer_Time.
                    if (multiplayer.SessionExists())
                    {
                        nextUIPage = pageContainer.UIPageRacingMultiplayerLobbyStart;
                        pageContainer.UIPageRacingMultiplayerLobbyStart.raceDecline = false;
                        racing.multiplayer_LocalRacingRequest = true;
                        racing.multiplayer_Time = racing.currentTrack;
                    }
                    else
                    {
                        nextUIPage = pageContainer.UIPageRacingMenuGhost;
                        // The ghost lookup runs only when race info is available. Otherwise
                        // ghostAvailable is false, which limits the ghost menu to the race against
                        // time.
                        if (racing.RaceInfoAvailable == true)
                        { pageContainer.UIPageRacingMenuGhost.ghostAvailable = racing.IsGhostAvailableForTrack(racing.currentTrack); }
                        else
                        { pageContainer.UIPageRacingMenuGhost.ghostAvailable = false; }
                    }
                    // Both branches move forward, which is why turnLeft is true here.
                    nextPageRequest = true;
                    turnLeft = true;
                }

            }
        }

        /// <summary>
        /// Draws the page on the fly - FAST
        /// </summary>
        public override void Draw()
        {
            // X position of the track name. The three arrows are positioned relative to it.
            int spacing = 40;

            Rectangle pos;

            // Clears to transparent, unlike the ghost pages, which clear to a solid colour.
            device.Clear(Color.Transparent);

            // title
            spriteBatch.DrawString(spriteFont, "Select Racing Track", new Vector2(10.0f, 10.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

            // Only the highlighted track's name is drawn, always at mainMenuYs[1]. The list
            // scrolls through this one slot rather than moving a cursor.
            switch (settingsMenuRacingIndex)
            {
                case 0: spriteBatch.DrawString(spriteFont, "Island Hopper", new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f); break;
                case 1: spriteBatch.DrawString(spriteFont, "Cape Elephant", new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f); break;
                case 2: spriteBatch.DrawString(spriteFont, "Home Run", new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f); break;
                case 3: spriteBatch.DrawString(spriteFont, "Desert Trail", new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f); break;
                case 4: spriteBatch.DrawString(spriteFont, "West Coast", new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f); break;
                case 5: spriteBatch.DrawString(spriteFont, "Death Valley", new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f); break;
            }

            if ((isDemoVersion) && (settingsMenuRacingIndex != 2))
            {
                // Demo overlay for locked tracks: a 96×138 region of the texture is drawn at
                // double size with 0.8 alpha, and DrawLowBack replaces the select prompt because A
                // is ignored here.
                spriteBatch.Draw(texture, new Rectangle(200, 100, 192, 276), new Rectangle(924, 402, 96, 138), new Color(1.0f, 1.0f, 1.0f, 0.8f), 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);
                DrawLowBack();
            }
            else
            {
                DrawSelectAndBack();
            }

            // menu cursor arrow
            pos = new Rectangle(spacing - 35, UIPage.mainMenuYs[1] + 4, 30, 30);
            // One arrow points at the name. Two copies rotated by +90 and -90 degrees are placed
            // below and above it to show that up and down change the track.
            spriteBatch.Draw(texture, pos, UIPage.ReplayArrowGreen, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);
            pos = new Rectangle(spacing - 35 + 70, UIPage.mainMenuYs[1] + 4 + 35, 30, 30);
            spriteBatch.Draw(texture, pos, UIPage.ReplayArrowGreen, Color.White, MathHelper.ToRadians(90.0f), new Vector2(0, 0), SpriteEffects.None, 0.0f);
            pos = new Rectangle(spacing - 35 + 40, UIPage.mainMenuYs[1] + 4 - 3, 30, 30);
            spriteBatch.Draw(texture, pos, UIPage.ReplayArrowGreen, Color.White, MathHelper.ToRadians(-90.0f), new Vector2(0, 0), SpriteEffects.None, 0.0f);

            // Messages are checked in order of priority: no race info and not signed in gives the
            // sign-in hint, then no race info and no valid device gives the device hint, then no
            // race info alone gives a generic notice. Only when race info is available is the
            // record shown.
            if ((racing.RaceInfoAvailable == false) && (guide.validSignIn == false))
            {
                //--- race info not available!
                spriteBatch.DrawString(spriteFont, "In order to see track records", new Vector2(97.0f, 228.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, "please sign in before selecting 'Racing'", new Vector2(34.0f, 264.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            }
            else
            {
                if ((racing.RaceInfoAvailable == false) && (guide.validDevice == false))
                {
                    //--- race info not available!
                    spriteBatch.DrawString(spriteFont, "In order to see track records", new Vector2(97.0f, 228.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "please select a device before", new Vector2(97.0f, 264.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "selecting 'Racing'", new Vector2(97.0f, 300.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                }
                else
                {
                    // print last track record info
                    int tm;
                    if (racing.RaceInfoAvailable == false)
                    {
                        //--- race info not available!
                        spriteBatch.DrawString(spriteFont, "Race Info not available", new Vector2(97.0f, 228.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        spriteBatch.DrawString(spriteFont, "Track Record Holder:", new Vector2(122.0f, 180.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                        // A record time of zero means no record is stored for this track, so
                        // placeholders are shown for both the holder and the time.
                        if (racing.trackRecordTime[settingsMenuRacingIndex] == 0)
                        {
                            spriteBatch.DrawString(spriteFont, "- no record on file -", new Vector2(122.0f, 214.0f), Color.White, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.5f);

                            spriteBatch.DrawString(spriteFont, "Track Record Time:", new Vector2(122.0f, 287.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                            spriteBatch.DrawString(spriteFont, "- no record on file -", new Vector2(122.0f, 324.0f), Color.White, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.5f);
                        }
                        else
                        {
                            // The holder and time are read with settingsMenuRacingIndex, the
                            // highlighted track, not racing.currentTrack.
                            spriteBatch.DrawString(spriteFont, racing.trackRecordHolder[settingsMenuRacingIndex], new Vector2(122.0f, 214.0f), Color.Goldenrod, 0.0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);

                            // Uses the same conversion as the ghost menu. A stored 1830 becomes
                            // 6100 centiseconds, and with an offset of 0 that is shown as
                            // 01:01:00.
                            tm = Convert.ToInt32(Convert.ToDouble(racing.trackRecordTime[settingsMenuRacingIndex]) * 100.0 / 30.0) - racing.countdown.centiSecondsOffset;
                            spriteBatch.DrawString(spriteFont, "Track Record Time:", new Vector2(122.0f, 287.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                            spriteBatch.DrawString(spriteFont, String.Format("{0:d2}:{1:d2}:{2:d2}", tm / 6000, (tm / 100) % 60, tm % 100), new Vector2(122.0f, 324.0f), Color.Gold, 0.0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);
                        }
                    }
                }
            }
        }
    }
}
