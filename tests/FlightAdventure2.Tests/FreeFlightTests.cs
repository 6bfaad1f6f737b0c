/*
 * Drives a full game through scripted pad input and checks free flight, instant replay, crash
 * recovery and the trial limits. The small helpers read the game's fields by name and move the
 * aircraft's physics directly, so a test can put it in the air without flying it there. Each test
 * builds one PadScript chain and then hands it to GameRunner.Play, which calls it once per frame.
 * Lambdas in the chain capture local variables, so values taken at one step are checked at later
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;
using Button = FlightAdventure2.Tests.VirtualPad.Button;

namespace FlightAdventure2.Tests
{
    /// <summary>
    /// Aircraft positions handed to the physics are ten times the units used by the terrain and by
    /// the rw15 constant, so the helpers divide or multiply by 10 at that boundary.
    /// </summary>
    public class FreeFlightTests
    {
        /// <summary>Runway 15's start (AircraftObject.PositionAircraft).</summary>
        static readonly Vector3 rw15 = new Vector3(5369.48f, 25.136f, -3788.9f);

        /// <summary>
        /// Returns the game's aircraft field, read by name on every call so that it reflects the
        /// current object.
        /// </summary>
        static AircraftObject Aircraft(GameRunner game)
        {
            return game.Field<AircraftObject>("aircraft");
        }

        static GameState State(GameRunner game)
        {
            return game.Field<GameState>("gameStatus");
        }

        /// <summary>
        /// Height of the aircraft above the terrain directly below it, in terrain units; below 0.3
        /// is treated as standing on the ground.
        /// </summary>
        static float AboveGround(GameRunner game)
        {
            // Position_wd is divided by ten to bring it into the coordinates that
            // Terrain.GetHeight takes.
            Vector3 at = Aircraft(game).physics.Position_wd / 10;
            return at.Y - game.Field<Terrain>("terrain").GetHeight(at.X, at.Z);
        }

        /// <summary>
        /// True when the aircraft is within 15 units of the runway 15 start, measured only
        /// horizontally.
        /// </summary>
        static bool AtStart(GameRunner game)
        {
            Vector3 at = Aircraft(game).physics.Position_wd / 10;
            // Copying the aircraft's own height into the target point leaves only the X and Z
            // difference in the distance.
            return Vector3.Distance(at, new Vector3(rw15.X, at.Y, rw15.Z)) < 15;
        }

        /// <summary>Puts the aircraft where it is in flight: at `above` over the ground at `at`, with a speed and a pitch.</summary>
        static void Place(GameRunner game, Vector3 at, float above, float speed, float pitchDegrees)
        {
            // Writes straight into the physics, skipping the flight model's normal path to that
            // state.
            ObroNex.Aircraft1 physics = Aircraft(game).physics;
            // The ground height at the target point plus `above` gives the absolute height, so
            // callers give only a clearance.
            at.Y = game.Field<Terrain>("terrain").GetHeight(at.X, at.Z) + above;
            // The yaw of 126.5 degrees about Y is applied first, then the pitch about Z; for
            // example, a pitch of 60 with a clearance of 3 gives the dive that wrecks the aircraft
            // below.
            Quaternion orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(126.5f)) * Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(pitchDegrees));
            // The velocity is (-speed, 0, 0) with zero angular rate, and the position is
            // multiplied by ten back into physics units.
            physics.UpdateSimulation(new Vector3(-speed, 0, 0), Vector3.Zero, at * 10, orientation);
        }

        static CameraMode View(GameRunner game)
        {
            // The camera's current mode; each Y press in the test moves it on to the next mode.
            return game.Field<Camera>("camera").cameraMode;
        }

        /// <summary>
        /// Appends a wait until the game's collisionTimeOut counter has fallen to zero or below, so
        /// the next step starts only after that countdown has run out.
        /// </summary>
        static PadScript AfterResetTimeOut(PadScript script)
        {
            return script.WaitFor(game => game.Field<int>("collisionTimeOut") <= 0);
        }

        /// <summary>
        /// Free flight in the full version: an unplugged pad stops the game until A on it; X
        /// can't raise the gear on the ground, Y changes the view, the stick click opens and closes
        /// the map; Back shows the flight so far, A plays and pauses it, the right trigger scrubs,
        /// Back returns to it; a dive into the ground wrecks the aircraft and A puts it back on
        /// runway 15.
        /// </summary>
        [Fact]
        public void FlightControlsInstantReplayAndACrashResetByA()
        {
            // Every position seen during normal flight; during playback each replayed position
            // must be one of these.
            HashSet<Vector3> flown = new HashSet<Vector3>();
            // Shared with the lambdas below: the position at a pause, which must not change while
            // paused.
            Vector3 paused = Vector3.Zero;
            // Set once playback has reached a position other than the paused one, which proves the
            // replay is moving.
            bool moved = false;
            // Replay frame number at the second pause, used to prove the right trigger scrubs
            // forward.
            int pausedFrame = 0;
            // Built once and run frame by frame; each step must hold before the next one starts.
            PadScript script = new PadScript()
                .StartFreeFlight()
                .Step((game, t) => t > 30)                                          // settled on its wheels
                .Do(game => game.pad.Detach())                                      // unplugged...
                .WaitFor(game => game.Field<HUD>("hud").showConnectionScreen)
                .Do(game => game.pad = new VirtualPad())                            // ...plugged in again
                .Step((game, t) => { Assert.True(game.Field<HUD>("hud").showConnectionScreen); return t > 10; })
                .Press(Button.A)
                .Do(game => Assert.False(game.Field<HUD>("hud").showConnectionScreen))
                .Press(Button.X)
                .Do(game => Assert.Equal("Gear up is not possible on ground", game.StatusText()))
                .Do(game => Assert.Equal(CameraMode.FollowAircraftStaticCamStableHorizon, View(game)))
                .Press(Button.Y)
                .Do(game => Assert.Equal(CameraMode.Free, View(game)))
                .Press(Button.X)
                .Do(game => Assert.Equal("No aircraft control in free camera mode.", game.StatusText()))
                .Press(Button.Y)
                .Do(game => Assert.Equal(CameraMode.InsideAircraft, View(game)))
                .Press(Button.Y)
                .Do(game => Assert.Equal(CameraMode.FollowAircraftDynamicCamStableHorizon, View(game)))
                .Press(Button.LeftStick)
                .Do(game => Assert.True(game.Field<bool>("mapVisible")))
                .Press(Button.LeftStick)
                .Do(game => Assert.False(game.Field<bool>("mapVisible")))
                .Do(game => game.pad.Set(Button.Up, true))                          // full power
                .Step((game, t) => t > 150)
                .Do(game => game.pad.Set(Button.Up, false))
                .Do(game => Assert.True(Aircraft(game).powerPercentage > 0.9f && Vector3.Distance(Aircraft(game).position, rw15) > 1, "rolls"))
                .Press(Button.Back)                                                 // paused at the last frame
                .Do(game => Assert.Equal(SimulationStati.Replay, State(game).SimulationStatus))
                .Do(game => paused = Aircraft(game).position)
                .Step((game, t) => { Assert.Equal(paused, Aircraft(game).position); return t > 20; })
                .Press(Button.A)                                                    // plays from the start
                .Step((game, t) =>
                {
                    // A replayed position that the live flight never reached fails here.
                    Assert.Contains(Aircraft(game).position, flown);
                    // Needing movement as well as 60 frames keeps a stalled playback from passing.
                    moved |= Aircraft(game).position != paused;
                    return t > 60 && moved;
                })
                .Press(Button.A)                                                    // pauses
                .Do(game => { paused = Aircraft(game).position; pausedFrame = Aircraft(game).replay.currentReplayFrame_NR; })
                .Step((game, t) => { Assert.Equal(paused, Aircraft(game).position); return t > 20; })
                .Do(game => game.pad.Set(VirtualPad.Axis.RightTrigger, short.MaxValue))     // scrubs on
                .Step((game, t) => t > 10)
                .Do(game => game.pad.Set(VirtualPad.Axis.RightTrigger, short.MinValue))
                .Do(game => Assert.True(Aircraft(game).replay.currentReplayFrame_NR > pausedFrame, "scrubbed"))
                .Press(Button.Back)
                .Do(game => Assert.Equal(SimulationStati.Normal, State(game).SimulationStatus));
            // Once the countdown ends, the aircraft is placed 100 units west and 100 north of the
            // start, 3 units up, at speed 80 and pitched 60 degrees, and the test waits for fubar.
            AfterResetTimeOut(script)
                .Do(game => Place(game, rw15 + new Vector3(-100, 0, 100), 3, 80, 60))
                .WaitFor(game => Aircraft(game).physics.fubar)
                .Do(game => Assert.Contains(true, Aircraft(game).physics.DamagedStructurElements))
                .Press(Button.A)
                .Do(game =>
                {
                    // After A, the wreck flag and every damaged structure element must be cleared,
                    // and the aircraft must be back at the runway 15 start.
                    Assert.False(Aircraft(game).physics.fubar);
                    Assert.DoesNotContain(true, Aircraft(game).physics.DamagedStructurElements);
                    Assert.True(AtStart(game));
                });
            // 30 * 120 gives 3600 frames for the whole script.
            GameRunner.Play(30 * 120, (game, frame) =>
            {
                // Positions are recorded before the script runs each frame, and only while the
                // simulation is running normally.
                if (State(game).GeneralStatus == GameStati.SimulationRunning && State(game).SimulationStatus == SimulationStati.Normal)
                    flown.Add(Aircraft(game).position);                           // what the replay records
                return script.Run(game, frame);
            }, fullVersion: true);
        }

        /// <summary>
        /// The trial opens the sales page when the aircraft leaves the demo area, after 300 s of
        /// flight and on a landing; B there puts it back at the start, in free flight.
        /// </summary>
        [Fact]
        public void EachTrialLimitOpensTheSalesPageAndBGoesBackToTheStart()
        {
            // One page flag per limit; index i here matches causes[i].
            Func<UIPageSalesMenu, bool>[] triggers =
            {
                page => page.triggeredByBorder, page => page.triggeredByTime, page => page.triggeredByLanding,
            };
            // Leave the demo area by placing the aircraft 1000 units east, 50 up; nearly use up
            // the trial by setting the private trialTime to 299.9 s, so 300 s passes within
            // frames; land by setting it 0.5 above its current spot at zero speed.
            Action<GameRunner>[] causes =
            {
                game => Place(game, rw15 + new Vector3(1000, 0, 0), 50, 80, 0),
                game => typeof(FAGame).GetField("trialTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game.game, TimeSpan.FromSeconds(299.9)),
                game => Place(game, Aircraft(game).position, 0.5f, 0, 0),
            };
            // One script runs all three rounds in order, each one starting from the place where B
            // leaves the previous round.
            PadScript script = new PadScript().StartFreeFlight();
            // Each round waits out the collision timeout, causes one limit, checks that the sales
            // page names it, then presses B and checks the aircraft is at the start on the ground.
            for (int i = 0; i < triggers.Length; i++)
            {
                // A copy of i, because a C# for loop shares one variable and the lambdas run after
                // the loop has ended.
                int trigger = i;
                AfterResetTimeOut(script)
                    .Do(game => Assert.Equal(GameStati.SimulationRunning, State(game).GeneralStatus))
                    .Do(causes[trigger])
                    .WaitFor(game => State(game).GeneralStatus == GameStati.MenusActive)
                    .Do(game =>
                    {
                        // IsType fails the test if any page other than the sales menu is showing.
                        UIPageSalesMenu page = Assert.IsType<UIPageSalesMenu>(game.Field<MenuCube>("menuCube").GetCurrentPage());
                        Assert.True(triggers[trigger](page), "trigger " + trigger);
                    })
                    .Press(Button.B)
                    .WaitFor(game => State(game).GeneralStatus == GameStati.SimulationRunning)
                    .Do(game => Assert.True(AtStart(game) && AboveGround(game) < 0.3f));
            }
            // 30 * 150 frames for all three rounds, without the full version flag, so the trial
            // limits apply.
            GameRunner.Play(30 * 150, script.Run);
        }
    }
}
