/*
 * Per-frame update steps for the flight game: recovering a wrecked aircraft, positioning and
 * mixing the 3D engine, warning and effect sounds, toggling the map view, collision tests, race
 * timing and gate progress, and advancing the local and opponent aircraft. The methods share the
 * game's fields rather than passing results: the aircraft pair, the P51 and pylon collision
 * objects, collisionTimeOut, multiplayerRespawnTimer, the racing and multiplayer objects, and
 * several previous-frame flags. Several methods compare a value with the one they stored on the
 * last call, so each must run once per frame to keep those edge checks meaningful. Multiplayer
 * paths split on whether this machine hosts the session; the client mostly applies gate and damage
 * results received from the host.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace FlightAdventure2
{
    public partial class FAGame : Game
    {
        /// <summary>
        /// Offers a reset once the physics marks the aircraft as fubar and A is pressed, with no
        /// reconnect pending and the simulation in its Normal state. In a session the host and
        /// client only raise their own reset flag and hand it to the multiplayer reset request
        /// check. Offline, the flight is reset directly.
        /// </summary>
        private void CheckFubarStatus()
        {
            if (aircraft.physics.fubar)
            {
                if (FAGamePad.ASingle && !reconnectRequest)
                {
                    if (gameStatus.SimulationStatus == SimulationStati.Normal)
                    {
                        if (multiplayerObject.SessionExists() && !multiplayerObject.Host)
                        {
                            doClientReset = true;
                            CheckMultiplayerResetFlightRequest();
                        }
                        else if (multiplayerObject.SessionExists())
                        {
                            doHostReset = true;
                            CheckMultiplayerResetFlightRequest();
                        }
                        else
                        {
                            // Set before any of the offline ResetFlight calls below.
                            aircraft.smoothMotionTimeOut = 15;
                            if (multiplayerObject.SessionExists())
                            {
                                ResetFlight(aircraft, false, camera, hud, false, multiplayerObject.SessionExists(), multiplayerObject.Host, gameStatus.GeneralStatus == GameStati.RaceActive,
                                    racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.checkFubarStatus);
                            }
                            else if (gameStatus.GeneralStatus == GameStati.RaceActive)
                            {
                                // In an offline race the start slot is chosen against the ghost
                                // and stored in racing before the reset that uses it.
                                int startPosition = GhostRaceGetMyStartPos();
                                racing.localPlayerStartPosition = startPosition;
                                ResetFlight(aircraft, false, camera, hud, true, true, (startPosition == 0), true,
                                    racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.checkFubarStatus);
                            }
                            else
                            {
                                ResetFlight(aircraft, false, camera, hud, false, multiplayerObject.SessionExists(), multiplayerObject.Host, gameStatus.GeneralStatus == GameStati.RaceActive,
                                    racing.GetRaceStartPosition(), true, ResetPhysicsOrigin.checkFubarStatus);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the local player the slot the ghost does not use. The result is 0 unless the ghost
        /// is enabled, a ghost exists for the current track and that ghost starts in slot 0, in
        /// which case it is 1. Example: ghost recorded from slot 0 gives 1; ghost disabled gives 0.
        /// </summary>
        private int GhostRaceGetMyStartPos()
        {
            int startPosition = 0;

            if (settings.ghostEnabled && racing.IsGhostAvailableForTrack(racing.currentTrack))
            {
                if (racing.GetGhostStartPosition(racing.currentTrack) == 0) startPosition = 1;
            }

            return startPosition;
        }

        /// <summary>
        /// Runs every frame: places the emitters and listener, applies 3D positioning, then either
        /// applies the mute rules or drives engine, stall, crash and overstress sounds from the
        /// aircraft state. The audio engine is updated at the end on both paths.
        /// </summary>
        private void UpdateSound(GameTime gameTime, bool muteFX, bool muteMusic, bool multiAircraft, 
            // Hack to reduce/mute FX sound level if the menus are active
            bool menusActive, UIPage currentMenuPage)
        {
            
            // Emitters and listener use the same scale factor of 10, so their relative geometry
            // matches the world.
            AC1Emitter.Position = aircraft.position * 10;
            AC2Emitter.Position = aircraftOpponent.position * 10;

            Listener.Position = camera.cameraPosition * 10;
            Listener.Forward = camera.cameraLookAtDirection;
            Listener.Up = camera.cameraUp;

            // Only the radial part of each aircraft's velocity is kept: the dot product with the
            // unit vector from listener to emitter, times that unit vector. A velocity across the
            // line of sight contributes nothing.
            AC1Emitter.Velocity = Vector3.Dot(aircraft.physics.PECAircraft.Velocity_wd, Vector3.Normalize(AC1Emitter.Position - Listener.Position)) * Vector3.Normalize(AC1Emitter.Position - Listener.Position);
            AC2Emitter.Velocity = Vector3.Dot(aircraftOpponent.physics.PECAircraft.Velocity_wd, Vector3.Normalize(AC2Emitter.Position - Listener.Position)) * Vector3.Normalize(AC2Emitter.Position - Listener.Position);
            if (camera.cameraMode != CameraMode.Free)
            {
                // Outside free camera the listener moves with the local aircraft's emitter, so
                // that emitter has no velocity relative to the listener. In free camera the
                // listener is stationary.
                Listener.Velocity = AC1Emitter.Velocity;
            }
            else
            {
                Listener.Velocity = Vector3.Zero;
            }

            // The local aircraft's engine and the effects share AC1Emitter; the opponent's engine
            // uses AC2Emitter.
            vDAudio.Apply3DSound(ref Listener, ref AC1Emitter);
            vDAudioOpp.Apply3DSound(ref Listener, ref AC2Emitter);
            vDAudioFX.Apply3DSound(ref Listener, ref AC1Emitter);

            // Inside volumes are 70 percent of the outside volume; for example a volumeFX of 0.5
            // gives 0.35 inside and 0.5 outside.
            float VolumeInsideRatio = 0.7f;

            // Mute path. Each of muteFX and muteMusic zeroes only its own group; the group that is
            // not muted is set from settings.
            if (muteFX || muteMusic)
            {
                wasMuted = true;
                if (muteFX)
                {
                    vDAudioFX.Volume = 0.0f;
                    vDAudio.VolumeInside = 0.0f;
                    vDAudioOpp.VolumeInside = 0.0f;
                    vDAudio.VolumeOutside = 0.0f;
                    vDAudioOpp.VolumeOutside = 0.0f;
                }
                else
                {
                    vDAudioFX.Volume = settings.volumeFX;
                    vDAudio.VolumeOutside = settings.volumeFX;
                    vDAudioOpp.VolumeOutside = settings.volumeFX;
                    vDAudio.VolumeInside = settings.volumeFX * VolumeInsideRatio;
                    vDAudioOpp.VolumeInside = settings.volumeFX * VolumeInsideRatio;
                }

                if (muteMusic)
                {
                    vDAudioMusic.Volume = 0.0f;
                }
                else
                {
                    vDAudioMusic.Volume = settings.volumeMusic;
                }

                // While a sound menu page is open, the volume that page controls is restored from
                // settings even if it is muted.
                if (menusActive)
                {
                    if (currentMenuPage is UIPageSoundMenu)
                    {
                        vDAudioMusic.Volume = settings.volumeMusic;
                    }
                    else if (currentMenuPage is UIPageSoundMenuMusic)
                    {
                        vDAudioMusic.Volume = settings.volumeMusic;
                    }
                    else if (currentMenuPage is UIPageSoundMenuEffects)
                    {
                        vDAudioFX.Volume = settings.volumeFX;
                        vDAudio.VolumeOutside = settings.volumeFX;
                        vDAudioOpp.VolumeOutside = settings.volumeFX;
                        vDAudio.VolumeInside = settings.volumeFX * VolumeInsideRatio;
                        vDAudioOpp.VolumeInside = settings.volumeFX * VolumeInsideRatio;
                    }
                    // The muted flag makes the stall stop, and outside menus also the engine stop,
                    // happen only once per muted period. It is cleared on the unmuted path.
                    if (!muted)
                    {
                        vDAudio.StopSoundStallWarning();
                        muted = true;
                    }
                }
                else
                {
                    if (!muted)
                    {
                        // A level of -1 is what this method passes whenever the engine is neither
                        // powered nor windmilling.
                        vDAudio.SoundRunningEngine(-1, camera.insideAircraft);
                        vDAudio.StopSoundStallWarning();
                        muted = true;
                    }

                }



            }
            else
            {
                // Unmuted path: all volumes are set from settings every frame, so changes to
                // settings take effect on the next frame.
                vDAudioFX.Volume = settings.volumeFX;
                vDAudioMusic.Volume = settings.volumeMusic;
                vDAudio.VolumeOutside = settings.volumeFX;
                vDAudioOpp.VolumeOutside = settings.volumeFX;
                vDAudio.VolumeInside = settings.volumeFX * VolumeInsideRatio;
                vDAudioOpp.VolumeInside = settings.volumeFX * VolumeInsideRatio;
                muted = false;

                if (wasMuted)
                {
                    wasMuted = false;
                }

                // The start sound fires only on the frame power goes from exactly 0 to above 0,
                // while speed is at or below windmill speed and the aircraft was not crashed last
                // frame or this one. Example: power 0 then 0.2 at speed 0 plays it; power 0 then
                // 0.2 above windmill speed does not.
                startSoundActive = false;
                if (previousPowerSetting == 0.0f && aircraft.powerPercentage > 0.0f)
                {
                    if (aircraft.speed <= aircraft.windmillSpeed)
                    {
                        if ((previousCrashSituation == false) && (aircraft.crash == false))
                        {
                            startSoundActive = true;
                        }
                    }
                }
                // Stored after the check above so the next frame compares against this frame's
                // power.
                previousPowerSetting = aircraft.powerPercentage;

                if (aircraft.powerPercentage > 0 && !aircraft.crash)
                {
                    vDAudio.VolumeInside = vDAudio.VolumeOutside * VolumeInsideRatio;
                    if (startSoundActive == true)
                    {
                        vDAudio.SoundStartEngine(camera.insideAircraft);
                    }
                    // The engine level is power times 100, rounded by Convert.ToInt32; a power of
                    // 0.42 becomes level 42.
                    vDAudio.SoundRunningEngine(Convert.ToInt32(aircraft.powerPercentage * 100), camera.insideAircraft);
                }
                else
                {
                    // No power: above windmill speed and not crashed, level 1 is played with
                    // volumes capped at 0.05 inside and 0.1 outside, and the saved volume is
                    // restored right after the call. Example: volume 0.8 plays at 0.05/0.1 and
                    // returns to 0.56/0.8. Otherwise the engine is stopped with -1.
                    prevVolume = vDAudio.VolumeOutside;
                    if (aircraft.speed > aircraft.windmillSpeed && !aircraft.crash)
                    {
                        vDAudio.VolumeInside = Math.Min(0.05f, vDAudio.VolumeOutside * VolumeInsideRatio);
                        vDAudio.VolumeOutside = Math.Min(0.1f, vDAudio.VolumeOutside);
                        vDAudio.SoundRunningEngine(Convert.ToInt32(1), camera.insideAircraft);
                        vDAudio.VolumeInside = prevVolume * VolumeInsideRatio;
                        vDAudio.VolumeOutside = prevVolume;
                    }
                    else
                    {
                        vDAudio.SoundRunningEngine(-1, camera.insideAircraft);
                    }
                }

                // The opponent engine follows the same power and windmill rules, always with the
                // outside perspective (false).
                if (multiAircraft)
                {
                    previousPowerSettingOpp = aircraftOpponent.powerPercentage;
                    if (aircraftOpponent.powerPercentage > 0 && !aircraftOpponent.crash)
                    {
                        vDAudioOpp.VolumeInside = vDAudioOpp.VolumeOutside * VolumeInsideRatio;
                        if (startSoundActive == true)
                        {
                            vDAudioOpp.SoundStartEngine(camera.insideAircraft);
                        }
                        vDAudioOpp.SoundRunningEngine(Convert.ToInt32(aircraftOpponent.powerPercentage * 100), false);
                    }
                    else
                    {
                        prevVolumeOpp = vDAudio.VolumeOutside;
                        if (aircraftOpponent.speed > aircraftOpponent.windmillSpeed && !aircraftOpponent.crash)
                        {
                            vDAudioOpp.VolumeInside = Math.Min(0.05f, vDAudioOpp.VolumeOutside * VolumeInsideRatio);
                            vDAudioOpp.VolumeOutside = Math.Min(0.1f, vDAudioOpp.VolumeOutside);
                            vDAudioOpp.SoundRunningEngine(Convert.ToInt32(1), false);
                            vDAudioOpp.VolumeInside = prevVolumeOpp * VolumeInsideRatio;
                            vDAudioOpp.VolumeOutside = prevVolumeOpp;
                        }
                        else
                        {
                            vDAudioOpp.SoundRunningEngine(-1, false);
                        }
                    }
                    // prevMultiAircraft remembers that an opponent engine was playing, so it is
                    // stopped once when multiAircraft turns off instead of every frame.
                    prevMultiAircraft = true;
                }
                else
                {
                    if (prevMultiAircraft == true)
                    {
                        vDAudioOpp.SoundRunningEngine(-1, false);
                        prevMultiAircraft = false;
                    }
                }

                // Plays the stall warning while stalled and not crashed; in every other case it is
                // stopped.
                if (aircraft.stall == true && aircraft.crash == false)
                {
                    vDAudio.PlaySoundStallWarning();
                }
                else
                {
                    vDAudio.StopSoundStallWarning();
                }

                // Edge check: the explosion plays only on the frame the crash flag first becomes
                // true, and previousCrashSituation is updated afterwards for the next frame and
                // for the start-sound test.
                if ((previousCrashSituation == false) && (aircraft.crash == true))
                {
                    vDAudioFX.PlayCrashExplosion();
                }
                previousCrashSituation = aircraft.crash;

                bool stickMovementActive = false;
                if (settings.stickLayout == StickLayout.LeftFlyer)
                {
                    // Stick activity uses the stick that matches the layout, and counts if the
                    // larger of that stick's deflection length and the two triggers exceeds 0.05.
                    stickMovementActive = Math.Max(FAGamePad.LeftStick.Length(), Math.Max(FAGamePad.State.Triggers.Left, FAGamePad.State.Triggers.Right)) > 0.05f;
                }
                else
                {
                    stickMovementActive = Math.Max(FAGamePad.RightStick.Length(), Math.Max(FAGamePad.State.Triggers.Left, FAGamePad.State.Triggers.Right)) > 0.05f;
                }
                // Overstress sounds play only when control-surface damage is on, VaWarning is
                // above 0.6, speed is above 252 and the stick is active. Below 0.9 only the light
                // sound plays; from 0.9 up both play. Example: 0.75 gives light only, 0.95 gives
                // light and severe.
                float VaWarningTopLimit = aircraft.physics.VaWarning;
                if (aircraft.physics.DamageControlSurfaces)
                {
                    if ((VaWarningTopLimit > 0.6f) && (aircraft.speed > 252f) && (stickMovementActive))
                    {
                        if (aircraft.physics.VaWarning < 0.9f)

                        {
                            vDAudioFX.PlayLightStructureDamage();
                        }
                        else
                        {
                            vDAudioFX.PlayLightStructureDamage();
                            vDAudioFX.PlaySevereStructureDamage();
                        }
                    }
                }

            }
            // Runs on both the muted and unmuted paths.
            audioEngine.Update();
        }

        
        /// <summary>
        /// Left stick click toggles the map. Opening it places the map camera at the current camera
        /// position.
        /// </summary>
        private void UpdateMap()
        {
            // Check for the map
            if (FAGamePad.LeftClickSingle)
            {
                if (!mapVisible)
                {
                    mapVisible = true;
                    mapCamera.SetMapCam(camera.cameraPosition);
                }
                else
                {
                    mapVisible = false;
                }
            }

            if (mapVisible)
            {
                // We may need to relocate this logic to somewhere else, because it is not really a map thing.
                mapCamera.MoveMapCam((float)FAGamePad.State.ThumbSticks.Right.Y * 5, 0f, (float)FAGamePad.State.ThumbSticks.Right.X * 5);

                // While the map is shown, the right stick moves the map camera at 5 times its
                // deflection (Y to the first axis, X to the third) and flight control is switched
                // off for that frame.
                FAGamePad.flightControlActive = false;
            }
        }
        

        /// <summary>
        /// Multiplayer collision pass for both aircraft, skipped entirely while collisionTimeOut is
        /// above zero. An aircraft-aircraft hit is checked first; only when there is none are
        /// pylons, trees and terrain checked, and the respawn timer advanced.
        /// </summary>
        private void CheckMultiplayerCollisions(GameTime gameTime)
        {
            // aircraft-aircraft collision (MP)
            aircraft.signalAircraftAircraftCollision = false;
            aircraftOpponent.signalAircraftAircraftCollision = false;
            // Both collision signals are cleared on every call, so they are true only for the
            // frame in which a hit is found.
            if (collisionTimeOut <= 0)
            {
                // The collision objects are refreshed from the current position, orientation and
                // centre of gravity before any test in this frame.
                P51CollisionObject.Update(aircraft.position, aircraft.orientation, 0.1f, aircraft.centerOfGravity);
                P51OpponentCollisionObject.Update(aircraftOpponent.position, aircraftOpponent.orientation, 0.1f, aircraftOpponent.centerOfGravity);

                // Aircraft-aircraft damage applies only after more than 5 seconds on
                // multiplayerRespawnTimer; the timer advances only in the else branch, that is, in
                // frames with no aircraft-aircraft contact.
                if ((P51CollisionObject.CollidesWith(P51OpponentCollisionObject)) && (multiplayerRespawnTimer > TimeSpan.FromSeconds(5)))
                {
                    // The collision objects report which structure element each aircraft hit, cast
                    // to the damage model's element type for both sides.
                    damageModel.CalculateDamageAircrafts(aircraft.physics, (ObroNex.Aircraft1.EStructureElements)(P51CollisionObject.MyResult),
                                                         aircraftOpponent.physics, (ObroNex.Aircraft1.EStructureElements)(P51CollisionObject.OpponentResult));
                    if (!aircraft.physics.LowSpeedCollision)
                    {
                        // risk of double hits (MP) : must check timers
                        aircraft.signalAircraftAircraftCollision = true;
                        // A collision the physics marks as low speed is damaged but does not raise
                        // the collision signals.
                        aircraftOpponent.signalAircraftAircraftCollision = true;
                    }
                }
                else
                {
                    // multiplayerRespawnTimer is time since last resp
                    multiplayerRespawnTimer += gameTime.ElapsedGameTime;
                    // Each gate index loads its coordinates into the shared pylon object, then
                    // both aircraft are tested against it.
                    bool pylonHit = false;
                    bool pylonHitOpponent = false;

                    // aircraft 1 collision (MPL)
                    for (int j = 0; j < PylonCollisionObject.numGates; j++)
                    {
                        // note: this load of coordinates for all gates does not depend on which aircraft we shoud test against, could be reduced during race?
                        PylonCollisionObject.UseCoordinateSet(pylons.position, j);
                        // A crashed local aircraft registers no pylon hits.
                        pylonHit = !aircraft.crash && P51CollisionObject.CollidesWith(PylonCollisionObject);
                        if (pylonHit)
                        {
                            damageModel.CalculateDamageStaticObstacle(aircraft.physics, (ObroNex.Aircraft1.EStructureElements)(P51CollisionObject.MyResult), false);
                        }

                        // aircraft 2 collision
                        pylonHitOpponent = P51OpponentCollisionObject.CollidesWith(PylonCollisionObject);
                        if (pylonHitOpponent)
                        {
                            damageModel.CalculateDamageStaticObstacle(aircraftOpponent.physics, (ObroNex.Aircraft1.EStructureElements)(P51OpponentCollisionObject.MyResult), false);
                        }
                    }

                    // MPL tree collision
                    if (!pylonHit)
                    {
                        // aircraft 1
                        bool treeHit = trees.CheckTreeCollision(aircraft.position);
                        // treeCollHost keeps the raw tree test result, before the low-speed
                        // adjustment below.
                        treeCollHost = treeHit;
                        if (treeHit || (test.testActive && test.triggerLocalCrash))
                        {
                            // use FuselageMotor to always assert hard crash, negative numbers possible
                            damageModel.CalculateDamageStaticObstacle(aircraft.physics, ObroNex.Aircraft1.EStructureElements.FuselageMotor, false);
                            // After damage, a low-speed tree contact is treated as no tree hit, so
                            // the terrain test below still runs for it.
                            if (!aircraft.physics.LowSpeedCollision)
                            {
                                treeHit = true;
                            }
                            else
                            {
                                treeHit = false;
                            }
                        }

                        // terrain air-contact
                        if (!treeHit)
                        {
                            // Below height 12.45 the aircraft takes the same FuselageMotor damage
                            // as a tree hit.
                            bool airContact = aircraft.position.Y < 12.45f;
                            if (airContact)
                            {
                                // use FuselageMotor to always assert hard crash, negative numbers possible
                                damageModel.CalculateDamageStaticObstacle(aircraft.physics, ObroNex.Aircraft1.EStructureElements.FuselageMotor, false);
                            }
                        }
                    }

                    // MPR tree collision
                    if (!pylonHitOpponent)
                    {
                        // aircraft 2
                        bool treeHit = trees.CheckTreeCollision(aircraftOpponent.position);
                        // treeCollClient mirrors treeCollHost for the opponent; the opponent's
                        // tree, test-trigger and terrain rules match the local ones.
                        treeCollClient = treeHit;
                        if (treeHit || (test.testActive && test.triggerRemoteCrash))
                        {
                            // use FuselageMotor to always assert hard crash, negative numbers possible
                            damageModel.CalculateDamageStaticObstacle(aircraftOpponent.physics, ObroNex.Aircraft1.EStructureElements.FuselageMotor, false);
                            if (!aircraftOpponent.physics.LowSpeedCollision)
                            {
                                treeHit = true;
                            }
                            else
                            {
                                treeHit = false;
                            }
                        }

                        // terrain air-contact
                        if (!treeHit)
                        {
                            bool airContact = aircraftOpponent.position.Y < 12.45f;
                            if (airContact)
                            {
                                // use FuselageMotor to always assert hard crash, negative numbers possible
                                damageModel.CalculateDamageStaticObstacle(aircraftOpponent.physics, ObroNex.Aircraft1.EStructureElements.FuselageMotor, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-player collision pass, skipped while collisionTimeOut is above zero. The ghost is
        /// tested only when checkForGhost is set; pylons, trees and terrain are always tested for
        /// the local aircraft.
        /// </summary>
        private void CheckSinglePlayerCollisions(GameTime gameTime, bool checkForGhost)
        {
            // single-player collision
            if (collisionTimeOut <= 0)
            {
                P51CollisionObject.Update(aircraft.position, aircraft.orientation, 0.1f, aircraft.centerOfGravity);
                if (checkForGhost)
                {
                    // Ghost contact uses the same 5-second respawn-timer rule as multiplayer; the
                    // timer advances only in frames with no contact.
                    P51OpponentCollisionObject.Update(aircraftOpponent.position, aircraftOpponent.orientation, 0.1f, aircraftOpponent.centerOfGravity);

                    if ((P51CollisionObject.CollidesWith(P51OpponentCollisionObject)) && (multiplayerRespawnTimer > TimeSpan.FromSeconds(5)))
                    {
                        damageModel.CalculateDamageAircrafts(aircraft.physics, (ObroNex.Aircraft1.EStructureElements)(P51CollisionObject.MyResult),
                                                             aircraftOpponent.physics, (ObroNex.Aircraft1.EStructureElements)(P51CollisionObject.OpponentResult));
                    }
                    else
                    {
                        multiplayerRespawnTimer += gameTime.ElapsedGameTime;
                    }
                }
                // pylon collision part
                for (int j = 0; (j < PylonCollisionObject.numGates) && (!aircraft.crash); j++)
                {
                    // The gate loop stops as soon as the aircraft is crashed, including a crash
                    // caused by an earlier gate in this same loop.
                    PylonCollisionObject.UseCoordinateSet(pylons.position, j);
                    bool pylonHit = P51CollisionObject.CollidesWith(PylonCollisionObject);
                    if (pylonHit)
                    {
                        damageModel.CalculateDamageStaticObstacle(aircraft.physics, (ObroNex.Aircraft1.EStructureElements)(P51CollisionObject.MyResult), false);
                    }
                }
                // tree collision
                bool treeHit = trees.CheckTreeCollision(aircraft.position);
                // Unlike the multiplayer pass, the tree and terrain tests here are independent:
                // both can apply damage in one frame.
                treeCollHost = treeHit;
                if (treeHit || (test.testActive && test.triggerLocalCrash))
                {
                    // use FuselageMotor to always assert hard crash, negative numbers possible
                    damageModel.CalculateDamageStaticObstacle(aircraft.physics, ObroNex.Aircraft1.EStructureElements.FuselageMotor, false);
                }
                // Same 12.45 height threshold as the multiplayer terrain test.
                if (aircraft.position.Y < 12.45f)
                {
                    // use FuselageMotor to always assert hard crash, negative numbers possible
                    damageModel.CalculateDamageStaticObstacle(aircraft.physics, ObroNex.Aircraft1.EStructureElements.FuselageMotor, false);
                }
            }
        }

        /// <summary>
        /// Picks the race clock and advances racing and the countdown with it. The host and offline
        /// player use their own replay frame count; the host also publishes it. A client adopts the
        /// host's time only once neither of the two start-info sends is pending, otherwise keeping
        /// the previous raceTime.
        /// </summary>
        private void UpdateRaceTiming()
        {
            // race timing
            if (multiplayerObject.SessionExists())
            {
                // The host's replay frame serves as the shared race time for both players.
                if (multiplayerObject.Host)
                {
                    raceTime = aircraft.replay.currentFrame;
                    racing.multiplayer_Time = raceTime; // for simplicity, host time use
                }
                else
                {
                    if (!multiplayerObject.multiplayerInfo.SendingFirstTime && !multiplayerObject.multiplayerInfo.SendingSecondTime)
                    {
                        raceTime = multiplayerObject.multiplayerInfo.hostTime;
                    }
                }
            }
            else
            {
                raceTime = aircraft.replay.currentFrame;
            }
            
            // call the Racing.Update() for all aircraft (local and ai)
            racing.Update(raceTime, multiplayerObject);
            // The countdown is driven by racing's current time, so it must follow racing.Update.
            racing.countdown.Update(racing.GetCurrentTime());

            // Until the countdown signals start, flight control is held off and the start flags
            // are reset on every frame.
            if (!racing.countdown.signalStart)
            {
                // Do not allow the pad to move the joycontrols until the race starts
                FAGamePad.flightControlActive = false;

                // Save some CPU power and only call from here.
                // This has to come after Update is called for the tics to sync up
                // And, we need to do this before killing off the multiplayer flags/data.
                racing.ResetMultiplayerFlags();
                // Runs after racing.ResetMultiplayerFlags, per the ordering note above.
                multiplayerObject.ResetRacingStartInfo();
            }
        }

        /// <summary>
        /// Per-frame gate logic until both racers have finished. Offline and on the host, gates are
        /// cleared by colliding with the current goal pylon; a client never tests gate collisions
        /// itself and instead advances when the host's transmitted gate counts rise.
        /// </summary>
        private void UpdateRacing()
        {
            // The collision objects are refreshed here regardless of collisionTimeOut, so gate
            // detection is not paused by a collision timeout.
            P51CollisionObject.Update(aircraft.position, aircraft.orientation, 0.1f, aircraft.centerOfGravity);
            if (multiplayerObject.SessionExists())
            {
                P51OpponentCollisionObject.Update(aircraftOpponent.position, aircraftOpponent.orientation, 0.1f, aircraftOpponent.centerOfGravity);
            }
            if (!racing.BothHaveFinished())
            {
                if (!multiplayerObject.SessionExists())
                {
                    if (settings.ghostEnabled)
                    {
                        racing.CheckGhostWinningTime();
                    }
                    // The goal object is loaded with the current gate's coordinates before both
                    // the ADF target lookup and the collision test.
                    PylonGoalCollisionObject.UseCoordinateSet(pylons.position, racing.GetCollisionObjectCoordinateSetNumber());
                    adfTarget = PylonGoalCollisionObject.GetADFTarget(pylons.position, racing.GetCollisionObjectCoordinateSetNumber());
                    if ((P51CollisionObject.CollidesWith(PylonGoalCollisionObject)) || (test.testActive && test.triggerLocalGate))
                    {
                        // Offline, the cleared gate is always credited to the local player (true).
                        // The finish check then picks one status message: win, second place, or
                        // gate cleared.
                        racing.GateCleared(true);
                        // we can check for race finished here
                        if (racing.localPlayerFinishes())
                        {
                            if (racing.localPlayerWins())
                            {
                                statusMessage.ShowMessage("You won the race", 2, 50);
                            }
                            else
                            {
                                statusMessage.ShowMessage("Race finished - 2nd place", 2);
                            }
                        }
                        else
                        {
                            statusMessage.ShowMessage("Gate cleared", 2, 90);
                        }
                    }
                }
                else
                {
                    // multiplayer
                    if (multiplayerObject.Host)
                    {
                        // Give-up flags from the network are mapped from the host's view:
                        // HostGivesUp is the local player, ClientGivesUp the remote one.
                        if (multiplayerObject.multiplayerInfo.HostGivesUp)
                        {
                            racing.GiveUp();
                        }
                        if (multiplayerObject.multiplayerInfo.ClientGivesUp)
                        {
                            racing.RemoteGivesUp();
                        }

                        // The local gate test must come before the goal object is reloaded with
                        // the opponent's gate coordinates further down.
                        PylonGoalCollisionObject.UseCoordinateSet(pylons.position, racing.GetCollisionObjectCoordinateSetNumber());
                        adfTarget = PylonGoalCollisionObject.GetADFTarget(pylons.position, racing.GetCollisionObjectCoordinateSetNumber());
                        if ((P51CollisionObject.CollidesWith(PylonGoalCollisionObject)) || (test.testActive && test.triggerLocalGate))
                        {
                            racing.GateCleared(multiplayerObject.Host);
                            if (racing.localPlayerFinishes())
                            {
                                if (racing.localPlayerWins())
                                {
                                    statusMessage.ShowMessage("You won the race", 2, 50);
                                }
                                else
                                {
                                    statusMessage.ShowMessage("Race finished - 2nd place", 2);
                                }
                            }
                            else
                            {
                                statusMessage.ShowMessage("Gate cleared", 2, 90);
                            }
                        }

                        // propagate host completed gates
                        racing.multiplayer_currentHostGate = racing.currentGate();
                        // transmitt host gates
                        multiplayerObject.multiplayerInfo.currentHostGate = racing.multiplayer_currentHostGate;

                        // The shared goal object now holds the opponent's gate, so the host
                        // decides gate clears for the client as well and transmits both counts.
                        PylonGoalCollisionObject.UseCoordinateSet(pylons.position, racing.GetOpponentCollisionObjectCoordinateSetNumber());
                        if ((P51OpponentCollisionObject.CollidesWith(PylonGoalCollisionObject)) || (test.testActive && test.triggerRemoteGate))
                        {
                            racing.GateClearedOpponent(multiplayerObject.Host);
                        }
                        // propagate client completed gates
                        racing.multiplayer_currentClientGate = racing.currentOpponentGate();
                        // transmitt client gates
                        multiplayerObject.multiplayerInfo.currentClientGate = racing.multiplayer_currentClientGate;
                    }
                    else
                    {
                        // GetADFTarget receives the pylon positions and gate set number directly,
                        // so the client needs no UseCoordinateSet call first.
                        adfTarget = PylonGoalCollisionObject.GetADFTarget(pylons.position, racing.GetCollisionObjectCoordinateSetNumber());
                        // give up server event
                        if (multiplayerObject.multiplayerInfo.HostGivesUp)
                        {
                            // On the client the give-up mapping is reversed: the host giving up is
                            // the remote player, the client giving up is the local one.
                            racing.RemoteGivesUp();
                        }
                        // give up client (local) use info from server - genereated from other side
                        if (multiplayerObject.multiplayerInfo.ClientGivesUp)
                        {
                            racing.GiveUp();
                        }

                        // The opponent (host) gate is credited when the transmitted count exceeds
                        // the last one seen. Example: previous 2, received 3, so one gate is
                        // cleared and previous becomes 3.
                        if (multiplayerObject.multiplayerInfo.currentHostGate > racing.multiplayer_hostPreviousGate)
                        {
                            racing.GateClearedOpponent(multiplayerObject.Host);
                            racing.multiplayer_hostPreviousGate = multiplayerObject.multiplayerInfo.currentHostGate;
                        }

                        // local (client) check gates reached
                        if (multiplayerObject.multiplayerInfo.currentClientGate > racing.multiplayer_clientPreviousGate)
                        {
                            // The local gate is credited only when the host's count for this
                            // client rises, so the client's gate progress follows the host's
                            // collision decisions.
                            racing.GateCleared(multiplayerObject.Host);

                            // we can check for race finished here
                            if (racing.localPlayerFinishes())
                            {
                                if (racing.localPlayerWins())
                                {
                                    statusMessage.ShowMessage("You won the race", 2, 50);
                                }
                                else
                                {
                                    statusMessage.ShowMessage("Race finished - 2nd place", 2);
                                }
                            }
                            else
                            {
                                statusMessage.ShowMessage("Gate cleared", 2, 90);
                            }

                            racing.multiplayer_clientPreviousGate = multiplayerObject.multiplayerInfo.currentClientGate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances both aircraft for one frame. It first sets control-surface damage for both
        /// aircraft every frame: on in a race or when free-flight Va damage is enabled, otherwise
        /// off. With multiplayer it exchanges network data and, on a client, reconciles damage
        /// reported by the host; offline it updates the local aircraft and then either records or
        /// replays the opponent.
        /// </summary>
        private void UpdateGameAircrafts(GameTime gameTime, GameState gameState, bool multiplayerActive, bool racingGhostActive, bool pauseLocalPlayer, bool allowReplay)
        {
            // this gives ON-status to the Va value calculation
            if (settings.IsFreeFlightVaDamageStatusON() || gameState.GeneralStatus == GameStati.RaceActive)
            {
                aircraft.physics.DamageControlSurfaces = true;
                aircraftOpponent.physics.DamageControlSurfaces = true;
            }
            else
            {
                aircraft.physics.DamageControlSurfaces = false;
                aircraftOpponent.physics.DamageControlSurfaces = false;
            }

            if (multiplayerActive)
            {
                // Checked every multiplayer frame, not only after a fubar reset press, so a
                // request from the other side is handled too.
                CheckMultiplayerResetFlightRequest(); // this is so that Client can requesr for reset
                if (allowReplay)
                {
                    CheckMultiplayerReplayRequests(FAGamePad.BackSingle);
                }

                bool hasCollisionResponse = collisionTimeOut > 0;
                // The network session is told whether a collision response is still running
                // (collisionTimeOut above zero) before either aircraft is updated with network
                // data.
                multiplayerObject.UpdateNetworkSession(gameTime, gameStatus, aircraft, aircraftOpponent, pauseLocalPlayer, racing, hasCollisionResponse);

                aircraft.opponentVisible = true;
                // The local aircraft is updated first; the opponent update then receives it as a
                // reference. During replay the opponent is driven from the replay instead of the
                // network.
                debugPhysicsCalcLocal = aircraft.UpdateWithNetworkData(FAGamePad, camera, settings, terrain, racing, multiplayerObject, false, null, pauseLocalPlayer, statusMessage, gameState, collisionTimeOut);
                if (!aircraft.replay.replayActive)
                {
                    debugPhysicsCalcRemote = aircraftOpponent.UpdateWithNetworkData(FAGamePad, camera, settings, terrain, racing, multiplayerObject, true, aircraft, pauseLocalPlayer, statusMessage, gameState, collisionTimeOut);
                }
                else
                {
                    aircraftOpponent.UpdateOpponentFromReplay(aircraft, terrain);
                }

                if (collisionTimeOut <= 0)
                {
                    // host adjust to contact if only one has reported damage and we are client
                    if (multiplayerObject.SessionExists() && !multiplayerObject.Host)
                    {
                        // test code
                        bool ignoreSpeed = damageModel.test_ignoreSpeed; // set back at end
                        // ignoreSpeed is forced on for the damage calls below and restored from
                        // the saved value at the end of this block.
                        damageModel.test_ignoreSpeed = true;

                        // this check is really to ensure that local collisions are not overwritten
                        // by locally generated damage. A problem with this is if MP is reported
                        // withing its timeout, the network propagation will be unknown
                        if (aircraftOpponent.clientDoHostDamage) // artificial limit, not possible to know END
                        {

                            // Bit 31 of the transmitted damage marks aircraft-aircraft damage.
                            // When it is set for the host, damage is applied to both aircraft with
                            // both reported elements; otherwise the host's damage is applied as a
                            // static obstacle hit.
                            if ((multiplayerObject.HostAircraftPose.damage & (1 << 31)) != 0)
                            {
                                // host aircraft-related damage
                                testCounter++;
                                damageModel.CalculateDamageAircrafts(aircraft.physics, (ObroNex.Aircraft1.EStructureElements)(multiplayerObject.ClientAircraftPose.damage),
                                                                     aircraftOpponent.physics, (ObroNex.Aircraft1.EStructureElements)(multiplayerObject.HostAircraftPose.damage));
                            }
                            else
                            {
                                damageModel.CalculateDamageStaticObstacle(aircraftOpponent.physics, (ObroNex.Aircraft1.EStructureElements)(multiplayerObject.HostAircraftPose.damage), false);
                            }
                        }
                        // this check is really to ensure that local collisions are not overwritten
                        // by network data damage. A problem with this is if MP is reported
                        // withing its timeout, the network propagation will be unknown
                        if (aircraft.clientDoClientDamage) // artificial limit, not possible to know END
                        {

                            // The client's own reported damage is applied as a static hit when bit
                            // 31 is clear. When bit 31 is set it is applied only if the
                            // host-damage step above did not run, since that step already damages
                            // both aircraft.
                            if ((multiplayerObject.ClientAircraftPose.damage & (1 << 31)) == 0)
                            {
                                damageModel.CalculateDamageStaticObstacle(aircraft.physics, (ObroNex.Aircraft1.EStructureElements)(multiplayerObject.ClientAircraftPose.damage), false);
                            }
                            else if (!aircraftOpponent.clientDoHostDamage)
                            {
                                // only adjust if the damage source is unknown
                                damageModel.CalculateDamageStaticObstacle(aircraft.physics, (ObroNex.Aircraft1.EStructureElements)(multiplayerObject.ClientAircraftPose.damage), false);
                            }
                        }
                        damageModel.test_ignoreSpeed = ignoreSpeed;
                    }
                }
            }
            else
            {
                // allowReplay is normally on single
                if (allowReplay)
                {
                    // Offline, the Back button drives replay requests.
                    CheckSingleplayerReplayRequest(FAGamePad.BackSingle);
                }
                // allow controls if game is on
                if (!pauseLocalPlayer)
                {
                    // The opponent is shown offline only in a race with the ghost enabled. Nothing
                    // in this branch runs while the local player is paused.
                    aircraft.opponentVisible = settings.ghostEnabled && (gameStatus.GeneralStatus == GameStati.RaceActive);
                    aircraft.Update(FAGamePad, camera, settings, terrain, racing, statusMessage, gameState, collisionTimeOut);
                    // this flag indicates ghost race with no multiplayer first
                    bool localReplayRecordingToDo = !racingGhostActive;

                    // if replay is active, we should not replicate the replay file as it is being played
                    if (gameStatus.SimulationStatus == SimulationStati.Replay)
                        localReplayRecordingToDo = false;

                    // The opponent records a dummy replay from the local aircraft unless this is a
                    // ghost race or the simulation is already replaying; in those cases it is
                    // driven from the replay.
                    if (localReplayRecordingToDo)
                    {
                        aircraftOpponent.UpdateOpponentRecordDummyReplay(aircraft, racing);
                    }
                    else
                    {
                        aircraftOpponent.UpdateOpponentFromReplay(aircraft, terrain);
                    }
                }
            }
        }
    }
}
