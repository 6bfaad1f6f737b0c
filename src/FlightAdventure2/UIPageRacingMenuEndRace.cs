/*
 * Runs the end-of-race page, with input handling in Update and drawing in Draw, both split on the
 * same question: has the whole race finished? Before the race ends, Update watches the player's
 * sign-in and storage-device state, lets a local player who is still racing give up or close the
 * page, and stops the ghost opponent when needed. Once the race has finished, Update triggers
 * saving of the race info every frame until savingDone is set. It then shows a menu of up to three
 * entries: Exit Race, Replay Options and Ghost Options. Draw reads the same racing, multiplayer
 * and savingDone state to pick its texts, so the two methods must stay in step branch for branch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    /// <summary>
    /// End race
    /// </summary>
    public class UIPageRacingMenuEndRace : UIPage
    {
        //Options Menu
        public int settingsMenuRacingIndex = 0;
        /// <summary>
        /// Number of menu entries the cursor may move through. After saving, Update sets it every
        /// frame to 1, 2 or 3, depending on whether race info is available and whether a
        /// multiplayer session exists.
        /// </summary>
        private int settingsMenuRacingEntries = 3;
        /// <summary>
        /// Gates the post-race menu: until it is true, Update keeps calling
        /// PrepareForSavingRaceInfo and Draw shows the wait text. The page itself sets it only when
        /// there is no race info to save.
        /// </summary>
        public bool savingDone = false;
        public bool savingSuccess = false;
        /// <summary>
        /// Makes sure the ghost-availability value is handed to the ghost options page only on the
        /// first finished-race update after InitVariables.
        /// </summary>
        private bool DoOnce = true;

        /// <summary>
        /// These collaborators are read without null checks in Update and Draw, so each must be
        /// assigned before the page is shown.
        /// </summary>
        public UserSettings settings;
        public Multiplayer multiplayer;
        public Racing racing;
        public GuideInteraction guide;

        public AircraftObject aircraft;
        public AircraftObject opponentAircraft;

        /// <summary>
        /// Resets the flags for each visit, so saving runs again and the ghost handoff fires again.
        /// The menu cursor is left as it was; Update clamps it against the current entry count
        /// before using it.
        /// </summary>
        public override void InitVariables()
        {
            base.InitVariables();
            savingDone = false;
            savingSuccess = false;
            DoOnce = true;
        }

        /// <summary>
        /// This page refuses a switch to multiplayer while it is open.
        /// </summary>
        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }


        /// <summary>
        /// Each frame, handles two phases. While the race is still running, it handles sign-in
        /// checks and give-up input. Once the race has finished, it handles the one-time ghost
        /// handoff, saving, and then the menu. In the second phase, menu input is processed only
        /// after savingDone is true.
        /// </summary>
        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // Set on every update so the drawn values, which include the running countdown times,
            // are refreshed each frame.
            redrawRequired = true;

            // IsFinished covers the whole race, not just the local player. A local player who has
            // finished still takes this first branch until the race as a whole ends.
            if (!racing.IsFinished())
            {
                //Check if guide message is active
                if (guide.gamerSignedOff || guide.gamerSwitch)
                {
                    //Major fault, unable to continue this race
                    racing.RaceInfoAvailable = false;
                    // Each of the three guide checks clears RaceInfoAvailable. After saving, that
                    // reduces the menu to the single Exit entry and greys out the replay and ghost
                    // labels in Draw.
                    guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing", "For racing, please stay signed in with a valid device connected.", MessageBoxIcon.Error));
                }
                else if (guide.gamerNewSignIn)
                {
                    //the guide shows that the player has signed in again, cause the seleted player may have changed.
                    racing.RaceInfoAvailable = false;
                    guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing - new sign in", "Please select racing again to load your personal racing data.", MessageBoxIcon.Warning));
                }

                // This runs after the sign-in checks. If one of those already cleared
                // RaceInfoAvailable, this test fails, so only one message is queued per frame.
                if (racing.RaceInfoAvailable && !guide.validDevice)
                {
                    //Watch out for StorageDevice changes
                    racing.RaceInfoAvailable = false;
                    guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing", "For racing, please stay signed in with a valid device connected.", MessageBoxIcon.Warning));
                }

                // While the local player is still racing, A gives up and B or Start closes the
                // page without leaving the race.
                if (!racing.localPlayerFinishes())
                {
                    //local player ("you") is not finished
                    if (gamepad.ASingle)
                    {
                        // In a session, the give-up flag is set on both the racing state and the
                        // shared multiplayer info. multiplayer.Host decides whether the host or
                        // the client flag is set.
                        if (multiplayer.SessionExists())
                        {
                            //Session is running and player selects "Give up"

                            //Set live flags
                            if (multiplayer.Host) { racing.multiplayer_HostGivesUp = true; multiplayer.multiplayerInfo.HostGivesUp = true; }
                            else { racing.multiplayer_ClientGivesUp = true; multiplayer.multiplayerInfo.ClientGivesUp = true; }

                            //EndRace
                            racing.GiveUp();
                        }
                        else
                        {
                            //No session is running
                            racing.GiveUp();

                            // In single-player with a ghost, giving up also ends the ghost's run
                            // if it has not finished yet, so neither side is left racing.
                            if (settings.ghostEnabled)
                            {
                                //player gives up race, while the remote play is still active
                                if (!racing.remotePlayerFinishes())
                                {
                                    //End remotePlay
                                    racing.RemoteGivesUp();
                                }
                            }

                        }

                    }

                    // Closing is offered only in this not-yet-finished state. After the race ends,
                    // leaving goes through the menu and ExitRace.
                    if (gamepad.BSingle || gamepad.StartSingle)
                    {
                        closeUI = true;
                    }
                }
                else
                {
                    //local player has finished race.
                    if (racing.localPlayerWins())
                    {
                        // A single-player win against a ghost ends the ghost's run at once instead
                        // of waiting for it to reach the finish. In a session, the remote player
                        // is left to finish or give up on their own.
                        if (!multiplayer.SessionExists() && settings.ghostEnabled)
                        {
                            //player finished as first. remote player may finish later
                            if (!racing.remotePlayerFinishes())
                            {
                                //End remotePlay
                                racing.RemoteGivesUp();
                            }
                        }
                    }
                    else
                    {
                        //Second has finished, nothing to do right now. Table is shown, as soon as first player arrives
                    }
                }
            }
            else
            {
                //Race is completely finished. We need some post processing and show scoring:

                if (DoOnce)
                {
                    //First call, inform next page, if ghost is available
                    pageContainer.UIPageRacingMenuEndRaceGhostOptions.opponentGhostAvailable = multiplayer.SessionExists();
                    // opponentGhostAvailable is set to whether a session exists, and only once per
                    // visit because of DoOnce.
                    DoOnce = false;
                }


                // While savingDone is false, PrepareForSavingRaceInfo is called again on every
                // update. The page sets savingDone itself only when RaceInfoAvailable is false,
                // meaning nothing can be saved.
                if (!savingDone)
                {
                    if (racing.RaceInfoAvailable)
                    {
                        //save replay data AND ghost time (if available)
                        racing.PrepareForSavingRaceInfo(guide, false, false);
                    }
                    else
                    {
                        //can't save replay data
                        savingDone = true;
                    }

                }
                else
                {
                    //Check if guide message is active
                    if (guide.gamerSignedOff || guide.gamerSwitch)
                    {
                        //Major fault, unable to continue this race
                        racing.RaceInfoAvailable = false;
                        // After saving, losing the sign-in or the device leaves the race at once
                        // through ExitRace. The rest of this update still runs in the same frame.
                        guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing", "For racing, please stay signed in with a valid device connected.", MessageBoxIcon.Error));
                        ExitRace(pageContainer);
                    }
                    else if (guide.gamerNewSignIn)
                    {
                        //the guide shows that the player has signed in again, cause the seleted player may have changed.
                        racing.RaceInfoAvailable = false;
                        guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing - new sign in", "Please select racing again to load your personal racing data.", MessageBoxIcon.Warning));
                        ExitRace(pageContainer);
                    }

                    // Like the check before the race ends, this runs after the sign-in checks and
                    // is skipped if they already cleared RaceInfoAvailable.
                    if (racing.RaceInfoAvailable && !guide.validDevice)
                    {
                        //Watch out for StorageDevice changes
                        racing.RaceInfoAvailable = false;
                        guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing", "For racing, please stay signed in with a valid device connected.", MessageBoxIcon.Warning));
                        ExitRace(pageContainer);
                    }

                    //set menu options
                    if (!racing.RaceInfoAvailable)
                    {
                        // Without race info only Exit Race is selectable, so the cursor is clamped
                        // to 0. For example, a cursor left on Ghost Options (2) moves back to Exit
                        // Race.
                        settingsMenuRacingEntries = 1;
                        if (settingsMenuRacingIndex > 0) settingsMenuRacingIndex = 0;
                    }
                    else
                    {
                        if (multiplayer.SessionExists())
                        {
                            // In a session Ghost Options is not offered, so a cursor at 2 is
                            // clamped to 1 (Replay Options).
                            settingsMenuRacingEntries = 2;  //No ghost in MP
                            if (settingsMenuRacingIndex > 1) settingsMenuRacingIndex = 1;
                        }
                        else
                        {
                            settingsMenuRacingEntries = 3;
                        }
                    }

                    // NextOption returns the new cursor position within settingsMenuRacingEntries.
                    // The entry count is set just above, so the cursor never reaches an entry
                    // hidden this frame.
                    if (gamepad.downSingle) settingsMenuRacingIndex = NextOption(true, settingsMenuRacingIndex, settingsMenuRacingEntries);
                    if (gamepad.upSingle) settingsMenuRacingIndex = NextOption(false, settingsMenuRacingIndex, settingsMenuRacingEntries);

                    if (gamepad.ASingle)
                    {
                        // Index 0 is Exit Race, 1 is Replay Options and 2 is Ghost Options. This
                        // matches the label order in Draw, which puts them at mainMenuYs[5], [6]
                        // and [7].
                        switch (settingsMenuRacingIndex)
                        {
                            case 0:
                                // Exiting also works when race info is missing, because Exit Race
                                // is the only entry left in that case.
                                ExitRace(pageContainer);
                                break;

                            case 1:
                                // Race info is checked again here, so a replay page is never
                                // opened without saved race info.
                                if (racing.RaceInfoAvailable)
                                {
                                    // The target page's variables are reset before the switch, so
                                    // it starts fresh for this race.
                                    pageContainer.UIPageRacingMenuEndRaceReplayOptions.InitVariables();
                                    nextUIPage = pageContainer.UIPageRacingMenuEndRaceReplayOptions;
                                    nextPageRequest = true;
                                    turnLeft = true;
                                }
                                break;
                            case 2:
                                if (racing.RaceInfoAvailable)
                                {
                                    // The same pattern as the replay case, for the ghost options
                                    // page, whose opponentGhostAvailable value was already set on
                                    // the first finished-race update.
                                    pageContainer.UIPageRacingMenuEndRaceGhostOptions.InitVariables();
                                    nextUIPage = pageContainer.UIPageRacingMenuEndRaceGhostOptions;
                                    nextPageRequest = true;
                                    turnLeft = true;
                                }
                                break;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Clears the racing multiplayer and give-up flags, the multiplayer racing info and the
        /// lobby start page flags, then sets exitRace. Every exit path from the finished-race menu
        /// goes through here.
        /// </summary>
        private void ExitRace(UIPageContainer pageContainer)
        {
            racing.ResetMultiplayerFlags();
            racing.ResetMultiplayerGiveUpFlags();
            multiplayer.ResetRacingInfo();
            pageContainer.UIPageRacingMultiplayerLobbyStart.ResetFlags();
            exitRace = true;
        }
        /// <summary>
        /// Draws the same branches as Update. Before the race ends, it shows a give-up prompt or a
        /// waiting screen. After the race ends, it shows a result headline, then the wait text, a
        /// waiting message, or the results table with the menu.
        /// </summary>
        public override void Draw()
        {
            // LEFT is the x column for menu labels. The selection arrow is drawn 35 pixels to its
            // left, and the waiting texts start 150 pixels to its left.
            int LEFT = 200;

            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();

            Rectangle replayArrow;

            if (!racing.IsFinished())
            {
                //---------------------------------------------------------------------------
                //depends, who has finished the racing course
                //---------------------------------------------------------------------------
                if (!racing.localPlayerFinishes())
                {
                    // Shown while the local player is still racing. "Give up" is the only option,
                    // so the arrow is fixed on that row.
                    DrawSelectAndBack();

                    if (!multiplayer.SessionExists()) spriteBatch.DrawString(spriteFont, "Singleplayer race", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    else spriteBatch.DrawString(spriteFont, "Multiplayer race", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

                    spriteBatch.DrawString(spriteFont, "Give up", new Vector2(LEFT, mainMenuYs[4]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);

                    replayArrow = new Rectangle(LEFT - 35, mainMenuYs[4] + 4, 30, 30);
                    spriteBatch.Draw(texture, replayArrow, ReplayArrowGreen, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0f);
                }
                else
                {
                    // In single-player, once the local player has finished but the race has not,
                    // this branch draws nothing beyond the background.
                    if (multiplayer.SessionExists())
                    {
                        //---------------------------------------------------------------------------
                        // Can only be, if "WE" finished
                        //---------------------------------------------------------------------------



                        if (racing.localPlayerWins())
                        {
                            //---------------------------------------------------------------------------
                            // Winning
                            //---------------------------------------------------------------------------
                            spriteBatch.DrawString(spriteFont, "You have won the Race!", new Vector2(10, 10), Color.LightGoldenrodYellow, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                            // The centisecond count is split into minutes, seconds and hundredths.
                            // For example, 12345 gives 12345/6000 = 2, (12345/100)%60 = 3 and
                            // 12345%100 = 45, shown as "02:03:45".
                            spriteBatch.DrawString(spriteFont, string.Format("{0:d2}:{1:d2}:{2:d2}", (racing.countdown.centiSecondsFirst / 6000), (racing.countdown.centiSecondsFirst / 100) % 60, racing.countdown.centiSecondsFirst % 100), new Vector2(150, 60), Color.White, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);
                            spriteBatch.DrawString(spriteFont, "Waiting for opponent to ", new Vector2(LEFT - 150, mainMenuYs[4]), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                            spriteBatch.DrawString(spriteFont, "enter this lobby.", new Vector2(LEFT - 150, mainMenuYs[5]), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                            // The remaining time from centiSecondsLastMinute uses the same format,
                            // drawn larger and in red under the waiting message.
                            spriteBatch.DrawString(spriteFont, string.Format("{0:d2}:{1:d2}:{2:d2}", (racing.countdown.centiSecondsLastMinute / 6000), (racing.countdown.centiSecondsLastMinute / 100) % 60, racing.countdown.centiSecondsLastMinute % 100), new Vector2(LEFT - 150, mainMenuYs[6]), Color.Red, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);

                        }
                        else
                        {
                            //---------------------------------------------------------------------------
                            // "Wir" have given up
                            //---------------------------------------------------------------------------
                            spriteBatch.DrawString(spriteFont, "Multiplayer Race", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

                            // This branch covers a local player who has finished without winning
                            // in a session, which the headline treats as having given up.
                            spriteBatch.DrawString(spriteFont, "You gave up the race", new Vector2(LEFT - 150, mainMenuYs[3]), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                            spriteBatch.DrawString(spriteFont, "Waiting for opponent to finish", new Vector2(LEFT - 150, mainMenuYs[4]), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                            spriteBatch.DrawString(spriteFont, "or to give up as well.", new Vector2(LEFT - 150, mainMenuYs[5]), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                        }

                    }

                }
            }
            else
            {
                //---------------------------------------------------------------------------
                // Whole race has been finished completely -> either we won, or opponent
                //---------------------------------------------------------------------------
                if (racing.localPlayerWins())
                {
                    // In single-player without a ghost, there is no opponent to beat, so the
                    // headline says "finished" rather than "won".
                    if (multiplayer.SessionExists()) spriteBatch.DrawString(spriteFont, "You have won the Race!", new Vector2(10, 10), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    else
                    {
                        if (settings.ghostEnabled)
                        {
                            spriteBatch.DrawString(spriteFont, "You have won the Race!", new Vector2(10, 10), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                        }
                        else spriteBatch.DrawString(spriteFont, "You have finished the Race!", new Vector2(10, 10), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    }

                }
                else
                {
                    if (racing.remotePlayerWins())
                    {
                        spriteBatch.DrawString(spriteFont, "Opponent has won the Race!", new Vector2(10, 10), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        // With no winner, the headline separates both players giving up from the
                        // race running out of time.
                        if (racing.BothGaveUp()) spriteBatch.DrawString(spriteFont, "Race end", new Vector2(10, 10), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                        else spriteBatch.DrawString(spriteFont, "Time is up", new Vector2(10, 10), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    }
                }

                //---------------------------------------------------------------------------
                if (!savingDone)
                {
                    // Shown while saving is in progress. The result headline above is still drawn.
                    spriteBatch.DrawString(spriteFont, "...please wait...", new Vector2(97, 228), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                }
                else
                {
                    // Until both players have finished, the menu labels are hidden. The selection
                    // arrow below is still drawn, because it sits outside this if.
                    if (!racing.BothHaveFinished())
                    {
                        //---------------------------------------------------------------------------
                        // Whole race has been finished completely -> either we won, or opponent
                        //---------------------------------------------------------------------------
                        spriteBatch.DrawString(spriteFont, "Waiting for opponent to ", new Vector2(LEFT - 150, 228), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                        spriteBatch.DrawString(spriteFont, "enter this lobby.", new Vector2(LEFT - 150, 264), Color.Goldenrod, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        //Could be, that save ghost or replay failed, but lets ignore that
                        //---------------------------------------------------------------------------
                        // Race done
                        //---------------------------------------------------------------------------
                        DrawSelect();

                        //Check who is who - or never mind?
                        int YSHIFT = 10;
                        // TIME is converted from a place time into centiseconds. For example, a
                        // firstPlaceTime of 3000 gives 3000*100/30 = 10000, minus a
                        // centiSecondsOffset of 200, which gives 9800 and is shown as
                        // "(01:38:00)".
                        int TIME; //show time rather than cs

                        if (racing.localPlayerWins())
                        {
                            spriteBatch.DrawString(spriteFont, "1st: " + racing.localPlayerName, new Vector2(99, 85 - YSHIFT), Color.Gold, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);

                            //IMPORTANT _ THIS IS NOT PRECISE ENOUGH!!!!
                            TIME = System.Convert.ToInt32(System.Convert.ToDouble(racing.firstPlaceTime) * 100 / 30.0f) - racing.countdown.centiSecondsOffset;
                            spriteBatch.DrawString(spriteFont, String.Format("({0:d2}:{1:d2}:{2:d2})", TIME / 6000, (TIME / 100) % 60, TIME % 100), new Vector2(197, 146 - YSHIFT), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

                            // A second place is listed only if the remote player finished without
                            // giving up and has a positive SecondPlaceTime. Otherwise only the
                            // winner is shown.
                            if (racing.remotePlayerFinishes() && !racing.remotePlayerGaveUp() && 0 < racing.SecondPlaceTime)
                            {
                                spriteBatch.DrawString(spriteFont, "2nd: " + racing.remotePlayerName, new Vector2(90, 187 - YSHIFT), Color.Silver, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);

                                //IMPORTANT _ THIS IS NOT PRECISE ENOUGH!!!!
                                TIME = System.Convert.ToInt32(System.Convert.ToDouble(racing.SecondPlaceTime) * 100 / 30.0f) - racing.countdown.centiSecondsOffset;
                                spriteBatch.DrawString(spriteFont, String.Format("({0:d2}:{1:d2}:{2:d2})", TIME / 6000, (TIME / 100) % 60, TIME % 100), new Vector2(197, 248 - YSHIFT), Color.Silver, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                            }

                        }
                        else
                        {
                            if (racing.remotePlayerWins())
                            {
                                spriteBatch.DrawString(spriteFont, "1st: " + racing.remotePlayerName, new Vector2(99, 85 - YSHIFT), Color.Gold, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);

                                //IMPORTANT _ THIS IS NOT PRECISE ENOUGH!!!!
                                TIME = System.Convert.ToInt32(System.Convert.ToDouble(racing.firstPlaceTime) * 100 / 30.0f) - racing.countdown.centiSecondsOffset;
                                spriteBatch.DrawString(spriteFont, String.Format("({0:d2}:{1:d2}:{2:d2})", TIME / 6000, (TIME / 100) % 60, TIME % 100), new Vector2(197, 146 - YSHIFT), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

                                // This is the mirror of the remote second-place check, with the
                                // local player in second place.
                                if (racing.localPlayerFinishes() && !racing.localPlayerGaveUp() && 0 < racing.SecondPlaceTime)
                                {
                                    spriteBatch.DrawString(spriteFont, "2nd: " + racing.localPlayerName, new Vector2(90, 187 - YSHIFT), Color.Silver, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);

                                    //IMPORTANT _ THIS IS NOT PRECISE ENOUGH!!!!
                                    TIME = System.Convert.ToInt32(System.Convert.ToDouble(racing.SecondPlaceTime) * 100 / 30.0f) - racing.countdown.centiSecondsOffset;
                                    spriteBatch.DrawString(spriteFont, String.Format("({0:d2}:{1:d2}:{2:d2})", TIME / 6000, (TIME / 100) % 60, TIME % 100), new Vector2(197, 248 - YSHIFT), Color.Silver, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                                }
                            }
                            else
                            {
                                //a) only one player finishes
                                //b) none of them, but race time is over, local player was first and remote happend to finish that.. -> handled above

                                spriteBatch.DrawString(spriteFont, "No Winner", new Vector2(214, 153), Color.White, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0.5f);
                            }
                        }

                        // The labels sit at mainMenuYs[5] to [7] plus 10, the same offsets the
                        // arrow uses. Without race info they are grey, and Ghost Options is not
                        // drawn in a session, which matches the entry count set in Update.
                        spriteBatch.DrawString(spriteFont, "Exit Race", new Vector2(LEFT, mainMenuYs[5] + 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                        if (!racing.RaceInfoAvailable)
                        {
                            spriteBatch.DrawString(spriteFont, "Replay Options", new Vector2(LEFT, mainMenuYs[6] + 10), Color.Gray, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                            if (!multiplayer.SessionExists()) spriteBatch.DrawString(spriteFont, "Ghost Options", new Vector2(LEFT, mainMenuYs[7] + 10), Color.Gray, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                        }
                        else
                        {
                            spriteBatch.DrawString(spriteFont, "Replay Options", new Vector2(LEFT, mainMenuYs[6] + 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                            if (!multiplayer.SessionExists()) spriteBatch.DrawString(spriteFont, "Ghost Options", new Vector2(LEFT, mainMenuYs[7] + 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0f);
                        }

                    }

                    // The arrow row is the cursor index shifted by 5. For example, index 1 puts it
                    // at mainMenuYs[6] + 14, beside Replay Options.
                    replayArrow = new Rectangle(LEFT - 35, mainMenuYs[settingsMenuRacingIndex + 5] + 4 + 10, 30, 30);
                    spriteBatch.Draw(texture, replayArrow, ReplayArrowGreen, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0f);

                }
            }
        }
    }
}
