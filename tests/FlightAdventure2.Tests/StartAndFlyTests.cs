/*
 * Drives the game frame by frame as a scripted player and reads its private fields to check the
 * start screen, the runway spawn and a full-power takeoff. The callback keeps flightStart and
 * heightBefore across frames. flightStart stays zero until the simulation first runs, and every
 * later check is keyed to the number of frames since that moment.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace FlightAdventure2.Tests
{
    public class StartAndFlyTests
    {
        /// <summary>
        /// The game as a player starts it: the title waits for Start, loading ends in free flight
        /// with the P-51 standing on runway 15; full power (D-pad up) takes it off and it climbs
        /// within a minute.
        /// </summary>
        [Fact]
        public void StartLeadsToFreeFlightOnTheRunwayAndFullPowerTakesOff()
        {
            int flightStart = 0;
            float heightBefore = 0;
            GameRunner.Play(30 * 150, (game, frame) =>
            {
                GameState state = game.Field<GameState>("gameStatus");
                AircraftObject aircraft = game.Field<AircraftObject>("aircraft");
                if (state.GeneralStatus == GameStati.StartScreenActive)
                {
                    game.Press(VirtualPad.Button.Start, frame % 30, 0);
                    return false;
                }
                // Loading frames are skipped. Once flightStart is set, this gate no longer
                // applies, so a later change of status is caught by the assertion at the minute
                // mark instead.
                if (flightStart == 0 && state.GeneralStatus != GameStati.SimulationRunning)
                    return false;
                float aboveGround = aircraft.position.Y - game.Field<Terrain>("terrain").GetHeight(aircraft.position.X, aircraft.position.Z);
                if (flightStart == 0)
                {
                    flightStart = frame;
                    Assert.InRange(Vector3.Distance(aircraft.position, new Vector3(5377, aircraft.position.Y, -3779)), 0, 5);
                    Assert.InRange(aboveGround, 0, 0.3f);
                    game.pad.Set(VirtualPad.Button.Up, true);
                }
                int t = frame - flightStart;
                if (t == 30)
                    Assert.InRange(aboveGround, 0, 0.3f);     // stands on its gear
                // t counts frames since the first running frame, and Up is held only for the first
                // 120 of them.
                if (t == 120)
                    game.pad.Set(VirtualPad.Button.Up, false);
                // Height is sampled 30 frames before the final check, so the climb assertion
                // covers only the last 30 frames of flight.
                if (t == 30 * 60 - 30)
                    heightBefore = aircraft.position.Y;
                if (t == 30 * 60)
                {
                    Assert.Equal(GameStati.SimulationRunning, state.GeneralStatus);
                    Assert.False(aircraft.physics.fubar);
                    Assert.True(aboveGround > 3, "airborne: " + aboveGround);
                    Assert.True(aircraft.position.Y > heightBefore, "climbing");
                    return true;
                }
                return false;
            });
        }
    }
}
