/*
 * Advances the game by one frame through a state machine driven by gameStatus.GeneralStatus, which
 * moves from the start screen through storage selection and terrain loading into free flight,
 * menus and races. Each frame first refreshes shared input and flags: the pad state, trial mode,
 * guide interaction, picture show and multiplayer timing. It then runs only the branch for the
 * current status, and that branch may switch status for the next frame. Menus are entered by
 * recording previousGeneralStatus so closing them can return there. The demo checks use
 * collisionTimeOut, trialTime and SalesScreenTrigger to raise the sales menu, and the pause
 * helpers combine controller loss and window focus into one local pause flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace FlightAdventure2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class FAGame : Microsoft.Xna.Framework.Game
    {		
        /// <summary>
        /// Called by the framework once per frame; base.Update runs last, after all game-specific
        /// work, so framework components see the state this method has just changed.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // collisionTimeOut counts frames down to zero and stops there; the three demo checks
            // do nothing while it is above zero.
            if (collisionTimeOut > 0)
                collisionTimeOut--;

            // Both reset flags last one frame only: they are set by a flight-reset menu result and
            // read in CheckMultiplayerResetFlightRequest within the same frame.
            doHostReset = false;
            doClientReset = false;

            // Read every frame, so a purchase made through the guide takes effect without a
            // restart.
            isDemoVersion = Guide.IsTrialMode;

            // even if pad pressed only one wat input is processing
            if (guideInteraction.validPlayerIndex)
            {
                // Input comes from the controller of the signed-in player when the guide has one;
                // otherwise player one's pad is used.
                FAGamePad.Update(GamePad.GetState(guideInteraction.playerIndex));
            }
            else
            {
                FAGamePad.Update(GamePad.GetState(PlayerIndex.One));
            }

            // In free camera mode the pad moves the camera, so flight control is switched off to
            // keep the same stick from also flying the aircraft.
            if (camera.cameraMode == CameraMode.Free)
            {
                FAGamePad.flightControlActive = false;
            }

            #region testing
            // Step size for the manual x/y/z corrections below; each single press moves a value by
            // 5 units.
            float correctionIncrement = 5f;

            // Everything up to the end of this region runs only when testing is enabled.
            if (testingEnabled == true)
            {
                // The test object can ask for the menu cube's pointers to be reset; that request
                // is acted on in the same frame.
                test.Update(gameStatus);

                if (test.triggerResetMenuPointers == true)
                {
                    menuCube.ResetMenuPointers();
                }

                // With a session open, a single A press sets networkdelayPointer back to 0 when it
                // is 5 or more, and a single B press does the same for networklossPointer.
                if (FAGamePad.ASingle == true)
                {
                    if (multiplayerObject.SessionExists() == true)
                    {
                        if (networkdelayPointer >= 5)
                            networkdelayPointer = 0;
                    }
                }

                if (FAGamePad.BSingle == true)
                {
                    if (multiplayerObject.SessionExists() == true)
                    {
                        if (networklossPointer >= 5)
                            networklossPointer = 0;
                    }
                }

                // Holding B together with the left shoulder sets the camera speed to 2.
                if (FAGamePad.State.Buttons.B == ButtonState.Pressed && FAGamePad.State.Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    camera.cameraSpeed = 2;
                }

                //Damage test
				damageModel.test_ignoreSpeed = true;

                // testTicker counts down one step per frame, applying one damage hit per step: at
                // 3 the left aileron section, at 2 the right tip section, at 1 the elevator. At 0
                // nothing more is applied until testTicker is set again.
                if (testTicker == 3)
                {
					damageModel.CalculateDamageStaticObstacle(aircraft.physics, ObroNex.Aircraft1.EStructureElements.WingLeftAileronSection, false);
					testTicker--;
                }
                else if (testTicker == 2)
                {
					damageModel.CalculateDamageStaticObstacle(aircraft.physics, ObroNex.Aircraft1.EStructureElements.WingRightTipSection, false);
					testTicker--;
                }
                else if (testTicker == 1)
                {
					damageModel.CalculateDamageStaticObstacle(aircraft.physics, ObroNex.Aircraft1.EStructureElements.Elevator, false);
					testTicker--;
                }

                // With A released, left/right moves xCorr and up/down moves zCorr; with A held,
                // up/down moves yCorr instead. Example: xCorr 0, two left presses with A up gives
                // -10.
                float delta1 = correctionIncrement;
                if (FAGamePad.State.Buttons.A == ButtonState.Released)
                {
                    if (FAGamePad.leftSingle == true)
                    {
                        xCorr = xCorr - delta1;
                    }
                    if (FAGamePad.rightSingle == true)
                    {
                        xCorr = xCorr + delta1;
                    }
                }

                float delta2 = correctionIncrement;
                if (FAGamePad.State.Buttons.A == ButtonState.Released)
                {
                    if (FAGamePad.upSingle == true)
                    {
                        zCorr = zCorr - delta2;
                    }
                    if (FAGamePad.downSingle == true)
                    {
                        zCorr = zCorr + delta2;
                    }
                }
                else
                {
                    if (FAGamePad.upSingle == true)
                    {
                        yCorr = yCorr - delta2;
                    }
                    if (FAGamePad.downSingle == true)
                    {
                        yCorr = yCorr + delta2;
                    }
                }
                // Convert.ToInt32 rounds the float corrections to the nearest integer before they
                // are shown on the HUD.
                hud.Xcorr = Convert.ToInt32(xCorr);
                hud.Ycorr = Convert.ToInt32(yCorr);
                hud.Zcorr = Convert.ToInt32(zCorr);

                // The picture show takes xCorr as its x value and zCorr as its y value.
                pictureShow.xCorr = xCorr;
                pictureShow.yCorr = zCorr;
            }
            #endregion

            // The guide is updated before its requests are processed, so
            // DoGuideInteractionRequests sees this frame's sign-in and device state.
            guideInteraction.Update();
            
            // Of the commands returned here, only TryLoadSettings is acted on in this method.
            GuideInterActionCommand guideInteractionCommand = guideInteraction.DoGuideInteractionRequests(aircraft, menuCube, racing);
            if (guideInteractionCommand == GuideInterActionCommand.TryLoadSettings)
            {
                TryToLoadSettings();
            }

            // While the guide overlay is open, button presses are discarded and rumble is turned
            // off so nothing acts on input meant for the overlay.
            if (guideInteraction.pauseForGuide == true)
            {
                FAGamePad.ResetButtons();
                if (guideInteraction.validPlayerIndex == true)
                    SetControllerRumble(guideInteraction.playerIndex, ref aircraft, false);
            }

            #region PictureShow
            // The picture show gets the guide interaction by reference and the trial flag read
            // above.
            pictureShow.Update(gameTime, ref guideInteraction, isDemoVersion);
            #endregion

            statusMessage.Update(gameTime);

            //Multiplayer info
            multiplayerObject.cachedGameTime = gameTime;
            // The multiplayer object gets this frame's time and trial flag before any branch below
            // queries or updates the session.
            multiplayerObject.demoVersion = isDemoVersion;

            // The opponent's shadow is prepared whenever a session exists, or during a replay in
            // which the opponent aircraft is visible; in all other cases it is off.
            bool activateOpponentShadow;
            if (multiplayerObject.SessionExists() == true)
            {
                activateOpponentShadow = true;
            }
            else if ((aircraft.opponentVisible == true) && (gameStatus.SimulationStatus == SimulationStati.Replay))
            {
                activateOpponentShadow = true;
            }
            else
            {
                activateOpponentShadow = false;
            }

            // Starts each frame unpaused; each active branch recomputes it through
            // CheckControllerDisconnect and then CheckActiveness.
            bool localPlayerPause = false;

            switch (gameStatus.GeneralStatus)
            {
                #region Initializing
                case GameStati.Initializing:
                    break;
                #endregion
                #region StartScreenActive

                // The start screen music is started once; musicStarted keeps it from restarting on
                // every frame the start screen stays up.
                case GameStati.StartScreenActive:
                    if (musicStarted == false)
                    {
                        vDAudioMusic.PlayMusic(VDAudioMusic.MusicTitle.Victory);
                        vDAudioMusic.Volume = 1;
                        musicStarted = true;
                    }
                    StartScreenActive(gameTime);
                    audioEngine.Update();
                    break;

                #endregion
                #region WaitForStorageDeviceSelected

                // Waits in this state until the guide is no longer shown, then moves on to
                // StorageDeviceSelected on the next frame.
                case GameStati.WaitForStorageDeviceSelected:
                    if (guideInteraction.pauseForGuide == false)
                    {
                        gameStatus.GeneralStatus = GameStati.StorageDeviceSelected;
                    }
                    audioEngine.Update();
                    break;

                #endregion
                #region StorageDeviceSelected

                // Lasts a single frame: the loading picture show starts with the millisecond
                // component (0 to 999) of the total game time, and the status is set to
                // LoadingTerrain before LoadTerrain is called.
                case GameStati.StorageDeviceSelected:

                    pictureShow.StartTerrainLoading(gameTime.TotalGameTime.Milliseconds);
                    gameStatus.GeneralStatus = GameStati.LoadingTerrain;
                    LoadTerrain();					
                    audioEngine.Update();
                    break;

                #endregion
                #region LoadingTerrain

                // LoadingTerrain is called on every frame spent in this state; this branch itself
                // never changes GeneralStatus.
                case GameStati.LoadingTerrain:
                    LoadingTerrain();					
                    audioEngine.Update();
                    break;
            
                #endregion
                #region SimulationRunning

                case GameStati.SimulationRunning:

                    //Race mode toggle off
                    racing.raceActive = false;


                    //Demo handling

                    if (isDemoVersion == true)
                    {
                        // In trial mode the border, time and landing checks run first. If any of
                        // them set the trigger, the sales page opens, the game switches to menus
                        // and the trigger goes back to Off.
                        CheckDemoBorder(GameStati.SimulationRunning);
                        CheckDemoTime(GameStati.SimulationRunning, gameTime);
                        CheckDemoLandingStatus(GameStati.SimulationRunning);

                        if (SalesScreenTrigger == SalesScreenTriggerStatus.On)
                        {
                            menuCube.StartWithPage(menuCube.pageContainer.UIPageSalesMenu);
                            gameStatus.GeneralStatus = GameStati.MenusActive;
                            SalesScreenTrigger = SalesScreenTriggerStatus.Off;
                        }
                    }

                    // Controller loss is checked before window focus; CheckActiveness can only add
                    // a pause, except while a test is active, when it clears it.
                    localPlayerPause = CheckControllerDisconnect(localPlayerPause);

                    localPlayerPause = CheckActiveness(localPlayerPause);

                    // Rumble follows the aircraft only when the setting is on, the local player is
                    // not paused and no replay is playing.
                    if (guideInteraction.validPlayerIndex == true)
                        SetControllerRumble(guideInteraction.playerIndex, ref aircraft, settings.rumbleEnabled && localPlayerPause == false && !(gameStatus.SimulationStatus == SimulationStati.Replay));

                    // Handling multiplayer race invitations
                    multiplayerObject.invitationAcceptPossible = true;
                    // Invitations can be accepted while flying, except in the trial version.
                    if (isDemoVersion == true)
                    {
                        multiplayerObject.invitationAcceptPossible = false;
                    }

                    // The three branches are exclusive: a Start press opens the menu, otherwise an
                    // accepted but not yet handled invitation opens the multiplayer join page.
                    // Only when neither happens does normal simulation run this frame.
                    if (FAGamePad.StartSingle == true)
                    {
                        menuCube.Start();
                        previousGeneralStatus = GameStati.SimulationRunning;
                        gameStatus.GeneralStatus = GameStati.MenusActive;
                    }
                    else if (multiplayerObject.inviteAccepted == true && multiplayerObject.invitationHandled == false)
                    {
                        //Invitation accepted

                        multiplayerObject.invitationHandled = true;

                        // previousGeneralStatus lets the menu return to free flight when it
                        // closes.
                        previousGeneralStatus = GameStati.SimulationRunning;
                        menuCube.pageContainer.UIPageMultiplayer.state = UIPageMultiplayer.UIState.joiningSession;
                        menuCube.StartWithPage(menuCube.pageContainer.UIPageMultiplayer);
                        gameStatus.GeneralStatus = GameStati.MenusActive;

                    }
                    else
                    {       
                        //Normal simulation handling

                        //Update map
                        UpdateMap();

                        // Pressing X during a replay whose recorded plane parts don't match pauses
                        // it and shows the missing-parts page; without a mismatch X is ignored
                        // here.
                        if ((gameStatus.SimulationStatus == SimulationStati.Replay) && FAGamePad.XSingle == true)
                        {
                            if (aircraft.replay.planePartsMismatch == true)
                            {
                                aircraft.replay.Pause();
                                previousGeneralStatus = GameStati.SimulationRunning;
                                menuCube.StartWithPage(menuCube.pageContainer.UIPageMissingPartsInfo);
                                gameStatus.GeneralStatus = GameStati.MenusActive;
                            }
                        }

                        // CheckFubarStatus runs after the map update and before race requests and
                        // the aircraft update.
                        CheckFubarStatus();


                        //Race request handler

                        if ((multiplayerObject.SessionExists() == true))
                        {
                            // The request message is hidden at the start of each frame and shown
                            // again below only while a remote request is still waiting for a local
                            // answer.
                            hud.showRaceRequestMessage = false;

                            //Check if remote peer wants us do race
                            if (multiplayerObject.multiplayerInfo.RemoteRaceRequest && (gameStatus.RaceStatus != RaceStati.RaceActive))
                            {


                                //Catch earlier race handshake packages

                                if ((multiplayerObject.lastRec == Multiplayer.NetworkPackageType.Game) ||
                                    (multiplayerObject.lastRec == Multiplayer.NetworkPackageType.GameDamage))
                                {
                                    //Packages not yet received, wait for them
                                    racing.ResetMultiplayerRacingRequestFlags();
                                    // A last received packet of type Game or GameDamage means the
                                    // handshake packets have not arrived yet. All request flags
                                    // are cleared so the request is handled again once they have.
                                    multiplayerObject.multiplayerInfo.RemoteRaceRequest = false;
                                    multiplayerObject.multiplayerInfo.RemoteRaceResponse = false;
                                    multiplayerObject.multiplayerInfo.RemoteRaceAccept = false;
                                    multiplayerObject.multiplayerInfo.RemoteRaceDecline = false;
                                }
                                else
                                {
                                    // Until the local player answers, the message stays up and
                                    // readiness and race time are reset on every frame.
                                    if (racing.multiplayer_LocalRacingRequestResponse == false)
                                    {
                                        //Display race request message
                                        hud.showRaceRequestMessage = true;

                                        //Reset readiness stuff and race time
                                        racing.ResetMultiplayerReadiness();
                                        multiplayerObject.ResetRacingReadinessInfo();
                                        raceTime = 0;
                                    }

                                    //In case Player A accepts race
                                    if (FAGamePad.ASingle == true)
                                    {
                                        //Set response flags
                                        racing.multiplayer_LocalRacingRequestResponse = true;
                                        racing.multiplayer_LocalRacingRequestAccepted = true;

                                        // Accepting switches to menus and opens the racing menu in
                                        // lobby mode, with the current track chosen from the
                                        // host's time.
                                        gameStatus.GeneralStatus = GameStati.MenusActive;

                                        //Start lobby menu
                                        racing.SetCurrentTrack(multiplayerObject.multiplayerInfo.hostTime);
                                        racing.PrepareForLoadingRaceInfo(guideInteraction);
                                        menuCube.pageContainer.UIPageRacingMultiplayerLobbyStart.readyRoom = true;
                                        racing.PrepareForLoadingRaceInfo(guideInteraction);
                                        menuCube.pageContainer.UIPageRacingMenu.InitVariables();
                                        menuCube.pageContainer.UIPageRacingMenu.acceptedOnlineRace = true;
                                        menuCube.StartWithPage(menuCube.pageContainer.UIPageRacingMenu);
                                        previousGeneralStatus = GameStati.SimulationRunning;

                                        //Reset message, read middle button press
                                        hud.showRaceRequestMessage = false;
                                        // The single press is consumed so later code in this frame
                                        // does not act on it again.
                                        FAGamePad.ASingle = false;
                                    }

                                    //In case Player A denies race
                                    if (FAGamePad.BSingle == true)
                                    {
                                        //Set response flags
                                        racing.multiplayer_LocalRacingRequestResponse = true;
                                        // Declining only sets the response flags; the game stays
                                        // in free flight.
                                        racing.multiplayer_LocalRacingRequestDenied = true;

                                        //Reset message, read right button press
                                        hud.showRaceRequestMessage = false;
                                        FAGamePad.BSingle = false;
                                    }

                                } //Catch earlier race handshake packages

                            }
                            else if (!multiplayerObject.multiplayerInfo.RemoteRaceRequest)
                            {
                                // Once the remote peer no longer requests a race, the local
                                // request flags are cleared, ready for a new request.
                                racing.ResetMultiplayerRacingRequestFlags();
                            }

                        }  //if ((multiplayerObject.SessionExists() == true))




                        //Update gameAircraft
                        UpdateGameAircrafts(gameTime, gameStatus, multiplayerObject.SessionExists(), false, localPlayerPause, true);
                    
                        //Update hud
                        hud.Update(gameTime, aircraft, false, Vector3.Zero);
                        //Update camera
                        camera.Update(FAGamePad, gameTime, terrain, aircraft, aircraftOpponent, activateOpponentShadow, settings, hud, racing, menuCube, mapVisible, false, statusMessage);

                        //Update sound
                        UpdateSound(gameTime, localPlayerPause, localPlayerPause, activateOpponentShadow, false, null);
                    
                        // The local aircraft's shadow is always prepared; the opponent's only when
                        // activateOpponentShadow is set.
                        SunCamera1.PrepareShadow(terrain, aircraft, camera);

                        if (activateOpponentShadow == true)
                        {
                            SunCamera2.PrepareShadow(terrain, aircraftOpponent, camera);
                        }
                        //Update terrain
                        terrain.Update(ref camera, aircraft);
                        //Update trees
                        trees.Update(ref camera, aircraft.position);

                        // Collisions are checked only in normal simulation, never during replays.
                        // In a session only the host checks them; single player uses the local
                        // check without a ghost.
                        if (gameStatus.SimulationStatus == SimulationStati.Normal)
                        {
                            if (multiplayerObject.SessionExists() == true)
                            {
                                if (multiplayerObject.Host == true)
                                {
                                    CheckMultiplayerCollisions(gameTime);
                                }
                            }
                            else
                            {
                                CheckSinglePlayerCollisions(gameTime, false);
                            }
                        }
                    }

                    break;
            
                #endregion
                #region MenusActive
                // MenusActive also keeps the world and any multiplayer session updating behind the
                // menu, then acts on the MenuResult returned by menuCube.Update.
                case GameStati.MenusActive:

                    //Race mode toggle on depending on condition
                    racing.raceActive = (previousGeneralStatus == GameStati.RaceActive ? true : false);

                    // Same pause order as in free flight; rumble is always off while a menu is
                    // shown.
                    localPlayerPause = CheckControllerDisconnect(localPlayerPause);

                    localPlayerPause = CheckActiveness(localPlayerPause);

                    if (guideInteraction.validPlayerIndex == true)
                        SetControllerRumble(guideInteraction.playerIndex, ref aircraft, false);

                    // Handling multiplayer race invitations
                    multiplayerObject.invitationAcceptPossible = menuCube.GetCurrentPage().SwitchToMultiplayerPossible();
                    if (isDemoVersion == true)
                    {
                        multiplayerObject.invitationAcceptPossible = false;
                    }

                    //Update error correction
                    menuCube.xCorr = xCorr;
                    menuCube.yCorr = yCorr;
                    menuCube.zCorr = zCorr;

                    //Update menu
                    MenuResult menuResult = menuCube.Update(gameTime, settings, FAGamePad, camera, aircraft, guideInteraction, isDemoVersion);

                    //Handling multiplayer invitations
                    if (multiplayerObject.inviteAccepted == true)
                    {
                        // An accepted invitation is handled once: all race state is reset and the
                        // race status set to countdown, whether a session exists or not. Without a
                        // session the opponent is also hidden and its shadow map cleared.
                        if (multiplayerObject.invitationHandled == false)
                        {
                            //Invitation accepted
                            multiplayerObject.invitationHandled = true;

                            menuCube.pageContainer.UIPageRacingMultiplayerLobbyStart.ResetFlags();

                            //Reset race status
                            racing.ResetWinningTimes();
                            racing.ResetMultiplayerFlags();
                            racing.ResetMultiplayerGiveUpFlags();
                            racing.ResetMultiplayerReadiness();
                            racing.ResetMultiplayerRacingRequestFlags();
                            racing.countdown.Reset();
                            multiplayerObject.ResetRacingInfo();

                            raceTime = 0;
                            racing.multiplayer_Time = 0;
                            racing.ResetLights();

                            if (multiplayerObject.SessionExists() == false)
                            {
                                aircraft.opponentVisible = false;
                                ClearOpponentShadowMap();

                                //Prepare for starting the race on single player mode
                                gameStatus.RaceStatus = RaceStati.RaceCountdown;

                            }
                            else
                            {
                                //Prepare for racing
                                gameStatus.RaceStatus = RaceStati.RaceCountdown;

                            }

                            //Switch to multiplayer game
                            previousGeneralStatus = GameStati.SimulationRunning;

                            //Close menu and prepare variables
                            menuCube.GetCurrentPage().DoJoinSessionSwitch(menuCube.pageContainer);
                            // The current page performs the join switch, and the page change then
                            // takes effect at once rather than through the menu's usual
                            // transition.
                            menuCube.DoDirectPageSwitch();
                        }
                    }

                    //Reset pad in menus
                    FAGamePad.flightControlActive = false;
                    // Buttons are reset after the menu has read them, so no menu press carries
                    // into flight once the menu closes.
                    FAGamePad.ResetButtons();

                    //Map is always closed in menus
                    mapVisible = false;

                    //Check if a replay load attempt failed and bring it back to normal if so
                    if (menuCube.pageContainer.UIPageReplayMenuLoad.failedLoadAttempt == true)
                    {
                        // A failed replay load is handled once: the flag is cleared and, if a
                        // replay was running, it stops and flight control returns.
                        menuCube.pageContainer.UIPageReplayMenuLoad.failedLoadAttempt = false;
                        if (gameStatus.SimulationStatus == SimulationStati.Replay)
                        {
                            gameStatus.SimulationStatus = SimulationStati.Normal;
                            aircraft.StopReplay(camera, racing, aircraftOpponent);
                            FAGamePad.flightControlActive = true;
                        }
                    }

                    //Update sound
                    UpdateSound(gameTime, true, false, multiplayerObject.SessionExists(), true, menuCube.GetCurrentPage());

                    //Handle and update all multiplayer stuff in the background
                    if (multiplayerObject.SessionExists() == true && multiplayerObject.IsActive() == true)
                    {
                        // Inside a session the race goes on behind a menu that was opened from it.
                        // When the countdown has signalled its end and not both players have
                        // finished, both are marked finished.
                        if (previousGeneralStatus == GameStati.RaceActive && (gameStatus.RaceStatus == RaceStati.RaceActive))
                        {
                            racing.raceActive = true;
                            UpdateRaceTiming();
                            if (!racing.BothHaveFinished())
                            {
                                if (racing.countdown.signalEnd == true)
                                {
                                    racing.BothFinish();
                                }
                            }
                        }

                        // Aircraft keep updating behind the menu with the local player paused, so
                        // the session stays in sync.
                        UpdateGameAircrafts(gameTime, gameStatus, multiplayerObject.SessionExists(), false, true, false);

                        //Update multiplayer stuff if no menus in front
                        if (previousGeneralStatus == GameStati.RaceActive && (gameStatus.RaceStatus == RaceStati.RaceActive))
                        {
                            // Racing and host collision checks continue only for a menu opened
                            // during an active race.
                            UpdateRacing();
                            if (multiplayerObject.Host == true)
                            {
                                CheckMultiplayerCollisions(gameTime);
                            }
                        }
                    }
                    else if (menuCube.GetCurrentPage() is UIPageReplayMenuReplayRegion)
                    {
                        //Update aircraft in background during replay time select
                        UpdateGameAircrafts(gameTime, gameStatus, multiplayerObject.SessionExists(), false, true, false);
                    }
                  

                    //Handling of menu outputs

                    if (menuCube.IsOff() && (menuResult.StartRace == false) && (menuResult.StartReplay == false))
                    {
                        // With the menu closed and no race or replay to start, the game returns to
                        // the state the menu was opened from. The hud, camera, terrain and tree
                        // updates below run only in the else branch.
                        gameStatus.GeneralStatus = previousGeneralStatus;
                        settings.settingsMenuActive = false;
                    }
                    else
                    {


                        if (menuResult.exitMenus)
                        {
                            // Leaving the menus saves settings before the menu cube is ended.
                            TryToSaveSettings();
                            menuCube.End(settings, false);
                        }
                        else
                        {
                            if (menuResult.GoToMarketplace)
                            {
                                // An open guide makes ShowMarketplace throw
                                // GuideAlreadyVisibleException; it is caught and ignored, so the
                                // request simply has no effect that frame.
                                try
                                {
                                    Guide.ShowMarketplace(guideInteraction.playerIndex);
                                }
                                catch (Microsoft.Xna.Framework.GamerServices.GuideAlreadyVisibleException)
                                {
                                }
                            }

                            if (menuResult.exitGame)
                            {
                                // Settings are saved and the terrain files closed before Exit is
                                // requested.
                                TryToSaveSettings();
                                terrain.surface.CloseFiles();
                                this.Exit();
                            }

                            //Reset aircraft in client/single session

                            if (menuResult.resetFlight)
                            {
                                // In a session the host or client flag is raised and
                                // CheckMultiplayerResetFlightRequest handles the reset. Without a
                                // session any replay stops and the aircraft is reset at once, on
                                // runway 15 when no valid start position exists.
                                if (multiplayerObject.SessionExists() == true)
                                {
                                    if (multiplayerObject.Host == true)
                                    {
                                        doHostReset = true;
                                        CheckMultiplayerResetFlightRequest();
                                    }
                                    else
                                    {
                                        doClientReset = true;
                                        CheckMultiplayerResetFlightRequest();
                                    }
                                }
                                else
                                {
                                    if (gameStatus.SimulationStatus == SimulationStati.Replay)
                                    {
                                        gameStatus.SimulationStatus = SimulationStati.Normal;
                                        aircraft.StopReplay(camera, racing, aircraftOpponent);
                                        FAGamePad.flightControlActive = true;
                                    }

                                    TryToSaveSettings();
                                    // smoothMotionTimeOut is set to 15 on each reset path below.
                                    aircraft.smoothMotionTimeOut = 15;
                                    //Reset aircraft, start on runway if no valid starting position is available
                                    ResetFlight(aircraft, false, camera, hud, false, multiplayerObject.SessionExists(), multiplayerObject.Host, false, PlaneStartPositions.rw15, true, ResetPhysicsOrigin.hResetFlightNoMultiplayer);
                                }
                                menuCube.End(settings, true);
                            }
                            else if (menuResult.resetBothAircraft == true)
                            {
                                // Only the host zeroes the respawn timer and resets client
                                // controls before resetting both aircraft. A non-host in a session
                                // resets both aircraft with a different reset origin, and without
                                // a session only the menu is ended.
                                if ((multiplayerObject.SessionExists() == true) && (multiplayerObject.Host == true))
                                {
                                    //Client adopts Host values at next receive trigger
                                    multiplayerRespawnTimer = TimeSpan.FromSeconds(0);
                                    aircraft.smoothMotionTimeOut = 15;
                                    aircraftOpponent.smoothMotionTimeOut = 15;

                                    ResetFlightMultiplayerClientControls();
                                    //Reset aircraft, start on runway if no valid starting position is available
                                    ResetFlight(aircraft, false, camera, hud, false, true, multiplayerObject.Host, true, PlaneStartPositions.rw15, true, ResetPhysicsOrigin.hREsetBothAircraft);
                                    ResetFlight(aircraftOpponent, false, camera, hud, false, true, !multiplayerObject.Host, true, PlaneStartPositions.rw15, true, ResetPhysicsOrigin.hREsetBothAircraft);
                                } 
                                else if (multiplayerObject.SessionExists() == true)
                                {
                                    //Reset aircraft, start on runway if no valid starting position is available
                                    ResetFlight(aircraft, false, camera, hud, false, true, multiplayerObject.Host, true, PlaneStartPositions.rw15, true, ResetPhysicsOrigin.hREsetBothAircraftNotHost);
                                    ResetFlight(aircraftOpponent, false, camera, hud, false, true, !multiplayerObject.Host, true, PlaneStartPositions.rw15, true, ResetPhysicsOrigin.hREsetBothAircraft);
                                }
                                menuCube.End(settings, true);
                            }
                            else if (menuResult.StartReplay == true)
                            {
                                // A replay request is made only from normal simulation, never
                                // while a replay is already running; the replay is unpaused in
                                // either case.
                                if (gameStatus.SimulationStatus == SimulationStati.Normal)
                                {
                                    if (multiplayerObject.SessionExists() == true)
                                    {
                                        CheckMultiplayerReplayRequests(true);
                                    }
                                    else
                                    {
                                        CheckSingleplayerReplayRequest(true);
                                    }
                                }

                                aircraft.replay.paused = false;
                            }
                            else if (menuResult.StartRace == true)
                            {
                                // The terrain surface reset is requested before either race start
                                // path.
                                terrain.surface.ResetWithDelay();
                                if (multiplayerObject.SessionExists() == false)
                                {
                                    if (gameStatus.SimulationStatus == SimulationStati.Replay)
                                    {
                                        gameStatus.SimulationStatus = SimulationStati.Normal;
                                        aircraft.StopReplay(camera, racing, aircraftOpponent);
                                    }

                                    // Without a session this is always false, so losing a session
                                    // later cannot count as the remote player giving up. The ghost
                                    // race start position decides the start slot: slot 0 is passed
                                    // as the host-side flag to ResetFlight.
                                    raceMultiplayerSessionExisted = multiplayerObject.SessionExists();
                                    gameStatus.GeneralStatus = GameStati.RaceActive;
                                    gameStatus.RaceStatus = RaceStati.RaceCountdown;

                                    int myStartPos = GhostRaceGetMyStartPos();
                                    racing.localPlayerStartPosition = myStartPos;
                                    ResetFlight(aircraft, false, camera, hud, true, true, (myStartPos == 0 ? true : false), true, racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.hStartRaceNoMultiplayer);
                                    aircraft.replay.ResetReplay(false);
                                    raceTime = 0;
                                }
                                else
                                {
                                    // In a session the host starts in slot 0 and the client in
                                    // slot 1; both aircraft are reset to their race start
                                    // positions and their replays cleared.
                                    ResetFlight(aircraft, false, camera, hud, false, multiplayerObject.SessionExists(), multiplayerObject.Host, true, racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.hStartRaceMultiplayer);
                                    racing.localPlayerStartPosition = (multiplayerObject.Host ? 0 : 1);
                                    aircraft.replay.ResetReplay(false);
                                    ResetFlightMultiplayerClientControls();
                                    //Set opponent to incoming
                                    ResetFlight(aircraftOpponent, false, camera, hud, false, multiplayerObject.SessionExists(), !multiplayerObject.Host, true, racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.hStartRaceMultiplayer);
                                    aircraftOpponent.replay.ResetReplay(false);
                                    raceMultiplayerSessionExisted = multiplayerObject.SessionExists();
                                    //Set racing status flags
                                    gameStatus.GeneralStatus = GameStati.RaceActive;
                                    gameStatus.RaceStatus = RaceStati.RaceCountdown;
                                    raceTime = 0;
                                }
                            }
                            else if (menuResult.ExitRacingMode == true)
                            {
                                //Reset multiplayer race flags
                                racing.ResetWinningTimes();
                                // Leaving race mode clears all race timing, flags and lights, and
                                // the game returns to free flight with the race status set back to
                                // countdown. Without a session the opponent is also hidden and its
                                // shadow map cleared.
                                racing.ResetMultiplayerFlags();
                                racing.ResetMultiplayerReadiness();
                                racing.countdown.Reset();
                                multiplayerObject.ResetRacingInfo();
                                raceTime = 0;
                                racing.multiplayer_Time = 0;
                                racing.ResetLights();

                                if (multiplayerObject.SessionExists() == false)
                                {
                                    aircraft.opponentVisible = false;
                                    ClearOpponentShadowMap();

                                    //Race status back on
                                    gameStatus.GeneralStatus = GameStati.SimulationRunning;
                                    gameStatus.RaceStatus = RaceStati.RaceCountdown;
                                }
                                else
                                {
                                    //Race status back on
                                    gameStatus.GeneralStatus = GameStati.SimulationRunning;
                                    gameStatus.RaceStatus = RaceStati.RaceCountdown;
                                }
                            }


                            //Update hud
                            hud.Update(gameTime, aircraft, false, Vector3.Zero);
                            //Update camera
                            camera.Update(FAGamePad, gameTime, terrain, aircraft, aircraftOpponent, activateOpponentShadow, settings, hud, racing, menuCube, mapVisible, true, statusMessage);

                            // The opponent's shadow is again prepared only when
                            // activateOpponentShadow is set.
                            SunCamera1.PrepareShadow(terrain, aircraft, camera);

                            if (activateOpponentShadow == true)
                            {
                                    SunCamera2.PrepareShadow(terrain, aircraftOpponent, camera);
                            }
                            //Update terrain
                            terrain.Update(ref camera, aircraft);
                            //Update trees
                            trees.Update(ref camera, aircraft.position);
                        }
                    }
                    break;
                #endregion
                #region RaceActive

                // RaceActive runs the race itself: session loss, trial limits, sign-in state and
                // invitations are checked first, then the nested RaceStatus switch, then the hud,
                // camera, shadows and terrain.
                case GameStati.RaceActive:

                    //Race mode toggle on
                    racing.raceActive = true;


                    //Handling multiplayer race invitations
                    multiplayerObject.invitationAcceptPossible = true;
                    if (isDemoVersion == true)
                    {
                        multiplayerObject.invitationAcceptPossible = false;
                    }


                    // raceMultiplayerSessionExisted holds the previous frame's session state. A
                    // session that existed last frame and is gone now counts as the remote player
                    // giving up, and the ghost is switched off.
                    if (raceMultiplayerSessionExisted == true)
                    {
                        if (multiplayerObject.SessionExists() == false)
                        {
                            settings.ghostEnabled = false;
                            racing.RemoteGivesUp();
                        }
                    }
                    raceMultiplayerSessionExisted = multiplayerObject.SessionExists();

                    if (isDemoVersion == true)
                    {
                        CheckDemoBorder(GameStati.RaceActive);
                        CheckDemoTime(GameStati.RaceActive, gameTime);
                        CheckDemoLandingStatus(GameStati.RaceActive);

                        if (SalesScreenTrigger == SalesScreenTriggerStatus.On)
                        {
                            menuCube.StartWithPage(menuCube.pageContainer.UIPageSalesMenu);
                            gameStatus.GeneralStatus = GameStati.MenusActive;
                            SalesScreenTrigger = SalesScreenTriggerStatus.Off;
                        }
                    }

                    //Check player state and race info present in order to decide if cross country race info is written or not
                    if ((guideInteraction.gamerSignedOff == true) || (guideInteraction.gamerSwitch == true) || 
                        (guideInteraction.gamerNewSignIn == true) )
                    {
                        //Not signed in, no info to count
                        racing.RaceInfoAvailable = false;
                        // A sign-off, gamer switch or new sign-in during the race means its info
                        // is not kept, and the local name is set to a fixed text.
                        racing.localPlayerName = "Mr. Signed Out";
                    }

                    if (racing.RaceInfoAvailable == true)
                    {
                        // Race info is also dropped when no valid storage device is available.
                        if (guideInteraction.validDevice == false)
                        {
                            //Not yet signed in, race info not written jet, drop race info write attempt
                            racing.RaceInfoAvailable = false;
                            racing.localPlayerName = "Mr. Pull Device";
                        }
                    }

                    localPlayerPause = CheckControllerDisconnect(localPlayerPause);

                    localPlayerPause = CheckActiveness(localPlayerPause);

                    //Prepare flags for new race round
                    if (multiplayerObject.inviteAccepted == true)
                    {
                        // An accepted invitation during a race resets all race state, hides the
                        // opponent when there is no session, and opens the multiplayer join page.
                        // The final status is MenusActive and the menu returns to free flight.
                        if (multiplayerObject.invitationHandled == false)
                        {
                            //Invitation accepted
                            multiplayerObject.invitationHandled = true;

                            menuCube.pageContainer.UIPageRacingMultiplayerLobbyStart.ResetFlags();

                            //Reset race status
                            racing.ResetWinningTimes();
                            racing.ResetMultiplayerFlags();
                            racing.ResetMultiplayerGiveUpFlags();
                            racing.ResetMultiplayerReadiness();
                            racing.ResetMultiplayerRacingRequestFlags();
                            racing.countdown.Reset();
                            multiplayerObject.ResetRacingInfo();

                            raceTime = 0;
                            racing.multiplayer_Time = 0;
                            racing.ResetLights();

                            if (multiplayerObject.SessionExists() == false)
                            {
                                aircraft.opponentVisible = false;
                                ClearOpponentShadowMap();

                                //Prepare for starting the race on single player mode
                                gameStatus.GeneralStatus = GameStati.SimulationRunning;
                                gameStatus.RaceStatus = RaceStati.RaceCountdown;

                            }
                            else
                            {
                                //Prepare for racing
                                gameStatus.GeneralStatus = GameStati.SimulationRunning;
                                gameStatus.RaceStatus = RaceStati.RaceCountdown;

                            }

                            //Switch to multiplayer game
                            previousGeneralStatus = GameStati.SimulationRunning;

                            
                            //Switch to multiplayer race lobby
                            menuCube.pageContainer.UIPageMultiplayer.state = UIPageMultiplayer.UIState.joiningSession;
                            menuCube.StartWithPage(menuCube.pageContainer.UIPageMultiplayer);
                            gameStatus.GeneralStatus = GameStati.MenusActive;
                        }

                    }

                    // Rumble rules match free flight; opponent sound is on in a session or when
                    // the ghost is enabled.
                    if (guideInteraction.validPlayerIndex == true)
                        SetControllerRumble( guideInteraction.playerIndex, ref aircraft, settings.rumbleEnabled && localPlayerPause == false && !(gameStatus.SimulationStatus == SimulationStati.Replay) );
                    
                    // Update sound
                    UpdateSound(gameTime, localPlayerPause, localPlayerPause, multiplayerObject.SessionExists() || (!multiplayerObject.SessionExists() && settings.ghostEnabled ), false, null);

                    // RaceCountdown lasts one frame here: flight control is switched off, the
                    // status moves to RaceActive and StartRace is called.
                    switch (gameStatus.RaceStatus)
                    {
                        #region RaceCountdown

                        case RaceStati.RaceCountdown:
                            FAGamePad.flightControlActive = false;

                            //Prepare for race
                            gameStatus.RaceStatus = RaceStati.RaceActive;
                            racing.StartRace();

                            break;

                        #endregion
                        #region RaceActive

                        case RaceStati.RaceActive:

                            //Update map
                            UpdateMap();
                            
                            
                            CheckFubarStatus();


                            // The both-finished end condition is used only in a session; in single
                            // player the race ends by Start or by the countdown's end signal.
                            bool bothHaveFinishedSinglePlayer;
                            if (multiplayerObject.SessionExists() == true)
                            {
                                bothHaveFinishedSinglePlayer = racing.BothHaveFinished();
                            }
                            else
                            {
                                bothHaveFinishedSinglePlayer = false;
                            }

                            //End race
                            if ((FAGamePad.StartSingle == true && (racing.countdown.signalStart == true)) ||
                                (racing.countdown.signalEnd == true) ||
                                 (bothHaveFinishedSinglePlayer == true))
                            {
                                // A race that ended by timeout marks both players finished before
                                // the race info is updated, so the end page sees final results.
                                if (racing.countdown.signalEnd == true)
                                {
                                    racing.BothFinish();
                                }

                                // The end page is prepared and the game switches to menus, with
                                // previousGeneralStatus set so the menu keeps race mode on.
                                racing.UpdateRaceInfo();
                                previousGeneralStatus = GameStati.RaceActive;
                                menuCube.pageContainer.UIPageRacingMenuEndRace.InitVariables();
                                menuCube.StartWithPage(menuCube.pageContainer.UIPageRacingMenuEndRace);
                                gameStatus.GeneralStatus = GameStati.MenusActive;				
                            }

                            // Timing, aircraft, racing and collisions still run for the rest of
                            // this frame, even on the frame the race ends.
                            UpdateRaceTiming();
                            UpdateGameAircrafts(gameTime, gameStatus, multiplayerObject.SessionExists(), settings.ghostEnabled, localPlayerPause, false);

                            UpdateRacing();

                            if (multiplayerObject.SessionExists() == true)
                            {
                                if (multiplayerObject.Host == true)
                                {
                                    CheckMultiplayerCollisions(gameTime);
                                }
                            }
                            else
                            {
                                // The single-player check includes the ghost only when it is
                                // enabled, set solid, and its replay has advanced past frame 0.
                                CheckSinglePlayerCollisions( gameTime, settings.ghostEnabled && settings.ghostSolid && aircraftOpponent.replay.currentReplayFrame_NR > 0);
                            }
                            break;
                        #endregion

                    }



                    //Update hud
                    hud.Update(gameTime, aircraft, true, adfTarget);
                    //Update camera
                    camera.Update(FAGamePad, gameTime, terrain, aircraft, aircraftOpponent, activateOpponentShadow, settings, hud, racing, menuCube, mapVisible, false, statusMessage);
                    // In a race both shadows are prepared, whatever activateOpponentShadow says.
                    SunCamera1.PrepareShadow(terrain, aircraft, camera);                        
                    SunCamera2.PrepareShadow(terrain, aircraftOpponent, camera);

                    //Update terrain
                    terrain.Update(ref camera, aircraft);
                    //Update trees
                    trees.Update(ref camera, aircraft.position);

                    break;
                 #endregion
            }

            // Called after every branch, including the ones that changed GeneralStatus this frame.
            base.Update(gameTime);
        }

        //Demo version
        private void CheckDemoBorder(GameStati previousStatus)
        {
            // The distance is measured in X and Z only, since each point takes the Y of the
            // position compared. The larger of the camera's and the aircraft's distance counts.
            // Example: an aircraft 801 units east of the point triggers the sales screen even if
            // the camera is closer.
            if (collisionTimeOut <= 0)
            {
                float distance = Math.Max
                                     (Vector3.Distance(camera.cameraPosition, new Vector3(5644.129f, camera.cameraPosition.Y, -3370.77f)),
                                      Vector3.Distance(aircraft.position, new Vector3(5644.129f, aircraft.position.Y, -3370.77f)));

                if (distance > 800)
                {

                    previousGeneralStatus = previousStatus;
                    menuCube.pageContainer.UIPageSalesMenu.triggeredByBorder = true;
                    menuCube.pageContainer.UIPageSalesMenu.triggeredByLanding = false;
                    menuCube.pageContainer.UIPageSalesMenu.triggeredByTime = false;
                    trialTime = TimeSpan.Zero;
                    SalesScreenTrigger = SalesScreenTriggerStatus.On;
                }
            }
        }

        /// <summary>
        /// Adds each frame's elapsed time once collisionTimeOut is zero. After more than 300
        /// seconds the sales screen is triggered by time and the counter restarts at zero, as it
        /// also does when the border or landing check fires.
        /// </summary>
        private void CheckDemoTime(GameStati previousStatus, GameTime gameTime)
        {
            if (collisionTimeOut <= 0)
            {
                trialTime += gameTime.ElapsedGameTime;

                if (trialTime > TimeSpan.FromSeconds(300))
                {
                    previousGeneralStatus = previousStatus;
                    menuCube.pageContainer.UIPageSalesMenu.triggeredByBorder = false;
                    menuCube.pageContainer.UIPageSalesMenu.triggeredByLanding = false;
                    menuCube.pageContainer.UIPageSalesMenu.triggeredByTime = true;
                    trialTime = TimeSpan.Zero;
                    SalesScreenTrigger = SalesScreenTriggerStatus.On;
                }
            }
        }

        /// <summary>
        /// Two-stage trigger: Off becomes Armed once the intact aircraft is more than 0.235 above
        /// the terrain. Armed becomes On when it comes back below 0.215. Example: at terrain height
        /// 100, 100.3 arms and a later 100.2 fires; the gap keeps small bounces from firing it.
        /// </summary>
        private void CheckDemoLandingStatus(GameStati previousStatus)
        {
            if (collisionTimeOut <= 0)
            {

                if (SalesScreenTrigger == SalesScreenTriggerStatus.Off)
                {
                    if (aircraft.physics.fubar == false)
                    {

                        if (aircraft.position.Y > (terrain.GetHeight(aircraft.position.X, aircraft.position.Z) + 0.235f))
                        {
                            SalesScreenTrigger = SalesScreenTriggerStatus.Armed;
                        }
                    }
                }
                else if (SalesScreenTrigger == SalesScreenTriggerStatus.Armed)
                {
                    if (aircraft.position.Y < (terrain.GetHeight(aircraft.position.X, aircraft.position.Z) + 0.215f))
                    {
                        previousGeneralStatus = previousStatus;
                        menuCube.pageContainer.UIPageSalesMenu.triggeredByBorder = false;
                        menuCube.pageContainer.UIPageSalesMenu.triggeredByLanding = true;
                        menuCube.pageContainer.UIPageSalesMenu.triggeredByTime = false;
                        trialTime = TimeSpan.Zero;
                        SalesScreenTrigger = SalesScreenTriggerStatus.On;
                    }
                }
            }
        }

        /// <summary>
        /// While a test is active this always returns false, which also clears a pause set by
        /// CheckControllerDisconnect. Otherwise it keeps an existing pause and adds one when the
        /// game window is not active.
        /// </summary>
        private bool CheckActiveness(bool pauseLocalPlayer)
        {
            if (test.testActive == true)
            {
                return false;
            }
            else
            {
                if (pauseLocalPlayer == false)
                {
                    if (IsActive == false)
                        pauseLocalPlayer = true;
                }
                return pauseLocalPlayer;
            }
        }

        /// <summary>
        /// An existing pause is returned unchanged. A disconnected pad raises a reconnect request
        /// and shows the connection screen. After reconnecting, the player stays paused until A is
        /// pressed, and that frame is still paused with buttons reset so the A press does not reach
        /// the game. The pause lifts on the next frame.
        /// </summary>
        private bool CheckControllerDisconnect(bool pauseLocalPlayer)
        {
            if (pauseLocalPlayer == false)
            {
                if (FAGamePad.State.IsConnected == false)
                {
                    reconnectRequest = true;
                    hud.showConnectionScreen = true;
                    pauseLocalPlayer = true;
                    FAGamePad.ResetButtons();
                }
                else
                {
                    if (reconnectRequest == true)
                    {
                        if (FAGamePad.State.Buttons.A == ButtonState.Pressed)
                        {
                            reconnectRequest = false;
                            hud.showConnectionScreen = false;
                        }
                        pauseLocalPlayer = true;
                        FAGamePad.ResetButtons();
                    }
                    else
                    {
                        pauseLocalPlayer = false;
                    }
                }
            }
            return pauseLocalPlayer;
        }
    }
}
