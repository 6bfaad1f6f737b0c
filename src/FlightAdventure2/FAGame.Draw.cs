/*
 * Draws each frame according to the game's general status. The start, storage and loading states
 * show the picture show, free flight draws the simulation screen, and menus draw the menu cube
 * over either the picture show or the live scene. In a race, the scene is either the map view or a
 * full 3D pass: shadow maps first, then terrain and buildings, aircraft, smoke, see-through parts
 * and finally the HUD. The field previousDrawBothAircrafts carries over from one frame to the next
 * so that the frame where the opponent appears or disappears can be detected. The debug helpers
 * write red text through spriteBatch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace FlightAdventure2
{
    public partial class FAGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// this routine draws all model and object instances
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Draw(GameTime gameTime)
        {
            // Only the states listed below draw anything here. Initializing draws nothing, but
            // base.Draw still runs at the end.
            switch (gameStatus.GeneralStatus)
            {
                case GameStati.Initializing:
                    break;
                // Start screen and storage device selection share one picture show draw. The false
                // argument is passed the same way in every picture show call in this method.
                case GameStati.StartScreenActive:
                case GameStati.WaitForStorageDeviceSelected:
                case GameStati.StorageDeviceSelected:
                    pictureShow.Draw(ref ScreenItems, false);
                    break;
                case GameStati.LoadingTerrain:
                    pictureShow.Draw(ref ScreenItems, false);
                    break;
                // terrainLoadingActive is reset on every free flight frame, so the picture show no
                // longer treats terrain as loading once the simulation has started.
                case GameStati.SimulationRunning:
                    pictureShow.terrainLoadingActive = false;
                    DrawSimulationScreen(gameTime);
                    DrawDebug(gameTime);
                    break;
                // The instructions page is drawn over the picture show with no 3D scene behind it.
                // Every other menu page is drawn over the running simulation in the else branch.
                case GameStati.MenusActive:
                    if (menuCube.GetCurrentPage() is UIPageInstructions)
                    {
                        pictureShow.Draw(ref ScreenItems, false);
                        // Only the depth buffer is cleared. The picture show pixels stay visible,
                        // but their depth can no longer hide the menu cube.
                        GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
                        menuCube.DrawDirect();
                        // While a reconnect is requested, the HUD is drawn last with fresh depth,
                        // so it appears on top of the menu.
                        if (reconnectRequest)
                        {
                            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
                            hud.Draw(gameTime, ScreenItems, aircraft, aircraftOpponent, camera, settings, racing, multiplayerObject, gameStatus.GeneralStatus, false, menuCube, mapVisible, gameStatus.GeneralStatus == GameStati.MenusActive, FAGamePad, isDemoVersion, testNumber, testNumber2, testNumber3);
                        }
                    }
                    else
                    {
                        // The scene is drawn first, and the depth clear lets the menu cube overlay
                        // it regardless of where scene geometry lies.
                        DrawSimulationScreen(gameTime);
                        GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
                        menuCube.Draw();
                        DrawDebug(gameTime);
                        if (reconnectRequest)
                        {
                            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
                            hud.Draw(gameTime, ScreenItems, aircraft, aircraftOpponent, camera, settings, racing, multiplayerObject, gameStatus.GeneralStatus, false, menuCube, mapVisible, gameStatus.GeneralStatus == GameStati.MenusActive, FAGamePad, isDemoVersion, testNumber, testNumber2, testNumber3);
                        }
                    }
                    break;
                case GameStati.RaceActive:

                    // Because && binds tighter than ||, this reads as session OR (no session AND
                    // ghost enabled AND replay frame above zero). For example, offline with the
                    // ghost on but replay frame 0 gives false, so only the player's aircraft is
                    // drawn.
                    bool drawBothAircrafts = multiplayerObject.SessionExists() || !multiplayerObject.SessionExists() && settings.ghostEnabled && aircraftOpponent.replay.currentReplayFrame_NR > 0;

                    bool opponentModelHasChanged = false;
                    // A change in either direction against the last frame marks the frame where
                    // the opponent appeared or vanished. That flag later triggers a single clear
                    // of the opponent's shadow map.
                    if(previousDrawBothAircrafts != drawBothAircrafts)
                    {
                        opponentModelHasChanged = true;
                    }
                    // Saved for the next frame's comparison, whichever branch below runs.
                    previousDrawBothAircrafts = drawBothAircrafts;

                    // The map view draws terrain and the map overlay only. No shadow maps,
                    // aircraft models, HUD or countdown are drawn in this branch.
                    if (mapVisible)
                    {
                        //DrawRaceView
                        terrain.Draw(ref camera, undoWireFrameCW, false, true, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2);
                        terrain.DrawMap(mapCamera, aircraft, aircraftOpponent, drawBothAircrafts, isDemoVersion, ScreenItems);
                    }
                    else
                    {
                        #region CreateShadows

                            // Shadow maps are rebuilt only when the frame is not running slowly.
                            // Otherwise the render targets keep their contents from the last
                            // rebuilt frame.
                            if (!gameTime.IsRunningSlowly)
                            {
                                CreateShadowMap(aircraft);
                                if (drawBothAircrafts)
                                {
                                    CreateOpponentShadowMap(aircraftOpponent);
                                }
                                else
                                {
                                    //if opponent has left, clear his shadow buffer
                                    opponentModelHasChanged = opponentModelHasChanged || multiplayerObject.sessionEnded;
                                    // Runs on the frame where the opponent stops being drawn, or
                                    // when the session-ended flag is set. Resetting sessionEnded
                                    // makes the clear happen once rather than on every later
                                    // frame.
                                    if (opponentModelHasChanged)
                                    {
                                        multiplayerObject.sessionEnded = false;
                                        ClearOpponentShadowMap();
                                        aircraft.opponentVisible = false;
                                    }
                                }
                            }
                        #endregion

                        // The terrain and the buildings after it read renderTargetShadow1 and
                        // renderTargetShadow2. They must come after CreateShadowMap and
                        // CreateOpponentShadowMap in the same frame. The background is cleared as
                        // in free flight: in a frame that runs slowly no shadow pass clears it.
                        GraphicsDevice.Clear(Color.DarkOliveGreen);
                        terrain.Draw(ref camera, this.undoWireFrameCW, false, true, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2);
                      
                        // The airport is drawn with three identity matrices and both sun cameras
                        // with their shadow targets.
                        airport.Draw(camera, this.undoWireFrameCW, terrain, true, Matrix.Identity, Matrix.Identity, Matrix.Identity, SunCamera1, renderTargetShadow1, SunCamera2, renderTargetShadow2);
                        tower.Draw(camera, this.undoWireFrameCW, aircraft, null, terrain, terrain.sunPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false);
                        // The hangars receive SunCamera1.cameraPosition as their light position,
                        // while the tower above gets terrain.sunPosition. Each hangar also
                        // receives its own position as the last argument.
                        hangar1.Draw(camera, this.undoWireFrameCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false, hangar1.position);
                        hangar2.Draw(camera, this.undoWireFrameCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false, hangar2.position);
                        hangar3.Draw(camera, this.undoWireFrameCW, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false, hangar3.position);
                        trees.Draw(camera, this.undoWireFrameCN, Vector3.Zero, false);
                        // Pylons receive both aircraft, and their final flag is true, unlike the
                        // tower and hangars, which pass false.
                        pylons.Draw(camera, this.undoWireFrameCCW, aircraft, aircraftOpponent, terrain, terrain.sunPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, true);
                        #region draw alpha blended objects
                        // The tower's alpha-blended parts come after all opaque buildings, trees
                        // and pylons, so blending happens over geometry that has already been
                        // drawn.
                        tower.DrawAlpha(camera, undoWireFrameCN, aircraft, null, terrain, SunCamera1.cameraPosition, SunCamera1, SunCamera2, renderTargetShadow1, renderTargetShadow2, false);
                        #endregion

                        // In a network session the joiner is the side that is not host. In a ghost
                        // race, a start position of 1 counts as the joiner. The opponent model is
                        // then drawn with the negated value, so the two aircraft always get
                        // opposite values: a host passes false for itself and true for the
                        // opponent.
                        bool client_IsTheJoiner;
                        if (multiplayerObject.SessionExists())
                        {
                            client_IsTheJoiner = !multiplayerObject.Host;
                        }
                        else
                        {
                            client_IsTheJoiner = GhostRaceGetMyStartPos()==1;
                        }
                      

                        if (drawBothAircrafts)
                        {
                            aircraftModel.Draw(aircraftOpponent, undoWireFrameCCW, true, camera, terrain.sunPosition, false, false, false, 1, !client_IsTheJoiner, aircraft.replay.replayActive);
                        }
                        // From outside, the player's aircraft is drawn here as an opaque model.
                        // From the cockpit it is drawn later, after the opponent's see-through
                        // parts, to keep the alpha order described below.
                        if (!camera.insideAircraft)
                        {
                            aircraftModel.Draw(aircraft, undoWireFrameCCW, false, camera, terrain.sunPosition, false, false, camera.insideAircraft, settings.planeVisibility, client_IsTheJoiner, aircraft.replay.replayActive);
                        }

                        // Racing lights use the race state and terrain.virtualTime, and
                        // SunCamera1's position as the light position.
                        pylons.DrawRacingLights(camera, SunCamera1.cameraPosition, racing, terrain.virtualTime, false);

                        if (drawBothAircrafts)
                        {
                            // Opponent smoke is drawn only while IsSmokeRelevant reports true, and
                            // only when the opponent is shown at all.
                            if (aircraftOpponent.IsSmokeRelevant())
                            {
                                // In a ghost race the last argument is fixed to true. In a network
                                // session it follows whether the player's own replay is active.
                                if (!multiplayerObject.SessionExists())
                                {
                                    aircraftOpponent.Draw(camera, this.undoWireFrameCN, terrain.sunPosition, false, false, false, 1, true);
                                }
                                else
                                {
                                    aircraftOpponent.Draw(camera, this.undoWireFrameCN, terrain.sunPosition, false, false, false, 1, aircraft.replay.replayActive);//MP
                                }
                            }
                        }
                        // The player's smoke is drawn independently of whether the opponent is
                        // shown.
                        if (aircraft.IsSmokeRelevant())
                        {
                            aircraft.Draw(camera, this.undoWireFrameCN, terrain.sunPosition, false, false, false, 1, aircraft.replay.replayActive);
                        }
                      
                        #region draw alpha blended objects
                        //drawn again after first drawing, because alpha blending needs draw order external -> internal/near->far
                        if (drawBothAircrafts)
                        {
                            // The opponent's see-through parts are drawn before the player's
                            // cockpit and see-through parts, since the opponent is the external,
                            // farther object.
                            aircraftModel.DrawSeeThrough(aircraftOpponent, this.undoWireFrameCCW, true, camera, terrain.sunPosition, false, false, camera.insideAircraft, 1);
                        }
                        if (camera.insideAircraft)
                        {
                            // The cockpit model uses exactly the same arguments as the outside
                            // call above. Only its place in the draw order differs.
                            aircraftModel.Draw(aircraft, undoWireFrameCCW, false, camera, terrain.sunPosition, false, false, camera.insideAircraft, settings.planeVisibility, client_IsTheJoiner, aircraft.replay.replayActive);
                        }
                        // The player's see-through parts are drawn last of all 3D objects, with
                        // settings.planeVisibility as the opacity argument, whereas the opponent's
                        // call passes 1.
                        aircraftModel.DrawSeeThrough(aircraft, this.undoWireFrameCCW, false, camera, terrain.sunPosition, false, false, camera.insideAircraft, settings.planeVisibility);
                        #endregion

                        // HUD, status message and countdown come after all 3D drawing, so they
                        // overlay the scene. The countdown reuses the HUD's sprite font.
                        hud.Draw(gameTime, ScreenItems, aircraft, aircraftOpponent, camera, settings, racing, multiplayerObject, gameStatus.GeneralStatus, false, menuCube, mapVisible, gameStatus.GeneralStatus == GameStati.MenusActive, FAGamePad, isDemoVersion, testNumber, testNumber2, testNumber3);
                        statusMessage.Draw();
                        racing.countdown.Draw(hud.spriteFont);

                        //**** debug text etc
                        DrawDebug(gameTime);
                    }
                    break;
            }
            // base.Draw runs for every status, including Initializing.
            base.Draw(gameTime);
      
        }

        #region debug
        /// <summary>
        /// A sprite batch is opened and closed only when testingEnabled is set. It uses
        /// back-to-front sorting and non-premultiplied alpha blending.
        /// </summary>
        private void DrawDebug(GameTime gameTime)
        {
            if(testingEnabled)
            {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// DrawString is called without its own Begin, so this method must run while a spriteBatch
        /// Begin/End pair is open. "Test paused" is drawn at full scale at y 640, and the test and
        /// activity lines at half scale at y 680 and 700.
        /// </summary>
        private void DrawDebugTesting()
        { 
            if (test.pause)
                spriteBatch.DrawString(hud.spriteFont, "Test paused", new Vector2(10, 640), Color.Red, 0, new Vector2(0, 0), 1f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "Test: " + test.currentTest.ToString(), new Vector2(10, 680), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Activity: " + test.currentActivity.ToString()+"  Wait:" + test.Wait.ToString(), new Vector2(10, 700), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        }
        /// <summary>
        /// Like DrawDebugTesting, this needs an open sprite batch. It prints two red columns at
        /// half scale, 20 pixels apart from y 580 to 700. Versions and byte rates go at x 600, and
        /// the joiner and host decision flags for both sides go at x 10.
        /// </summary>
        private void DrawDebugSessionHost()
        {
            spriteBatch.DrawString(hud.spriteFont, "MyVersion: " + multiplayerObject.myVersion.ToString(), new Vector2(600, 580), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "VersionCheckTimer: " + multiplayerObject.versionCheckTimer.ToString(), new Vector2(600, 600), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "OppVersion: " + multiplayerObject.opponentVersion.ToString(), new Vector2(600, 620), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "BytesPerSecondUpStream: " + multiplayerObject.BytesPerSecondUpStream.ToString(), new Vector2(600, 640), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "BytesPerSecondDownStream: " + multiplayerObject.BytesPerSecondDownStream.ToString(), new Vector2(600, 660), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Opponent_BytesPerSecondUpStream: " + multiplayerObject.Opponent_BytesPerSecondUpStream.ToString(), new Vector2(600, 680), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Opponent_BytesPerSecondDownStream: " + multiplayerObject.Opponent_BytesPerSecondDownStream.ToString(), new Vector2(600, 700), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // The left column pairs each local joiner value with the opponent's matching value
            // further down, so the two sides' decisions can be compared row by row.
            spriteBatch.DrawString(hud.spriteFont, "CompatibilityMode: " + multiplayerObject.compatibilityMode.ToString(), new Vector2(10, 580), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "IAmJoiner: " + multiplayerObject.IAmTheJoiner.ToString(), new Vector2(10, 600), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "JoinerIsHost: " + multiplayerObject.JoinerIsHost.ToString(), new Vector2(10, 620), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "JoinerDecisionFinal: " + multiplayerObject.JoinerDecisionFinal.ToString(), new Vector2(10, 640), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Opp_IAmJoiner: " + multiplayerObject.Opponent_IAmTheJoiner.ToString(), new Vector2(10, 660), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Opp_JoinerIsHost: " + multiplayerObject.Opponent_JoinerIsHost.ToString(), new Vector2(10, 680), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Opp_JoinerDecisionFinal: " + multiplayerObject.Opponent_JoinerDecisionFinal.ToString(), new Vector2(10, 700), Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

        }
        #endregion
    }
}
