/*
 * Handles two game-level actions: switching in and out of replay during a multiplayer session, and
 * returning the player aircraft to its start state. In CheckMultiplayerReplayRequests the host
 * decides: a local Back press or a client request, once the shared cooldown counter is zero, flips
 * the simulation between normal and replay. A client only raises a request flag and then follows
 * the host's replayRequest state. Leaving replay also closes open menus and aligns the opponent's
 * replay frame with the player's. ResetFlight clears controls, timers and invitation flags before
 * resetting physics, then stops any replay and restores the camera and HUD.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace FlightAdventure2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class FAGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// BackSingle means the local Back action; what it does depends on whether this machine is
        /// host or client.
        /// </summary>
        private void CheckMultiplayerReplayRequests(bool BackSingle)
        {
            // The counter decrements on each call and acts as a cooldown, so after a toggle or
            // request another one is accepted only once it has counted down 20 calls.
            if (aircraft.replay.networkReplayRequestCounter > 0) aircraft.replay.networkReplayRequestCounter--;
            bool toggle = false;
            if (multiplayerObject.Host) // Host
            {
                if (BackSingle) toggle = true;
                // Client requests are honoured only when the cooldown is zero, and honouring one
                // restarts it at 20.
                if (multiplayerObject.ClientAircraftControls.replayRequest == true && aircraft.replay.networkReplayRequestCounter == 0)
                {
                    aircraft.replay.networkReplayRequestCounter = 20;
                    toggle = true;
                }
                if (toggle == true) // toggle menu mode or replay mode
                {
                    if (gameStatus.SimulationStatus == SimulationStati.Normal)
                    {
                        // go to replay mode
                        gameStatus.SimulationStatus = SimulationStati.Replay;
                        aircraft.StartReplay(terrain.virtualTime, racing, aircraftOpponent);
                    }
                    else
                    {
                        // go back to normal simulation
                        if (gameStatus.GeneralStatus == GameStati.MenusActive)
                        {
                            // Menus are closed directly and the previous status restored, so the
                            // game does not return to normal simulation with a replay-time menu
                            // still showing.
                            menuCube.EndDirect();
                            gameStatus.GeneralStatus = previousGeneralStatus;
                        }
                        gameStatus.SimulationStatus = SimulationStati.Normal;
                        aircraft.StopReplay(camera, racing, aircraftOpponent);
                        aircraft.SetSmokeDirectByDelta(0, true);
                        // The opponent resumes from the player's current replay frame, which keeps
                        // both aircraft aligned when live play continues.
                        aircraftOpponent.replay.currentReplayFrame_NR = aircraft.replay.currentFrame;
                        aircraftOpponent.SetSmokeDirectByDelta(0, true);
                    }
                }
            }
            else // Client
            {
                if (BackSingle)
                {
                    // While the host shows as paused in its menu, a client replay request is
                    // refused with a one-second message.
                    if (gameStatus.SimulationStatus == SimulationStati.Normal && aircraftOpponent.pauseLook == true) statusMessage.ShowMessage("Replay not possible - HOST in menu", 1f);
                    else
                    {
                        // The client does not switch modes here; it only raises
                        // networkReplayRequest, guarded by the same 20-step cooldown.
                        if (aircraft.replay.networkReplayRequestCounter == 0)
                        {
                            aircraft.replay.networkReplayRequestCounter = 20;
                            aircraft.replay.networkReplayRequest = true;
                        }
                    }
                }
                // The client mirrors the host: it enters replay when the host reports a request
                // while the client is running normally, and leaves when the host's flag is false
                // while the client is replaying. If both already match, nothing happens.
                if ((multiplayerObject.HostAircraftControls.replayRequest == true && gameStatus.SimulationStatus == SimulationStati.Normal) ||
                    (multiplayerObject.HostAircraftControls.replayRequest == false && gameStatus.SimulationStatus == SimulationStati.Replay))
                {
                    // Once the host's state has been applied, the client's pending request is
                    // cleared.
                    aircraft.replay.networkReplayRequest = false;
                    if (gameStatus.SimulationStatus == SimulationStati.Normal)
                    {
                        // go to replay mode
                        gameStatus.SimulationStatus = SimulationStati.Replay;
                        aircraft.StartReplay(terrain.virtualTime, racing, aircraftOpponent);
                    }
                    else if (gameStatus.SimulationStatus == SimulationStati.Replay)
                    {
                        // go back to normal simulation
                        if (gameStatus.GeneralStatus == GameStati.MenusActive)
                        {
                            menuCube.EndDirect();
                            gameStatus.GeneralStatus = previousGeneralStatus;
                        }
                        gameStatus.SimulationStatus = SimulationStati.Normal;
                        aircraft.StopReplay(camera, racing, aircraftOpponent);
                        aircraft.SetSmokeDirectByDelta(0, true);
                        aircraftOpponent.replay.currentReplayFrame_NR = aircraft.replay.currentFrame;
                        aircraftOpponent.SetSmokeDirectByDelta(0, true);
                    }
                }
            }
        }

        /// <summary>
        /// Set aircraft and camera to start position
        /// </summary>
        public void ResetFlight(AircraftObject aircraft, bool fullPhysicsInitialization, Camera camera, HUD hud, bool stopCrashDisplay, bool multiplayerActive, bool racingPos0, bool useRaceStartPosition, PlaneStartPositions raceStartPosition, bool resetSurface, ResetPhysicsOrigin origin)
        {
            // reset surface
            if (resetSurface == true)
            {
                terrain.surface.ResetWithDelay();
            }

            // Reset game timer and scores
            trialTime = TimeSpan.Zero;
            // Collision checks use this timeout after a reset; the value is 150, counted in units
            // defined by unshown code.
            collisionTimeOut = 150;

            // invitation flags
            multiplayerObject.inviteAccepted = false;
            multiplayerObject.invitationHandled = false;

            // reset movement
            aircraft.aileron = 0;
            // Controls are cleared before ResetPhysics runs, so the restarted aircraft does not
            // begin with leftover inputs; gear 1 is the value set here for the restart.
            aircraft.rudder = 0;
            aircraft.elevator = 0;
            aircraft.powerPercentage = 0;
            aircraft.flaps = 0;
            aircraft.trim = 0;
            aircraft.gear = 1;
            aircraft.smoke = false;
            // reset movement
            aircraft.ResetPhysics(ref settings, multiplayerActive, racingPos0, fullPhysicsInitialization, useRaceStartPosition, raceStartPosition, origin);
            // stop a running replay
            if (aircraft.replay.replayActive == true)
            {
                // The replay is stopped after the physics reset, and the simulation is forced back
                // to normal.
                gameStatus.SimulationStatus = SimulationStati.Normal;
                aircraft.StopReplay(camera, racing, aircraftOpponent);
                // reset camera
                if (camera.cameraMode == CameraMode.Free)
                {
                    camera.ResetZoom();
                }
            }
            // reset crash flag
            aircraft.crash = false;
            // reset camera view ?
            if (settings.planeStartPosition == PlaneStartPositions.hangar1 ||
                settings.planeStartPosition == PlaneStartPositions.hangar2 ||
                settings.planeStartPosition == PlaneStartPositions.hangar3)
            {
                // The three hangar starts, taken from settings rather than the raceStartPosition
                // argument, bring the camera closer (1.0) than the other starts (2.0).
                camera.aircraftDistance = 1.0f;
            }
            else
            {
                camera.aircraftDistance = 2.0f;
            }
            // The HUD receives true for every camera mode except InsideAircraft.
            hud.SetInstrumentPosition(!(camera.cameraMode == CameraMode.InsideAircraft), settings);
            camera.ResetZoom();
            // Reset settings
            settings.settingsMenuActive = false;
            settings.pauseForMenu = false;
        }
    }
}
