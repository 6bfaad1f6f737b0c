/*
 * Loads terrain and trees on a worker thread and reports progress, draws each simulation frame and
 * the debug overlay, drives gamepad rumble, loads, saves and applies settings, runs the
 * multiplayer reset handshake and toggles single-player replay. LoadTerrain starts the worker, and
 * LoadingTerrain then polls the loader's flags once per call until both loaders report completion.
 * In DrawSimulationScreen the two sun-camera shadow targets are rendered first, because terrain,
 * airport, buildings and pylons sample them when drawn. State shared between calls includes
 * previousDrawBothAircrafts, rumbleCounter, firstSettingsLoad and the aircraft reset-request
 * flags.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using FlightAdventure2.Properties;
using System.Threading;

namespace FlightAdventure2
{
public partial class FAGame : Microsoft.Xna.Framework.Game
    {
    /// <summary>
    /// Writes racing, countdown, ghost, track-record and replay-frame values at half scale in three
    /// columns (x 20, 200 and 1000), stepping 20 pixels down each line. DrawString only works
    /// between SpriteBatch Begin and End, so the caller must have begun spriteBatch.
    /// </summary>
    private void DrawDebugSingleplayerRacing(GameTime gameTime)
        {
        //only allowed in singleplayer mode
        //multiplayer mode uses remote player variables
        spriteBatch.DrawString(hud.spriteFont, "race currTime: " + racing.GetCurrentTime().ToString(), new Vector2(20, 10), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "raceTime: " + raceTime.ToString(), new Vector2(20, 30), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "hostTime: " + multiplayerObject.multiplayerInfo.hostTime.ToString(), new Vector2(20, 50), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        spriteBatch.DrawString(hud.spriteFont, "Ctd Time: " + racing.countdown.currentTime.ToString(), new Vector2(20, 80), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Ctd Active: " + racing.countdown.countdownActive.ToString(), new Vector2(20, 100), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Ctd SignalStart: " + racing.countdown.signalStart.ToString(), new Vector2(20, 120), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Ctd SignalEnd: " + racing.countdown.signalEnd.ToString(), new Vector2(20, 140), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        spriteBatch.DrawString(hud.spriteFont, "LocalName: " + racing.localPlayerName, new Vector2(200, 10), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "RemoteName: " + racing.remotePlayerName, new Vector2(200, 30), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        spriteBatch.DrawString(hud.spriteFont, "local finished: " + racing.localPlayerFinishes().ToString(), new Vector2(200, 70), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "local win: " + racing.localPlayerWins().ToString(), new Vector2(200, 90), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "remote finished: " + racing.remotePlayerFinishes().ToString(), new Vector2(200, 110), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "remote win: " + racing.remotePlayerWins().ToString(), new Vector2(200, 130), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        spriteBatch.DrawString(hud.spriteFont, "First Time: " + racing.firstPlaceTime.ToString(), new Vector2(1000, 10), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Second Time: " + racing.SecondPlaceTime.ToString(), new Vector2(1000, 30), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        // The ghost and track-record values are arrays indexed by racing.currentTrack, so that
        // index must be within the bounds of every one of them.
        spriteBatch.DrawString(hud.spriteFont, "Ghost avail: " + racing.ghostAvailable[racing.currentTrack].ToString(), new Vector2(1000, 50), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Ghost name: " + racing.ghostName[racing.currentTrack].ToString(), new Vector2(1000, 70), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Ghost time: " + racing.ghostWinningTime[racing.currentTrack].ToString(), new Vector2(1000, 90), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Ghost pos: " + racing.ghostStartPos[racing.currentTrack].ToString(), new Vector2(1000, 110), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "trk rec time: " + racing.trackRecordTime[racing.currentTrack].ToString(), new Vector2(1000, 130), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "trk rec name: " + racing.trackRecordHolder[racing.currentTrack].ToString(), new Vector2(1000, 150), Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        // The red lines show the replay frame counters of the player and the opponent aircraft
        // next to each other.
        spriteBatch.DrawString(hud.spriteFont, "Air: Rpl currentFrame:" + aircraft.replay.currentFrame.ToString(), new Vector2(1000, 170), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "Air: Rpl currentReplayFrame:" + aircraft.replay.currentReplayFrame_NR.ToString(), new Vector2(1000, 190), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        spriteBatch.DrawString(hud.spriteFont, "AirOpp: Rpl currentFrame:" + aircraftOpponent.replay.currentFrame.ToString(), new Vector2(1000, 210), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        spriteBatch.DrawString(hud.spriteFont, "AirOpp: Rpl currentReplayFrame:" + aircraftOpponent.replay.currentReplayFrame_NR.ToString(), new Vector2(1000, 230), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        }

    /// <summary>
    /// Returns as soon as the worker starts. Progress and completion are seen only through the
    /// terrain and trees flags that LoadingTerrain polls.
    /// </summary>
    public void LoadTerrain()
        {
        backgroundLoadingThread = new Thread(BackgroundLoader);
        backgroundLoadingThread.Start();
        }

    /// <summary>
    /// Called repeatedly while loading. It turns the loaders' flags into a progress fraction and
    /// switches the game state once both loaders have finished.
    /// </summary>
    public void LoadingTerrain()
        {
        if (terrain.newLoadingValueAvailable || trees.newLoadingValueAvailable)
            {
            // Only a tree notification increments the shared counter here. A terrain notification
            // alone only clears its flag and recomputes the fraction.
            if (trees.newLoadingValueAvailable)
                {
                ++terrain.currentLoadingValue;
                trees.newLoadingValueAvailable = false;
                }
            terrain.newLoadingValueAvailable = false;
            // Both values are converted to float so the ratio is fractional. For example, 30 of
            // 120 gives 0.25 rather than an integer quotient.
            pictureShow.terrainLoadingPercentage = Convert.ToSingle(terrain.currentLoadingValue) / Convert.ToSingle(terrain.maxLoadingValue);
            }
        // The non-short-circuit & still needs both finished flags to be true. Until then the state
        // stays unchanged and polling continues.
        if (terrain.terrainLoadingFinished & trees.treesLoadingFinished)
            {
            gameStatus.GeneralStatus = GameStati.SimulationRunning;
            // Resets the second shadow target to plain black before the simulation starts.
            ClearOpponentShadowMap();
            if (!settings.hideOnScreenInstructions)
                statusMessage.ShowMessage("Check Menu for Instructions", 3);
            }
        }

    /// <summary>
    /// Runs on the worker thread. Terrain loads before trees, and the two finished flags polled by
    /// LoadingTerrain come from these calls.
    /// </summary>
    private void BackgroundLoader()
        {
        terrain.LoadTerrain();
        trees.LoadTrees();
        // Forces a full collection once both loads return, so garbage from loading is collected
        // before the simulation runs.
        System.GC.Collect();
        }

    /// <summary>
    /// Only the clockwise-cull pair of rasterizer states is switched. The draw calls elsewhere in
    /// this class pass their own states explicitly.
    /// </summary>
    private void WireFrameMode(bool enable)
        {
        if (enable)
            {
            GraphicsDevice.RasterizerState = doWireFrameCW;
            }
        else
            {
            GraphicsDevice.RasterizerState = undoWireFrameCW;
            }
        }

    /// <summary>
    /// Only acts while startScreenStageOne is set, and checks pads One to Four on every call.
    /// </summary>
    private void StartScreenActive(GameTime gameTime)
        {
        //Displaying start screen, waiting for player input, LoadSettings on request
        if (pictureShow.startScreenStageOne)
            {
            // Look for any Start button presses
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                {
                // The loop does not break after a match. If several pads press Start in the same
                // frame, the highest index wins, because its values are written last.
                if (GamePad.GetState(i).Buttons.Start == ButtonState.Pressed)
                    {
                    guideInteraction.validPlayerIndex = true;
                    // save the player tha pressed the buttom
                    guideInteraction.playerIndex = i;
                    // SignedInGamers returns null for a pad with no signed-in profile, so gamer
                    // can be null here.
                    guideInteraction.gamer = SignedInGamer.SignedInGamers[i];
                    // A signed-in player must pick a storage device first, so the state waits for
                    // that selection. Without sign-in, device selection is skipped.
                    if (guideInteraction.validSignIn)
                        {
                        //must select storage system
                        guideInteraction.EnsureDeviceSelected(new GuideMessageInfo(guideInteraction.playerIndex, Strings.LoadingSettings, Strings.SelectStorageSettings,MessageBoxIcon.Warning));
                        // load game settings from external storage
                        gameStatus.GeneralStatus = GameStati.WaitForStorageDeviceSelected;
                        }
                    else
                        {
                        // Skipping straight to StorageDeviceSelected lets the game continue
                        // without any storage prompt.
                        gameStatus.GeneralStatus = GameStati.StorageDeviceSelected;
                        }
                    }
                }
            }
        }

    /// <summary>
    /// Renders the player aircraft from SunCamera1 into renderTargetShadow1. The target is cleared
    /// to black first, so the result holds only this aircraft.
    /// </summary>
    private void CreateShadowMap(AircraftObject shadowAircraft)
        {
        GraphicsDevice.SetRenderTarget(renderTargetShadow1);
        GraphicsDevice.Clear(Color.Black);
        // The see-through pass is drawn into this shadow map as well. CreateOpponentShadowMap
        // draws only the normal pass.
        aircraftModel.DrawSeeThrough(shadowAircraft, undoWireFrameCCW, false, SunCamera1, terrain.sunPosition, false, true, false, 1f);
        aircraftModel.Draw(shadowAircraft, undoWireFrameCCW, false, SunCamera1, terrain.sunPosition, false, true, false, 1f, false, aircraft.replay.replayActive);
        // Setting the target to null restores the back buffer. Without it, the following scene
        // draws would go into the shadow texture.
        GraphicsDevice.SetRenderTarget(null);
        }

    /// <summary>
    /// In map view only the map and HUD are drawn. Otherwise the shadow passes run first, then
    /// opaque world objects, the aircraft, alpha objects, smoke and see-through passes, and finally
    /// the HUD and message box.
    /// </summary>
    private void DrawSimulationScreen(GameTime gameTime)
        {

        // The opponent is drawn when a session exists, when it is visible during a replay, or when
        // menus were opened from a race with the ghost enabled and at least one ghost replay frame
        // recorded.
        bool drawBothAircrafts = multiplayerObject.SessionExists() || (aircraft.opponentVisible && gameStatus.SimulationStatus == SimulationStati.Replay)
            || (gameStatus.GeneralStatus == GameStati.MenusActive && previousGeneralStatus == GameStati.RaceActive && settings.ghostEnabled && aircraftOpponent.replay.currentReplayFrame_NR > 0);


        bool drawShadowNow = false;
        // drawShadowNow is true only on the frame where drawBothAircrafts differs from the
        // previous frame. For example, going from true to false triggers one clear of the opponent
        // shadow.
        if (previousDrawBothAircrafts != drawBothAircrafts) drawShadowNow = true;
        previousDrawBothAircrafts = drawBothAircrafts;

        // The map branch skips both shadow passes and the 3D scene, but the HUD and message box
        // below are still drawn.
        if (mapVisible)
            terrain.DrawMap(mapCamera, aircraft, aircraftOpponent, drawBothAircrafts, isDemoVersion, ScreenItems);
        else
            {
            // When XNA reports the game running slowly, the shadow maps are not re-rendered and
            // the textures from an earlier frame are sampled instead.
            if (!gameTime.IsRunningSlowly)
                {
                CreateShadowMap(aircraft);
                if (drawBothAircrafts) CreateOpponentShadowMap(aircraftOpponent); else
                    {
                    // The end of a multiplayer session also forces the clear. The flag is consumed
                    // here so it triggers only once.
                    drawShadowNow |= multiplayerObject.sessionEnded;
                    if (drawShadowNow)
                        {
                        multiplayerObject.sessionEnded = false;
                        ClearOpponentShadowMap();
                        // Clearing opponentVisible removes the replay condition from
                        // drawBothAircrafts on the next frame.
                        aircraft.opponentVisible = false;
                        }
                    }
                }
            // Draw the background-------------------------------------------------------
            GraphicsDevice.Clear(Color.DarkOliveGreen);
            // also draw playground parking areas shadow not for Tower and other shadows - faster
            terrain.Draw(ref camera, undoWireFrameCW, false, true, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2);

            // draw shadows and stuff for airport
            airport.Draw(camera, undoWireFrameCW, terrain, true, Matrix.Identity, Matrix.Identity, Matrix.Identity, SunCamera1, renderTargetShadow1, SunCamera2, renderTargetShadow2);

            // draw control tower
            tower.Draw(camera, undoWireFrameCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false);

            //draw hangars (meetinghalls)
            hangar1.Draw(camera, undoWireFrameCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false, hangar1.position);
            hangar2.Draw(camera, undoWireFrameCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false, hangar2.position);
            hangar3.Draw(camera, undoWireFrameCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false, hangar3.position);

            // draw treeVB - faster drawing
            trees.Draw(camera, undoWireFrameCN, Vector3.Zero, false);

            // draw all the go kart raceing stuff
            pylons.Draw(camera, undoWireFrameCCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false);

            //Alpha blending objects
            tower.DrawAlpha(camera, undoWireFrameCN, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false);

            //Opponents Aircraft, later draw transparent used below
            bool FirstPlayerIsOpponent = false;
            // The two aircraft get opposite values of this flag: in the opponent draw below it is
            // negated, and in the player draw it is passed unchanged. A client treats the host as
            // first, and in single player the ghost start position decides.
            if (drawBothAircrafts)
                {
                if (multiplayerObject.SessionExists())
                    {
                    // multiplayer mode
                    FirstPlayerIsOpponent = !multiplayerObject.Host;
                    }
                else
                    {
                    // singleplayer mode
                    FirstPlayerIsOpponent = GhostRaceGetMyStartPos() == 1;
                    }

                // The opponent is drawn opaque here and again with DrawSeeThrough later in the
                // frame, after smoke.
                aircraftModel.Draw(aircraftOpponent, undoWireFrameCCW, true, camera, terrain.sunPosition, false, false, false, 1f, !FirstPlayerIsOpponent, aircraft.replay.replayActive);
                }

            //draw first player plane as normal
            if (!camera.insideAircraft)
                {
                // In outside view the player is drawn before the alpha objects. In cockpit view it
                // is drawn after the opponent's see-through pass.
                aircraftModel.Draw(aircraft, undoWireFrameCCW, false, camera, terrain.sunPosition, false, false, camera.insideAircraft, settings.planeVisibility, FirstPlayerIsOpponent, aircraft.replay.replayActive);
                }


            // draw also Xen_Pylon-verticesbuffer(subset) with alphablending (LightsOff, RaceOn)
            if (pylons.lightsOn || racing.raceActive)
                pylons.DrawRacingLights(camera, SunCamera1.cameraPosition, racing, terrain.virtualTime, !racing.raceActive);

            //Opponent Aircraft Smoke
            if (drawBothAircrafts)
                {
                // Smoke is drawn only when the aircraft reports it relevant, and after the opaque
                // models and racing lights.
                if (aircraftOpponent.IsSmokeRelevant())
                    aircraftOpponent.Draw(camera, undoWireFrameCN, terrain.sunPosition, false, false, false, 1f, aircraft.replay.replayActive);
                }

            if (aircraft.IsSmokeRelevant())
                aircraft.Draw(camera, undoWireFrameCN, terrain.sunPosition, false, false, false, 1f, aircraft.replay.replayActive);

            //Drawing CockPit if view completely inside the aircraft
            //draw opponent also transparent to see behind the cockpit, for example
            if (drawBothAircrafts)
                aircraftModel.DrawSeeThrough(aircraftOpponent, undoWireFrameCCW, true, camera, terrain.sunPosition, false, false, camera.insideAircraft, 1f);

            //draw first player plane over normal
            if (camera.insideAircraft)
                aircraftModel.Draw(aircraft, undoWireFrameCCW, false, camera, terrain.sunPosition, false, false, camera.insideAircraft, settings.planeVisibility, FirstPlayerIsOpponent, aircraft.replay.replayActive);



            //Always draw Cockpit, but invisible, for flight physics purposes
            aircraftModel.DrawSeeThrough(aircraft, undoWireFrameCCW, false, camera, terrain.sunPosition, false, false, camera.insideAircraft, settings.planeVisibility);



            }

        // draw ui-stuff
        hud.Draw(gameTime, ScreenItems, aircraft, aircraftOpponent, camera, settings, racing, multiplayerObject, gameStatus.GeneralStatus, false, menuCube, mapVisible, gameStatus.GeneralStatus == GameStati.MenusActive, FAGamePad, isDemoVersion,
            testNumber, testNumber2,testNumber3);  //in game controls, statuslines

        // draw messageBox
        statusMessage.Draw();
        }

    /// <summary>
    /// Mirrors CreateShadowMap for the opponent, using SunCamera2 and renderTargetShadow2. Only the
    /// normal model pass is drawn, with no see-through pass.
    /// </summary>
    private void CreateOpponentShadowMap(AircraftObject shadowAircraft)
        {
        GraphicsDevice.SetRenderTarget(renderTargetShadow2);
        GraphicsDevice.Clear(Color.Black);
        aircraftModel.Draw(shadowAircraft, undoWireFrameCCW, false, SunCamera2, terrain.sunPosition, false, true, false, 1f, false, aircraft.replay.replayActive);
        GraphicsDevice.SetRenderTarget(null);
        }
    /// <summary>
    /// Leaves renderTargetShadow2 holding only the black clear colour, which is the same state
    /// CreateOpponentShadowMap starts from before drawing, and then restores the back buffer.
    /// </summary>
    private void ClearOpponentShadowMap()
        {
        GraphicsDevice.SetRenderTarget(renderTargetShadow2);
        GraphicsDevice.Clear(Color.Black);
        GraphicsDevice.SetRenderTarget(null);
        }

    /// <summary>
    /// Computes the vibration from wheel ground contact, speed and engine power, optionally raises
    /// it for a control-surface warning, and throttles repeated zero updates with rumbleCounter.
    /// </summary>
    public void SetControllerRumble(PlayerIndex playerIndex, ref AircraftObject plane, Boolean rumbleEnabled)
        {
        // Sends zero vibration and returns early, so rumbleCounter is left unchanged on this path.
        if (!rumbleEnabled || plane.physics.fubar)
            {
            GamePad.SetVibration(playerIndex, 0f, 0f);
            return;
            }
        float rumbleMax = 120f; // Max knots
        float rumbleSensitivity1 = 0.45f; // Rolling
        float rumbleSensitivity2 = 0.45f; // Nose
        float rumbleSensitivity3 = 0.10f; // Tail
        // The contact flags are bit masks within eGroundContact, so any combination of the three
        // wheels can be set at once.
        bool rumbleLeftWingTouching = ((plane.physics.eGroundContact & (int)ObroNex.Gear3W.GroundContact.WheelLeft) == (int)ObroNex.Gear3W.GroundContact.WheelLeft);
        bool rumbleRightWingTouching = ((plane.physics.eGroundContact & (int)ObroNex.Gear3W.GroundContact.WheelRight) == (int)ObroNex.Gear3W.GroundContact.WheelRight);
        bool rumbleTailWheelTouching = ((plane.physics.eGroundContact & (int)ObroNex.Gear3W.GroundContact.WheelCenter) == (int)ObroNex.Gear3W.GroundContact.WheelCenter);
        if (!rumbleLeftWingTouching) rumbleSensitivity1 = 0.0f;
        if (!rumbleRightWingTouching) rumbleSensitivity2 = 0.0f;
        if (!rumbleTailWheelTouching) rumbleSensitivity3 = 0.0f;
        // Each touching wheel adds its weight: 0.45, 0.45 and 0.10. All three give 1.0, and both
        // side wheels alone give 0.9.
        float rumblePower = rumbleSensitivity1 + rumbleSensitivity2 + rumbleSensitivity3;
        float rumbleCapped = rumbleMax;
        // Speed is capped at 120. A speed of 150 is treated as 120, while 90 stays 90.
        if (plane.speed < rumbleMax) rumbleCapped = plane.speed;
        float rumbleLowFrequency = 0.0f;
        float rumbleHighFrequency;
        // Above 60, the low value falls with speed: 90 gives 1 − (30/120)·1.8 = 0.55, and 120
        // gives 0.1. At 60 or below, it is (speed + 8)/120·2, so 40 gives 0.8.
        if (rumbleCapped > rumbleMax / 2.0f)
            {
            rumbleLowFrequency = 1.0f - (((rumbleCapped) - (rumbleMax / 2.0f)) / rumbleMax) * 1.8f;
            }
        else
            {
            rumbleHighFrequency = (rumbleCapped + rumbleMax / 15.0f);
            rumbleLowFrequency = (float)rumbleHighFrequency / (float)rumbleMax * 2.0f;
            }
        float rumbleHighFrequency2 = 0.0f;
        // Above 40, the high value rises: 80 gives (40/120)·1.5 = 0.5, and 120 gives 1.0. Below
        // that it stays 0.
        if (rumbleCapped > rumbleMax / 3.0f)
            {
            rumbleHighFrequency2 = ((rumbleCapped - rumbleMax / 3.0f) / rumbleMax) * 3.0f / 2.0f;
            }
        // Below speed 3 both values are zeroed, so a standing aircraft does not vibrate from
        // ground contact.
        if (plane.speed < 3f)
            {
            rumbleLowFrequency = 0.0f; ;
            rumbleHighFrequency2 = 0.0f; ;
            }
        // Scaling by wheel weight means an aircraft with no wheel touching produces zero here.
        rumbleLowFrequency = rumbleLowFrequency * rumblePower;
        rumbleHighFrequency2 = rumbleHighFrequency2 * rumblePower;
        // The low value is further multiplied by 0.7·(powerPercentage/2 + 0.5). A powerPercentage
        // of 0 gives a factor of 0.35, and a powerPercentage of 1 gives 0.7.
        rumbleLowFrequency = rumbleLowFrequency * 0.7f * (plane.powerPercentage / 2.0f + 0.5f);

        rumbleHighFrequency2 = rumbleHighFrequency2 * 1f;
        bool elevatorStickExists;

        // With damaged control surfaces, the warning rumble needs stick input: the left or right
        // stick depending on the layout, or either trigger, above 0.05.
        if (plane.physics.DamageControlSurfaces)
            {
            elevatorStickExists = false;
            if (settings.stickLayout == StickLayout.LeftFlyer)
                elevatorStickExists = Math.Max(FAGamePad.LeftStick.Length(), Math.Max(FAGamePad.State.Triggers.Left, FAGamePad.State.Triggers.Right)) > 0.05f;
            else
                elevatorStickExists = Math.Max(FAGamePad.RightStick.Length(), Math.Max(FAGamePad.State.Triggers.Left, FAGamePad.State.Triggers.Right)) > 0.05f;

            float vaWarn = aircraft.physics.VaWarning;
            // The warning only applies above speed 252 and outside the free camera. It can only
            // raise the values computed above, never lower them.
            if (vaWarn > 0 && aircraft.speed > 252 && camera.cameraMode != CameraMode.Free && elevatorStickExists)
                {
                rumbleLowFrequency = Math.Max(rumbleLowFrequency, vaWarn);
                // For a vaWarn above 0.5 the high value becomes at least vaWarn/2 + 0.5. For
                // example, 0.8 gives 0.9.
                if (vaWarn > 0.5) rumbleHighFrequency2 = Math.Max(rumbleHighFrequency2, (vaWarn / 2f) + 0.5f);
                }
            }
        bool doSetGamepadRumble = true;
        // Zero results are not sent at once. After a nonzero frame sets the counter to 6, the next
        // five zero calls skip SetVibration and the sixth sends zero. Later zero calls send again,
        // because the counter stays clamped at 0.
        if (rumbleHighFrequency2 == 0 && rumbleLowFrequency == 0)
            {
            doSetGamepadRumble = false;
            --rumbleCounter;
            if (rumbleCounter <= 0)
                doSetGamepadRumble = true;
            if (rumbleCounter < 0)
                rumbleCounter = 0;
            }
        else
            rumbleCounter = 6;
        // Any nonzero result is sent every call and resets the counter to 6.
        if (doSetGamepadRumble)
            {
            GamePad.SetVibration(playerIndex, rumbleHighFrequency2, rumbleLowFrequency);
            }
        }

    /// <summary>
    /// Exceptions from saving are swallowed, so the caller continues whether or not anything was
    /// written.
    /// </summary>
    public void TryToSaveSettings()
        {
        try
            {
            settings.SaveSettings(guideInteraction);
            }
        catch
            {
            //catch not critical, continue without interruption, exception here on Xbox360
            }
        finally
            {
            // Runs on success and on failure alike, so the settings menu always closes and the
            // pause for it is released.
            settings.settingsMenuActive = false;
            settings.pauseForMenu = false;
            }
        }

    /// <summary>
    /// Returns true only if settings loaded. A failed load copies a few gamer-profile defaults and
    /// leaves the other settings as they were.
    /// </summary>
    public bool TryToLoadSettings()
        {
        bool returnValue = false;
            //LoadSettings and LoadProfile works on any device now (WP, MAC, 360) as long there is a valid signed in GamerProfile and UserSettings
            if (settings.LoadSettings(guideInteraction))
                    {
                    //LoadingSettings has been successful
                    returnValue = true;
                    // Only the first successful load resets the flight to the airport. Later
                    // successful loads apply audio and camera settings without moving the
                    // aircraft.
                    if (firstSettingsLoad)
                        {
                        firstSettingsLoad = false;
                        ApplySettingsToGame(true);
                        }
                    else
                        ApplySettingsToGame(false);
                    }
                else
                    {
                    //not successful LoadSettings, apply defaults gamerprofile only
                    if (guideInteraction.gamer != null)
                        {
                        // On a failed load, invert-Y follows the gamer profile.
                        settings.InvertYView = guideInteraction.gamer.GameDefaults.InvertYAxis;
                        // The profile can switch the layout to RightFlyer but never back, so an
                        // existing layout is kept when the profile flag is false.
                        if (guideInteraction.gamer.GameDefaults.MoveWithRightThumbStick) settings.stickLayout = StickLayout.RightFlyer;
                        }
                    }
        return returnValue;
        }

    /// <summary>
    /// Pushes the loaded settings into camera, head position and audio, then restarts or stops
    /// music. It moves the aircraft only when resetFlight is true.
    /// </summary>
    public void ApplySettingsToGame(bool resetFlight)
        {
        aircraft.Pilot1HeadOriginalPosition = settings.headPosition;
        camera.InitMainCamParameters(hud, settings);
        // A single effects volume drives the inside, outside and effects channels alike.
        vDAudio.VolumeInside = settings.volumeFX;
        vDAudio.VolumeOutside = settings.volumeFX;
        vDAudioFX.Volume = settings.volumeFX;
        vDAudioMusic.Volume = settings.volumeMusic;
        // Selecting a track restarts music through PlayMusic each time settings are applied.
        switch (settings.music)
            {
            case musicTitles.Track1:
                vDAudioMusic.PlayMusic(VDAudioMusic.MusicTitle.Victory);
                break;
            case musicTitles.Track2:
                vDAudioMusic.PlayMusic(VDAudioMusic.MusicTitle.TrailerShort);
                break;
            // Off and any unlisted value both stop the music.
            case musicTitles.Off:
            default:
                vDAudioMusic.StopMusic();
                break;
            }

        // The reset places the player aircraft at the rw15 start position.
        if (resetFlight)
            {
            //move plane to airport
            ResetFlight(aircraft, true, camera, hud, true, false, false, false, PlaneStartPositions.rw15, true, ResetPhysicsOrigin.ApplySettingsToGame);
            }
        }

    /// <summary>
    /// Each side reads the peer's control block: the host reads ClientAircraftControls and the
    /// client reads HostAircraftControls. Stale flags are cleared first, then new requests are
    /// answered or issued.
    /// </summary>
    private void CheckMultiplayerResetFlightRequest()
        {
        // The peer's acknowledgement drops the local request. When the peer's request goes low,
        // the local acknowledgement flag is cleared, so the next request can be answered again.
        if (multiplayerObject.Host)
            {
            //clear both requestNormal on receive Acc
            if (multiplayerObject.ClientAircraftControls.resetRequestAcc) aircraft.resetFlightRequest = false;
            //drop both request ReplySend on receive requestNormal low
            if (!multiplayerObject.ClientAircraftControls.resetRequest) aircraft.resetFlightRequestAccSend = false;
            }
        else
            {
            if (multiplayerObject.HostAircraftControls.resetRequestAcc) aircraft.resetFlightRequest = false;
            if (!multiplayerObject.HostAircraftControls.resetRequest) aircraft.resetFlightRequestAccSend = false;
            }

        // The resetFlightRequestAccSend guard makes each peer request reset the opponent only
        // once, even though the request stays high over many calls.
        if (multiplayerObject.Host)
            {
            //reset request from client
            if (multiplayerObject.ClientAircraftControls.resetRequest && !aircraft.resetFlightRequestAccSend)
                {
                aircraft.resetFlightRequestAccSend = true;
                if (gameStatus.SimulationStatus == SimulationStati.Replay) CheckMultiplayerReplayRequests(true);
                // The client's last control inputs are zeroed before the opponent is reset, so the
                // reset aircraft starts from neutral inputs.
                ResetFlightMultiplayerClientControls();
                ResetFlight(aircraftOpponent, false, camera, hud, true, true, false, racing.raceActive, racing.GetRaceStartPosition(), false, ResetPhysicsOrigin.checkMultiplayerResetHostClient);  //move opponent, does not include resetting self again
                }
            //reset request from host--from mainMenu entries, sends request to client, process reset in next move aircraft function
            if (doHostReset)
                {
                if (gameStatus.SimulationStatus == SimulationStati.Replay) CheckMultiplayerReplayRequests(true);
                // Setting resetFlightRequest signals the peer, and it stays set until the peer's
                // acknowledgement arrives in the first block of a later call.
                aircraft.resetFlightRequest = true;
                // The host uses 15 for this timeout, while the client path below uses 30.
                aircraft.smoothMotionTimeOut = 15;
                ResetFlight(aircraft, false, camera, hud, false, multiplayerObject.SessionExists(), multiplayerObject.Host, racing.raceActive, racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.checkMultiplayerResetHostHost);
                }
            }
        else
            {
            //reset request from client
            if (doClientReset)
                {
                aircraft.resetFlightRequest = true;
                aircraft.smoothMotionTimeOut = 30; //2secs for ribs to show opp correctly, no pitch flip back
                ResetFlight(aircraft, false, camera, hud, true, true, false, racing.raceActive, racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.checkMultiplayerResetClientClient);
                }//reset request from host, process reset client
            if (multiplayerObject.HostAircraftControls.resetRequest && !aircraft.resetFlightRequestAccSend)
                {
                // The client acknowledges the host's request once and resets its copy of the host
                // aircraft, mirroring the host branch above.
                aircraft.resetFlightRequestAccSend = true;
                //self clear controls
                ResetFlightMultiplayerClientControls();
                ResetFlight(aircraftOpponent, false, camera, hud, true, true, false, racing.raceActive, racing.GetRaceStartPosition(), false, ResetPhysicsOrigin.checkMultiplayerResetClientHost);
                }
            }
        }

    /// <summary>
    /// Called in both roles just before the opponent aircraft is reset. Every input is zeroed
    /// except gear, which is set to 1.
    /// </summary>
    private void ResetFlightMultiplayerClientControls()
        {
        multiplayerObject.ClientAircraftControls.aileron = 0f;
        multiplayerObject.ClientAircraftControls.elevator = 0f;
        multiplayerObject.ClientAircraftControls.flaps = 0f;
        multiplayerObject.ClientAircraftControls.powerPercentage = 0f;
        multiplayerObject.ClientAircraftControls.rudder = 0f;
        multiplayerObject.ClientAircraftControls.trim = 0f;
        multiplayerObject.ClientAircraftControls.gear = 1f;
        }

    /// <summary>
    /// Toggles replay only when BackSingle is true. A false argument does nothing.
    /// </summary>
    private void CheckSingleplayerReplayRequest(bool BackSingle)
        {
        if (BackSingle)
            {
            // From Normal, the replay starts at the current virtual time, with racing and the
            // opponent passed along.
            if (gameStatus.SimulationStatus == SimulationStati.Normal)
                {
                gameStatus.SimulationStatus = SimulationStati.Replay;
                aircraft.StartReplay(terrain.virtualTime, racing, aircraftOpponent);
                }
            else
                {
                // Leaving replay while menus are open closes the menu cube directly and restores
                // the general status that was saved before the menus opened.
                if (gameStatus.GeneralStatus == GameStati.MenusActive)
                    {
                    menuCube.EndDirect();
                    gameStatus.GeneralStatus = previousGeneralStatus;
                    }
                gameStatus.SimulationStatus = SimulationStati.Normal;
                aircraft.StopReplay(camera, racing, aircraftOpponent);
                // After stopping replay, smoke is set through SetSmokeDirectByDelta with a delta
                // of 0 and true.
                aircraft.SetSmokeDirectByDelta(0,true);
                }
            }
        }
    }
}
